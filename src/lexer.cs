/*
 * Turns the input character stream into tokens for the parser, and supplies helpers that build,
 * copy and release nodes and that fix up the doctype and XML declaration. GetToken is a state
 * machine whose state lives in the shared Lexer. Each character read is appended to lexbuf, a
 * string whose logical length is lexsize, and tokens record txtstart and txtend offsets into it
 * rather than copies of the text. Shrinking lexsize discards characters and the next append
 * overwrites them, so most states back out markup delimiters by subtracting from lexsize.
 * Characters pushed back with streamio.UngetChar are read again on the next read, which is how one
 * state hands the start of a construct to the next. SetXHTMLDocType, FixDocType and HTMLVersion
 * combine the lexer's versions bit mask with the W3C_Doctypes table to choose the doctype to emit.
 */
using System;

namespace HTMLProcessorNET
{
	/// <summary>
	/// Static members only; all lexing state lives in the Lexer instance reached through doc.lexer.
	/// </summary>
	public class lexer
	{
		/// <summary>
		/// Single-bit version flags, one per version row in W3C_Doctypes; a version mask is any OR
		/// of them, so HT20 | HT32 is 3.
		/// </summary>
		public const uint HT20 = 1u;
		public const uint HT32 = 2u;
		public const uint H40S = 4u;
		public const uint H40T = 8u;
		public const uint H40F = 16u;
		public const uint H41S = 32u;
		public const uint H41T = 64u;
		public const uint H41F = 128u;
		public const uint X10S = 256u;
		public const uint X10T = 512u;
		public const uint X10F = 1024u;
		public const uint XH11 = 2048u;
		public const uint XB10 = 4096u;
		/// <summary>
		/// The int-prefixed names repeat the bit values of the unprefixed flags, so either spelling
		/// tests the same bit.
		/// </summary>
		public const uint intHT32 = 2u;
		public const uint intH40S = 4u;
		public const uint intH40T = 8u;
		public const uint intH40F = 16u;
		public const uint intH41S = 32u;
		public const uint intH41T = 64u;
		public const uint intH41F = 128u;
		public const uint intX10S = 256u;
		public const uint intX10T = 512u;
		public const uint intX10F = 1024u;
		public const uint intXH11 = 2048u;
		public const uint intXB10 = 4096u;
		/// <summary>
		/// Bits above the thirteen standard version flags mark proprietary extensions;
		/// intVERS_PROPRIETARY is their OR, 8192 + 16384 + 32768 = 57344.
		/// </summary>
		public const uint intVERS_SUN = 8192u;
		public const uint intVERS_NETSCAPE = 16384u;
		public const uint intVERS_MICROSOFT = 32768u;
		public const uint intVERS_XML = 65536u;
		/// <summary>
		/// All bits set. It doubles as the end-of-input value that every read loop here compares
		/// against, and as the doctype value NewLexer starts with.
		/// </summary>
		public const uint intVERS_UNKNOWN = 4294967295u;
		public const uint intVERS_HTML20 = 1u;
		public const uint intVERS_HTML32 = 2u;
		/// <summary>
		/// Family masks combine the strict, transitional and frameset bits of HTML 4.0, 4.01 and
		/// XHTML 1.0: 292 = 4 + 32 + 256, 584 = 8 + 64 + 512, 1168 = 16 + 128 + 1024, and their OR
		/// is 2044.
		/// </summary>
		public const uint intVERS_HTML40_STRICT = 292u;
		public const uint intVERS_HTML40_LOOSE = 584u;
		public const uint intVERS_FRAMESET = 1168u;
		public const uint intVERS_XHTML11 = 2048u;
		public const uint intVERS_BASIC = 4096u;
		public const uint VERS_HTML40_STRICT = 292u;
		public const uint VERS_HTML40_LOOSE = 584u;
		public const uint VERS_FRAMESET = 1168u;
		public const uint intVERS_HTML40 = 2044u;
		public const uint intVERS_IFRAME = 1752u;
		public const uint VERS_HTML20 = 1u;
		public const uint VERS_HTML32 = 2u;
		public const uint VERS_XHTML11 = 2048u;
		public const uint VERS_BASIC = 4096u;
		public const uint VERS_IFRAME = 1752u;
		/// <summary>
		/// VERS_LOOSE adds HT20 and HT32 to the transitional and frameset bits: 1 + 2 + 584 + 1168
		/// = 1755. VERS_FROM40 is 2044 + 2048 + 4096 = 8188, and VERS_XHTML is the five XHTML bits,
		/// 256 + 512 + 1024 + 2048 + 4096 = 7936.
		/// </summary>
		public const uint VERS_LOOSE = 1755u;
		public const uint VERS_HTML40 = 2044u;
		public const uint VERS_EVENTS = 4092u;
		public const uint VERS_FROM32 = 2046u;
		public const uint VERS_FROM40 = 8188u;
		public const uint VERS_XHTML = 7936u;
		public const uint intVERS_LOOSE = 1755u;
		public const uint intVERS_EVENTS = 4092u;
		public const uint intVERS_FROM32 = 2046u;
		public const uint intVERS_FROM40 = 8188u;
		public const uint intVERS_XHTML = 7936u;
		/// <summary>
		/// Every standard version bit from 1 through 4096, ORed together.
		/// </summary>
		public const uint intVERS_ALL = 8191u;
		public const uint VERS_ALL = 8191u;
		public const uint VERS_SUN = 8192u;
		public const uint VERS_NETSCAPE = 16384u;
		public const uint VERS_MICROSOFT = 32768u;
		public const uint intVERS_PROPRIETARY = 57344u;
		public const uint VERS_XML = 65536u;
		/// <summary>
		/// Content modes for GetToken. Most checks compare with ==, but a test written as (mode
		/// &amp; Preformatted) != 0 is true for IgnoreMarkup (3) as well as for Preformatted (2).
		/// </summary>
		public const int IgnoreWhitespace = 0;
		public const int MixedContent = 1;
		public const int Preformatted = 2;
		public const int IgnoreMarkup = 3;
		public const int CdataContent = 4;

		/// <summary>
		/// Scans only the top-level children of the document root, so an html element nested deeper
		/// is not found. Returns null for a null doc or when no child matches.
		/// </summary>
		public static Node FindHTML(TidyDocImpl doc)
		{
			Node node = doc != null ? doc.root.content : null;
			while (node != null && !clean.TagIsId(node, TidyTagId.TidyTag_HTML))
				node = node.next;
			return node;
		}

		/// <summary>
		/// Looks for head among the direct children of the element FindHTML returns; null if either
		/// one is missing.
		/// </summary>
		public static Node FindHEAD(TidyDocImpl doc)
		{
			Node node = FindHTML(doc);
			if (node != null)
			{
				node = node.content;
				while (node != null && !clean.TagIsId(node, TidyTagId.TidyTag_HEAD))
					node = node.next;
			}
			return node;
		}

		/// <summary>
		/// Takes attributes off the head of the list one at a time, so node.attributes stays valid
		/// while each one is released. An id or name attribute on an anchor element also drops that
		/// element's anchor registration first.
		/// </summary>
		public static void FreeAttrs(TidyDocImpl doc, Node node)
		{
			while (node.attributes != null)
			{
				AttVal av = node.attributes;
				if (av.attribute != null)
				{
					if (attrs.AttrIsId(av, TidyAttrId.TidyAttr_ID) || attrs.AttrIsId(av, TidyAttrId.TidyAttr_NAME))
					{
						if (attrs.IsAnchorElement(doc, node))
							attrs.RemoveAnchorByNode(doc, node);
					}
				}
				node.attributes = av.next;
				FreeAttribute(doc, av);
			}
		}

		/// <summary>
		/// Releases the server-side nodes that an attribute can carry in place of a name and value,
		/// as ParseAttrs builds for embedded ASP or PHP blocks.
		/// </summary>
		public static void FreeAttribute(TidyDocImpl doc, AttVal av)
		{
			FreeNode(doc, av.asp);
			FreeNode(doc, av.php);
		}

		/// <summary>
		/// Walks node and every sibling after it, releasing each one's attributes and then its
		/// whole content subtree recursively. Passing a node from the middle of a list therefore
		/// also affects the nodes that follow it. Only a root node has its content link cleared.
		/// </summary>
		public static void FreeNode(TidyDocImpl doc, Node node)
		{
			Node next;
			for (; node != null; node = next)
			{
				next = node.next;
				FreeAttrs(doc, node);
				FreeNode(doc, node.content);
				if (node.type == NodeType.RootNode)
					node.content = null;
			}
		}

		/// <summary>
		/// Appends a newline to the lexer buffer and returns a text node spanning exactly that one
		/// character, so end is start + 1.
		/// </summary>
		public static Node NewLineNode(Lexer lexer)
		{
			Node node = NewNode(lexer);
			node.start = lexer.lexsize;
			AddCharToLexer(lexer, '\n');
			node.end = lexer.lexsize;
			return node;
		}

		/// <summary>
		/// Line and column come from the lexer's current reading position; with a null lexer they
		/// keep the Node defaults. Every new node starts as a text node.
		/// </summary>
		public static Node NewNode(Lexer lexer)
		{
			Node node = new Node();
			if (lexer != null)
			{
				node.line = lexer.lines;
				node.column = lexer.columns;
			}
			node.type = NodeType.TextNode;
			node.specialCloseTag = false;
			return node;
		}

		/// <summary>
		/// Code points above U+FFFF take two UTF-16 units, so lexsize advances by 2 for them.
		/// The end-of-input marker is not a character and adds nothing.
		/// </summary>
		public static void AddCharToLexer(Lexer lexer, uint c)
		{
			if (c == intVERS_UNKNOWN)
				return;
			// Goes through AddStringToLexer, so the text is written at lexsize and overwrites
			// anything beyond it left from earlier backtracking.
			AddStringToLexer(lexer, char.ConvertFromUtf32((int)c));
		}

		/// <summary>
		/// Builds a start tag the input did not contain, marked implicit, with the dictionary entry
		/// and name for id and the current text span as its position.
		/// </summary>
		public static Node InferredTag(TidyDocImpl doc, TidyTagId id)
		{
			Lexer lexer = doc.lexer;
			Node node = NewNode(lexer);
			Dict dict = tags.LookupTagDef(id);
			node.type = NodeType.StartTag;
			node.isImplicit = true;
			node.element = dict.name;
			node.tag = dict;
			node.start = lexer.txtstart;
			node.end = lexer.txtend;
			return node;
		}

		/// <summary>
		/// Copies type, tag, flags, name, parent and a duplicated attribute list, but not sibling
		/// or child links, so the clone is in no list until it is inserted. Its span is empty at
		/// the current lexsize. A null element gives a bare text node.
		/// </summary>
		public static Node CloneNode(TidyDocImpl doc, Node element)
		{
			Lexer lexer = doc.lexer;
			Node node = NewNode(lexer);
			node.start = lexer.lexsize;
			node.end = lexer.lexsize;
			if (element != null)
			{
				node.parent = element.parent;
				node.type = element.type;
				node.closed = element.closed;
				node.isImplicit = element.isImplicit;
				node.tag = element.tag;
				node.element = element.element.Clone() as string;
				node.attributes = istack.DupAttrs(doc, element.attributes);
			}
			return node;
		}

		/// <summary>
		/// The dictionary entry is looked up from the name, so the new attribute is recognised the
		/// same way a parsed one is.
		/// </summary>
		public static AttVal NewAttributeEx(TidyDocImpl doc, string name, string value, int delim)
		{
			AttVal av = new AttVal();
			av.attribute = name.Clone() as string;
			av.value = value.Clone() as string;
			av.delim = delim;
			av.dict = attrs.FindAttribute(doc, av);
			return av;
		}

		/// <summary>
		/// Prepends, so the new attribute is the first one reached from node.attributes.
		/// </summary>
		public static void InsertAttributeAtStart(Node node, AttVal av)
		{
			av.next = node.attributes;
			node.attributes = av;
		}

		/// <summary>
		/// Truncates lexbuf to lexsize before appending, so anything past lexsize is thrown away;
		/// this is what turns a subtraction from lexsize into a rollback. For example, with lexbuf
		/// "ab&lt;" and lexsize 2, adding "x" gives "abx" and lexsize 3.
		/// </summary>
		public static void AddStringToLexer(Lexer lexer, string str)
		{
			lexer.lexbuf = lexer.lexbuf.Substring(0, (int)lexer.lexsize) + str;
			lexer.lexsize += (uint)str.Length;
		}

		/// <summary>
		/// Returns the next token for the given content mode, or null at end of input when nothing
		/// is left. A pushed-back token or a pending inline insertion comes first. Otherwise
		/// characters are appended one by one while lexer.state decides what they mean. Text
		/// gathered so far is returned first whenever markup begins, and the state is left set so
		/// the next call carries on with that markup.
		/// </summary>
		public static Node GetToken(TidyDocImpl doc, uint mode)
		{
			Lexer lexer = doc.lexer;
			uint c;
			uint badcomment = 0;
			bool isempty = false;
			AttVal attributes = null;

			// A token pushed back by UngetToken is returned unchanged, except that a text token
			// gives way when an inline insertion is pending.
			if (lexer.pushed)
			{
				if (lexer.token.type != NodeType.TextNode || lexer.insert == null && lexer.inode == null)
				{
					lexer.pushed = false;
					return lexer.token;
				}
			}

			// Pending inline insertions produce tokens from the inline stack before any input is
			// read; a pushed token is dropped in their favour.
			if (lexer.insert != null || lexer.inode != null)
			{
				if (lexer.pushed)
				{
					lexer.pushed = false;
					FreeNode(doc, lexer.token);
				}
				return lexer.token = istack.InsertedToken(doc);
			}

			// In CdataContent mode the raw content of lexer.parent is read up to its end tag, with
			// no entity or tag handling.
			if (mode == CdataContent)
			{
				if (lexer.pushed)
				{
					lexer.pushed = false;
					FreeNode(doc, lexer.token);
				}
				return lexer.token = GetCDATA(doc, lexer.parent);
			}

			// Each token's text begins at the current end of the buffer.
			lexer.waswhite = false;
			lexer.txtstart = lexer.txtend = lexer.lexsize;

			while ((c = streamio.ReadChar(doc.docIn)) != intVERS_UNKNOWN)
			{
				// A non-breaking space (160) becomes a plain space in Preformatted and
				// IgnoreMarkup modes.
				if (c == 160 && (mode & Preformatted) != 0)
					c = ' ';

				AddCharToLexer(lexer, c);

				switch (lexer.state)
				{
					case LexerState.LEX_CONTENT:
						// In IgnoreWhitespace mode, leading whitespace of a text run is dropped;
						// lexsize equal to txtstart + 1 means the character just added is the
						// first of the run.
						if (char.IsWhiteSpace((char)c) && mode == IgnoreWhitespace && lexer.lexsize == lexer.txtstart + 1)
						{
							lexer.lexsize--;
							lexer.waswhite = false;
						}
						else if (c == '<')
						{
							lexer.state = LexerState.LEX_GT;
						}
						else if (char.IsWhiteSpace((char)c))
						{
							// Runs of whitespace collapse to one space: later ones are removed,
							// and the first is rewritten to a space if it is a tab or newline.
							// Preformatted and IgnoreMarkup keep whitespace exactly as read.
							if (lexer.waswhite)
							{
								if (mode != Preformatted && mode != IgnoreMarkup)
									lexer.lexsize--;
							}
							else
							{
								lexer.waswhite = true;
								if (mode != Preformatted && mode != IgnoreMarkup && c != ' ')
									ChangeChar(lexer, ' ');
							}
						}
						else
						{
							// Once real text appears, whitespace is no longer ignored for the rest
							// of this call.
							if (mode == IgnoreWhitespace)
								mode = MixedContent;
							lexer.waswhite = false;
							// The '&' is already in the buffer; ParseEntity replaces it and the
							// name after it with the decoded character.
							if (c == '&')
								ParseEntity(doc, (int)mode);
						}
						break;

					case LexerState.LEX_GT:
						// For "</" plus a letter, lexsize -= 3 removes '<', '/' and the letter.
						// The letter is pushed back so that LEX_ENDTAG reads it again as the first
						// character of the name. Text gathered before the tag is returned first.
						if (c == '/')
						{
							if ((c = streamio.ReadChar(doc.docIn)) == intVERS_UNKNOWN)
							{
								// End of input is pushed back so the main loop reads it again and
								// stops.
								streamio.UngetChar(c, doc.docIn);
							}
							else
							{
								AddCharToLexer(lexer, c);
								if (char.IsLetter((char)c))
								{
									lexer.lexsize -= 3;
									lexer.txtend = lexer.lexsize;
									streamio.UngetChar(c, doc.docIn);
									lexer.state = LexerState.LEX_ENDTAG;
									if (lexer.txtend > lexer.txtstart)
									{
										// In IgnoreWhitespace mode a trailing space before an end
										// tag is trimmed from the text.
										if (mode == IgnoreWhitespace && lexer.lexbuf[(int)lexer.lexsize - 1] == ' ')
										{
											lexer.lexsize--;
											lexer.txtend = lexer.lexsize;
										}
										lexer.token = TextToken(lexer);
										return lexer.token;
									}
								}
								else
								{
									// A '<' followed by '/' and a non-letter is kept as literal
									// text.
									lexer.waswhite = false;
									lexer.state = LexerState.LEX_CONTENT;
								}
							}
						}
						else if (mode == IgnoreMarkup)
						{
							// In IgnoreMarkup mode any '<' that does not start an end tag is
							// literal text.
							lexer.waswhite = false;
							lexer.state = LexerState.LEX_CONTENT;
						}
						else if (c == '!')
						{
							// The characters after '!' are read without being added, so the
							// lexsize -= 2 below removes exactly "<!".
							c = streamio.ReadChar(doc.docIn);
							if (c == '-')
							{
								c = streamio.ReadChar(doc.docIn);
								if (c == '-')
								{
									// For "<!--", the comment body starts at the current lexsize.
									// Any text before it is returned first, and the next call
									// continues in LEX_COMMENT.
									lexer.state = LexerState.LEX_COMMENT;
									lexer.lexsize -= 2;
									lexer.txtend = lexer.lexsize;
									if (lexer.txtend > lexer.txtstart)
									{
										lexer.token = TextToken(lexer);
										return lexer.token;
									}
									lexer.txtstart = lexer.lexsize;
									break;
								}
							}
							else if (c == 'd' || c == 'D')
							{
								// For "<!d", the rest of the keyword and the whitespace after it
								// are skipped, and the first character of the name is pushed back.
								// The next character read enters LEX_DOCTYPE, which hands the
								// declaration to ParseDocTypeDecl.
								lexer.state = LexerState.LEX_DOCTYPE;
								lexer.lexsize -= 2;
								lexer.txtend = lexer.lexsize;
								mode = IgnoreWhitespace;

								bool endReached = false;
								do
								{
									c = streamio.ReadChar(doc.docIn);
									if (c == intVERS_UNKNOWN || c == '>')
									{
										// A '>' or end of input stops the skipping and is left to
										// be read again.
										streamio.UngetChar(c, doc.docIn);
										endReached = true;
										break;
									}
								} while (!char.IsWhiteSpace((char)c));

								if (!endReached)
								{
									do
									{
										c = streamio.ReadChar(doc.docIn);
										if (c == intVERS_UNKNOWN || c == '>')
										{
											streamio.UngetChar(c, doc.docIn);
											endReached = true;
											break;
										}
									} while (char.IsWhiteSpace((char)c));

									if (!endReached)
										streamio.UngetChar(c, doc.docIn);
								}

								if (lexer.txtend > lexer.txtstart)
								{
									lexer.token = TextToken(lexer);
									return lexer.token;
								}
								lexer.txtstart = lexer.lexsize;
								break;
							}
							else if (c == '[')
							{
								// "<![" starts a marked section; LEX_SECTION decides whether it is
								// CDATA.
								lexer.lexsize -= 2;
								lexer.state = LexerState.LEX_SECTION;
								lexer.txtend = lexer.lexsize;
								if (lexer.txtend > lexer.txtstart)
								{
									lexer.token = TextToken(lexer);
									return lexer.token;
								}
								lexer.txtstart = lexer.lexsize;
								break;
							}

							// Any other "<!" declaration, including "<!-" with a single dash, is
							// skipped up to '>' and removed from the buffer.
							while ((c = streamio.ReadChar(doc.docIn)) != '>')
							{
								if (c == intVERS_UNKNOWN)
								{
									streamio.UngetChar(c, doc.docIn);
									break;
								}
							}

							lexer.lexsize -= 2;
							lexer.state = LexerState.LEX_CONTENT;
						}
						else if (c == '?')
						{
							// After "<?" the instruction body starts at the current lexsize; the
							// same pattern follows for "<%" and "<#".
							lexer.lexsize -= 2;
							lexer.state = LexerState.LEX_PROCINSTR;
							lexer.txtend = lexer.lexsize;
							if (lexer.txtend > lexer.txtstart)
							{
								lexer.token = TextToken(lexer);
								return lexer.token;
							}
							lexer.txtstart = lexer.lexsize;
						}
						else if (c == '%')
						{
							lexer.lexsize -= 2;
							lexer.state = LexerState.LEX_ASP;
							lexer.txtend = lexer.lexsize;
							if (lexer.txtend > lexer.txtstart)
							{
								lexer.token = TextToken(lexer);
								return lexer.token;
							}
							lexer.txtstart = lexer.lexsize;
						}
						else if (c == '#')
						{
							lexer.lexsize -= 2;
							lexer.state = LexerState.LEX_JSTE;
							lexer.txtend = lexer.lexsize;
							if (lexer.txtend > lexer.txtstart)
							{
								lexer.token = TextToken(lexer);
								return lexer.token;
							}
							lexer.txtstart = lexer.lexsize;
						}
						else if (char.IsLetter((char)c))
						{
							// For '<' plus a letter, both characters are pushed back and removed,
							// so LEX_STARTTAG reads the start tag again from its '<'.
							streamio.UngetChar(c, doc.docIn);
							streamio.UngetChar('<', doc.docIn);
							lexer.lexsize -= 2;
							lexer.txtend = lexer.lexsize;
							lexer.state = LexerState.LEX_STARTTAG;
							if (lexer.txtend > lexer.txtstart)
							{
								lexer.token = TextToken(lexer);
								return lexer.token;
							}
						}
						else
						{
							// A '<' followed by anything else stays as text. A following '&' is
							// pushed back so that the content state parses it as an entity on the
							// next read.
							if (c == '&')
							{
								streamio.UngetChar(c, doc.docIn);
								lexer.lexsize--;
							}
							lexer.state = LexerState.LEX_CONTENT;
							lexer.waswhite = false;
						}
						break;

					case LexerState.LEX_ENDTAG:
						// The tag name starts at the letter just read again, which is the last
						// character in the buffer.
						lexer.txtstart = lexer.lexsize - 1;
						c = ParseTagName(doc);
						lexer.token = TagToken(doc, NodeType.EndTag);
						// The name has been copied into the token, so the buffer is rolled back to
						// discard it.
						lexer.lexsize = lexer.txtend = lexer.txtstart;

						// Anything between the name and '>' is skipped and not kept.
						while (c != '>' && c != intVERS_UNKNOWN)
							c = streamio.ReadChar(doc.docIn);

						// With no closing '>' before end of input, the end tag is dropped and the
						// loop ends.
						if (c == intVERS_UNKNOWN)
						{
							FreeNode(doc, lexer.token);
						}
						else
						{
							lexer.state = LexerState.LEX_CONTENT;
							lexer.waswhite = false;
							return lexer.token;
						}
						break;

					case LexerState.LEX_STARTTAG:
						// The '<' pushed back in LEX_GT was just appended. It is overwritten with
						// the first letter of the name, so the name starts at lexsize - 1.
						c = streamio.ReadChar(doc.docIn);
						ChangeChar(lexer, (char)c);
						lexer.txtstart = lexer.lexsize - 1;
						c = ParseTagName(doc);
						isempty = false;
						attributes = null;
						lexer.token = TagToken(doc, isempty ? NodeType.StartEndTag : NodeType.StartTag);

						// ParseTagName consumed the character after the name. A '/' is pushed back
						// so that ParseAttribute can recognise "/>" and set isempty.
						if (c != '>')
						{
							if (c == '/')
								streamio.UngetChar(c, doc.docIn);
							attributes = ParseAttrs(doc, ref isempty);
						}

						if (isempty)
							lexer.token.type = NodeType.StartEndTag;

						lexer.token.attributes = attributes;
						lexer.lexsize = lexer.txtend = lexer.txtstart;

						// After a start tag that expects content, or after br or hr, one newline
						// or form feed is swallowed and waswhite is set, so whitespace at the
						// start of the next text collapses. In Preformatted mode the newline is
						// kept, except after br and hr.
						if (mode != Preformatted && ExpectsContent(lexer.token) || (clean.TagIsId(lexer.token, TidyTagId.TidyTag_BR) || clean.TagIsId(lexer.token, TidyTagId.TidyTag_HR)))
						{
							c = streamio.ReadChar(doc.docIn);
							if (c != '\n' && c != '\f')
								streamio.UngetChar(c, doc.docIn);
							lexer.waswhite = true;
						}
						else
						{
							lexer.waswhite = false;
						}

						lexer.state = LexerState.LEX_CONTENT;
						// A tag with no dictionary entry yields null instead of a token; the state
						// has already returned to content.
						if (lexer.token.tag == null)
							return null;

						return lexer.token;

					case LexerState.LEX_COMMENT:
						// A single '-' is ordinary comment text; only two dashes in a row start
						// checking for the end.
						if (c == '-')
						{
							c = streamio.ReadChar(doc.docIn);
							AddCharToLexer(lexer, c);
							if (c == '-')
							{
								while (true)
								{
									c = streamio.ReadChar(doc.docIn);
									// "-->" ends the comment; the two dashes are removed from the
									// span.
									if (c == '>')
									{
										// lexsize -= 2 removes the two dashes, and '>' was never
										// added, so the span holds only the comment body.
										lexer.lexsize -= 2;
										lexer.txtend = lexer.lexsize;
										lexer.state = LexerState.LEX_CONTENT;
										lexer.waswhite = false;
										lexer.token = NewToken(doc, NodeType.CommentTag);

										// A newline right after "-->" is consumed and recorded as
										// linebreak on the token.
										c = streamio.ReadChar(doc.docIn);
										if (c == '\n')
											lexer.token.linebreak = true;
										else
											streamio.UngetChar(c, doc.docIn);

										return lexer.token;
									}

									// Dashes not followed by '>' make the comment malformed. With
									// TidyFixComments the first dash of the pair becomes '='; a
									// further '-' is appended and the check goes on.
									badcomment++;
									if (config.cfgBool(doc, TidyOptionId.TidyFixComments))
										lexer.lexbuf = lexer.lexbuf.Remove((int)lexer.lexsize - 2, 1).Insert((int)lexer.lexsize - 2, "=");

									if (c != '-')
										break;

									AddCharToLexer(lexer, c);
								}

								// The dash before the breaking character becomes '=' before that
								// character is added. For "--x" this leaves "==x" with
								// TidyFixComments and "-=x" without it.
								ChangeChar(lexer, '=');
								AddCharToLexer(lexer, c);
							}
						}
						break;

					case LexerState.LEX_DOCTYPE:
						// The character that entered this state is the first of the doctype name;
						// it is pushed back and removed so that ParseDocTypeDecl reads the whole
						// name.
						streamio.UngetChar(c, doc.docIn);
						lexer.lexsize--;
						lexer.token = ParseDocTypeDecl(doc);
						lexer.txtend = lexer.lexsize;
						lexer.state = LexerState.LEX_CONTENT;
						lexer.waswhite = false;
						if (lexer.doctype == 0 && lexer.token != null && !config.cfgBool(doc, TidyOptionId.TidyXmlTags))
							lexer.doctype = 1;
						return lexer.token;

					case LexerState.LEX_PROCINSTR:
						// After exactly three body characters, "php" switches to LEX_PHP; after
						// four, "xml" followed by whitespace switches to LEX_XMLDECL.
						if (lexer.lexsize - lexer.txtstart == 3)
						{
							string php = lexer.lexbuf.Substring((int)lexer.txtstart, 3);
							if (php.Equals("php"))
							{
								lexer.state = LexerState.LEX_PHP;
								break;
							}
						}

						if (lexer.lexsize - lexer.txtstart == 4)
						{
							string xml = lexer.lexbuf.Substring((int)lexer.txtstart, 3);
							if (xml.Equals("xml") && char.IsWhiteSpace(lexer.lexbuf[(int)lexer.txtstart + 3]))
							{
								lexer.state = LexerState.LEX_XMLDECL;
								attributes = null;
								break;
							}
						}

						// With TidyXmlPIs or isvoyager, only "?>" ends the instruction; otherwise
						// the first '>' does.
						if (config.cfgBool(doc, TidyOptionId.TidyXmlPIs) || lexer.isvoyager)
						{
							if (c != '?')
								break;

							c = streamio.ReadChar(doc.docIn);
							if (c == intVERS_UNKNOWN)
							{
								streamio.UngetChar(c, doc.docIn);
								break;
							}
							AddCharToLexer(lexer, c);
						}

						if (c == '>')
						{
							// The '>' and any trailing '?' are removed, and closed records whether
							// the '?' was there. The target name is the leading run of
							// non-whitespace: txtstart moves past it and element gets a copy. For
							// "<?foo bar?>", element is "foo" and the text is " bar".
							lexer.lexsize--;
							if (lexer.lexsize != lexer.txtstart)
							{
								bool closed = lexer.lexbuf[(int)lexer.lexsize - 1] == '?';
								if (closed)
									lexer.lexsize--;

								uint i = 0;
								while (i < lexer.lexsize - lexer.txtstart && !char.IsWhiteSpace(lexer.lexbuf[(int)(i + lexer.txtstart)]))
									i++;

								lexer.txtstart += i;
								lexer.txtend = lexer.lexsize;
								lexer.token = NewToken(doc, NodeType.ProcInsTag);
								lexer.token.closed = closed;
								lexer.token.element = lexer.lexbuf.Substring((int)(lexer.txtstart - i), (int)i);
							}
							else
							{
								// An empty "<?>" gives a processing instruction with no text and
								// no element name.
								lexer.txtend = lexer.lexsize;
								lexer.token = NewToken(doc, NodeType.ProcInsTag);
							}

							lexer.state = LexerState.LEX_CONTENT;
							lexer.waswhite = false;
							return lexer.token;
						}
						break;

					case LexerState.LEX_ASP:
						// Only "%>" ends the block; a lone '%' stays as content and the peeked
						// character is pushed back. lexsize-- removes the '%', and the '>' was
						// never added.
						if (c == '%')
						{
							c = streamio.ReadChar(doc.docIn);
							if (c != '>')
							{
								streamio.UngetChar(c, doc.docIn);
							}
							else
							{
								lexer.lexsize--;
								lexer.txtend = lexer.lexsize;
								lexer.state = LexerState.LEX_CONTENT;
								lexer.waswhite = false;
								return lexer.token = NewToken(doc, NodeType.AspTag);
							}
						}
						break;

					case LexerState.LEX_JSTE:
						// Same closing scheme as LEX_ASP, using "#>".
						if (c == '#')
						{
							c = streamio.ReadChar(doc.docIn);
							if (c != '>')
							{
								streamio.UngetChar(c, doc.docIn);
							}
							else
							{
								lexer.lexsize--;
								lexer.txtend = lexer.lexsize;
								lexer.state = LexerState.LEX_CONTENT;
								lexer.waswhite = false;
								return lexer.token = NewToken(doc, NodeType.JsteTag);
							}
						}
						break;

					case LexerState.LEX_PHP:
						// Same closing scheme as LEX_ASP, using "?>".
						if (c == '?')
						{
							c = streamio.ReadChar(doc.docIn);
							if (c != '>')
							{
								streamio.UngetChar(c, doc.docIn);
							}
							else
							{
								lexer.lexsize--;
								lexer.txtend = lexer.lexsize;
								lexer.state = LexerState.LEX_CONTENT;
								lexer.waswhite = false;
								return lexer.token = NewToken(doc, NodeType.PhpTag);
							}
						}
						break;

					case LexerState.LEX_XMLDECL:
						// Whitespace between pseudo-attributes is skipped. Each name is read with
						// ParseAttribute, and its value with ParseValue with case folding, then
						// added to the declaration's list.
						if (!char.IsWhiteSpace((char)c) || c == '?')
						{
							if (c != '?')
							{
								Node asp = null;
								Node php = null;
								AttVal av = null;
								int delim = 0;
								isempty = false;
								streamio.UngetChar(c, doc.docIn);
								string name = ParseAttribute(doc, ref isempty, ref asp, ref php);
								// A null name ends the declaration; the token gets an empty span
								// and carries the attributes gathered so far.
								if (name == null)
								{
									lexer.lexsize--;
									lexer.txtend = lexer.txtstart;
									lexer.state = LexerState.LEX_CONTENT;
									lexer.waswhite = false;
									lexer.token = NewToken(doc, NodeType.XmlDecl);
									lexer.token.attributes = attributes;
									return lexer.token;
								}

								av = new AttVal();
								av.attribute = name;
								av.value = ParseValue(doc, name, true, ref isempty, ref delim);
								av.delim = delim;
								av.dict = attrs.FindAttribute(doc, av);
								AddAttrToList(ref attributes, av);
							}

							// After an attribute, or on '?', a following '>' ends the declaration;
							// any other peeked character is pushed back.
							c = streamio.ReadChar(doc.docIn);
							if (c != '>')
							{
								streamio.UngetChar(c, doc.docIn);
							}
							else
							{
								lexer.lexsize--;
								lexer.txtend = lexer.txtstart;
								lexer.state = LexerState.LEX_CONTENT;
								lexer.waswhite = false;
								lexer.token = NewToken(doc, NodeType.XmlDecl);
								lexer.token.attributes = attributes;
								return lexer.token;
							}
						}
						break;

					case LexerState.LEX_SECTION:
						// The section becomes CDATA only when its first six characters are exactly
						// "CDATA[". They are then removed, so the CDATA text starts at txtstart.
						if (c == '[')
						{
							string section = lexer.lexbuf.Substring((int)lexer.txtstart, (int)(lexer.lexsize - lexer.txtstart));
							if (lexer.lexsize == lexer.txtstart + 6 && section.Equals("CDATA["))
							{
								lexer.state = LexerState.LEX_CDATA;
								lexer.lexsize -= 6;
								break;
							}
						}

						// Any other section ends at "]>"; the ']' is removed and the '>' was never
						// added.
						if (c == ']')
						{
							c = streamio.ReadChar(doc.docIn);
							if (c != '>')
							{
								streamio.UngetChar(c, doc.docIn);
							}
							else
							{
								lexer.lexsize--;
								lexer.txtend = lexer.lexsize;
								lexer.state = LexerState.LEX_CONTENT;
								lexer.waswhite = false;
								return lexer.token = NewToken(doc, NodeType.SectionTag);
							}
						}
						break;

					case LexerState.LEX_CDATA:
						// Only "]]>" ends CDATA. After "]]" and a different character, both that
						// character and the second ']' are pushed back, so "]]]>" still ends
						// correctly.
						if (c == ']')
						{
							c = streamio.ReadChar(doc.docIn);
							if (c != ']')
							{
								streamio.UngetChar(c, doc.docIn);
							}
							else
							{
								c = streamio.ReadChar(doc.docIn);
								if (c != '>')
								{
									streamio.UngetChar(c, doc.docIn);
									streamio.UngetChar(']', doc.docIn);
								}
								else
								{
									// The first ']' is removed; the second ']' and the '>' were
									// never added.
									lexer.lexsize--;
									lexer.txtend = lexer.lexsize;
									lexer.state = LexerState.LEX_CONTENT;
									lexer.waswhite = false;
									return lexer.token = NewToken(doc, NodeType.CDATATag);
								}
							}
						}
						break;
				}
			}

			// At end of input, any text still gathered is returned with a trailing space trimmed.
			// End of input is pushed back so that the next call also stops.
			if (lexer.state == LexerState.LEX_CONTENT)
			{
				lexer.txtend = lexer.lexsize;
				if (lexer.txtend > lexer.txtstart)
				{
					streamio.UngetChar(c, doc.docIn);
					if (lexer.lexbuf[(int)lexer.lexsize - 1] == ' ')
					{
						lexer.lexsize--;
						lexer.txtend = lexer.lexsize;
					}
					lexer.token = TextToken(lexer);
					return lexer.token;
				}
			}
			else if (lexer.state == LexerState.LEX_COMMENT)
			{
				// An unterminated comment is returned as a comment holding everything read so far.
				lexer.txtend = lexer.lexsize;
				lexer.state = LexerState.LEX_CONTENT;
				lexer.waswhite = false;
				return lexer.token = NewToken(doc, NodeType.CommentTag);
			}

			// Null means end of input with nothing to return, which also covers every other
			// unfinished state.
			return null;
		}

		/// <summary>
		/// Reads the raw content of container up to its end tag and returns it as one text token.
		/// State 1 is plain text, 2 a start tag name, and 3 an end tag name after "&lt;/" or
		/// "&lt;\/". Start tags with the container's name raise nested, so only the end tag that
		/// takes nested below zero ends the content; that end tag is pushed back for GetToken.
		/// Returns null when a script with src has only whitespace before a start tag.
		/// </summary>
		public static Node GetCDATA(TidyDocImpl doc, Node container)
		{
			Lexer lexer = doc.lexer;
			uint start = 0;
			int nested = 0;
			int state = 1;
			uint i;
			bool isEmpty = true;
			bool matches = false;
			uint c;
			// hasSrc lets a script whose content so far is only whitespace end as soon as a start
			// tag appears.
			bool hasSrc = attrs.AttrGetById(container, TidyAttrId.TidyAttr_SRC) != null;

			lexer.waswhite = false;
			lexer.txtstart = lexer.txtend = lexer.lexsize;

			while ((c = streamio.ReadChar(doc.docIn)) != intVERS_UNKNOWN)
			{
				AddCharToLexer(lexer, c);
				lexer.txtend = lexer.lexsize;

				if (state == 1)
				{
					if (c != '<')
					{
						// isEmpty stays true while only whitespace has been seen.
						if (isEmpty && !char.IsWhiteSpace((char)c))
							isEmpty = false;
					}
					else
					{
						c = streamio.ReadChar(doc.docIn);
						if (char.IsLetter((char)c))
						{
							// The '<' and the letter are pushed back and the buffer restored, so
							// GetToken reads the tag as markup.
							if (hasSrc)
							{
								if (isEmpty && clean.TagIsId(container, TidyTagId.TidyTag_SCRIPT))
								{
									lexer.lexsize = lexer.txtstart;
									streamio.UngetChar(c, doc.docIn);
									streamio.UngetChar('<', doc.docIn);
									return null;
								}
							}
							// Start tag name characters are collected from start, which marks the
							// first letter.
							AddCharToLexer(lexer, c);
							start = lexer.lexsize - 1;
							state = 2;
						}
						else if (c == '/')
						{
							AddCharToLexer(lexer, c);
							c = streamio.ReadChar(doc.docIn);
							if (!char.IsLetter((char)c))
							{
								streamio.UngetChar(c, doc.docIn);
							}
							else
							{
								streamio.UngetChar(c, doc.docIn);
								// The letter is pushed back so it is appended as the first name
								// character on the next read; start already points at where it
								// will land.
								start = lexer.lexsize;
								state = 3;
							}
						}
						else if (c == '\\')
						{
							AddCharToLexer(lexer, c);
							c = streamio.ReadChar(doc.docIn);
							if (c != '/')
							{
								streamio.UngetChar(c, doc.docIn);
							}
							else
							{
								AddCharToLexer(lexer, c);
								c = streamio.ReadChar(doc.docIn);
								if (!char.IsLetter((char)c))
								{
									streamio.UngetChar(c, doc.docIn);
								}
								else
								{
									streamio.UngetChar(c, doc.docIn);
									start = lexer.lexsize;
									state = 3;
								}
							}
						}
						else
						{
							streamio.UngetChar(c, doc.docIn);
						}
					}
				}
				else if (state == 2)
				{
					if (!char.IsLetter((char)c))
					{
						// The - 1 leaves the terminating non-letter out of the name. Names are
						// compared case-insensitively.
						string containerName = container.element.ToLower();
						string tagText = lexer.lexbuf.Substring((int)start, (int)(lexer.lexsize - start - 1));
						string tagName = tagText.ToLower();
						matches = containerName.Equals(tagName);
						if (matches)
							nested++;
						state = 1;
					}
				}
				else if (state == 3 && !char.IsLetter((char)c))
				{
					string containerName = container.element.ToLower();
					string tagText = lexer.lexbuf.Substring((int)start, (int)(lexer.lexsize - start - 1));
					string tagName = tagText.ToLower();
					matches = containerName.Equals(tagName);

					// A different end tag while the content is still only whitespace ends the
					// content. "</", the name and the character after it are pushed back in
					// reverse order, so they are read again in their original order.
					if (isEmpty && !matches)
					{
						for (i = lexer.lexsize - 1; i >= start; i--)
							streamio.UngetChar(lexer.lexbuf[(int)i], doc.docIn);
						streamio.UngetChar('/', doc.docIn);
						streamio.UngetChar('<', doc.docIn);
						break;
					}

					if (matches)
					{
						// The matching end tag that closes the outermost open element is pushed
						// back and removed from the buffer, so the content ends just before it.
						if (nested-- <= 0)
						{
							for (i = lexer.lexsize - 1; i >= start; i--)
								streamio.UngetChar(lexer.lexbuf[(int)i], doc.docIn);
							streamio.UngetChar('/', doc.docIn);
							streamio.UngetChar('<', doc.docIn);
							lexer.lexsize -= lexer.lexsize - start + 2;
							break;
						}
					}

					// Inside JavaScript, an end tag that does not close the container is escaped
					// by inserting '\' before the '/', so "</b>" in a script becomes "<\/b>".
					// Nothing is inserted when a backslash is already there.
					if (lexer.lexbuf[(int)start - 2] != '\\' && parser.IsJavaScript(container))
					{
						lexer.lexbuf = lexer.lexbuf.Insert((int)start - 1, "\\");
						lexer.lexsize++;
					}

					state = 1;
				}
			}

			// Whitespace-only content yields a zero-length span; otherwise the span runs to the
			// current lexsize.
			if (isEmpty)
				lexer.lexsize = lexer.txtstart = lexer.txtend;
			else
				lexer.txtend = lexer.lexsize;

			return TextToken(lexer);
		}

		/// <summary>
		/// Overwrites the last buffered character; an empty buffer is left unchanged.
		/// </summary>
		public static void ChangeChar(Lexer lexer, char c)
		{
			if (lexer.lexsize > 0)
				lexer.lexbuf = lexer.lexbuf.Remove((int)lexer.lexsize - 1, 1).Insert((int)lexer.lexsize - 1, c.ToString());
		}

		/// <summary>
		/// Text node covering the range txtstart to txtend of the lexer buffer.
		/// </summary>
		public static Node TextToken(Lexer lexer)
		{
			Node node = NewNode(lexer);
			node.start = lexer.txtstart;
			node.end = lexer.txtend;
			return node;
		}

		/// <summary>
		/// Reads the rest of a tag name whose first character is already at txtstart. Unless
		/// TidyXmlTags is set, the name is lowercased and limited to HTML name characters; with it
		/// set, XML name characters apply. Returns the first character outside the name, which has
		/// been consumed but not added to the buffer.
		/// </summary>
		public static char ParseTagName(TidyDocImpl doc)
		{
			Lexer lexer = doc.lexer;
			uint c = lexer.lexbuf[(int)lexer.txtstart];
			bool xml = config.cfgBool(doc, TidyOptionId.TidyXmlTags);

			if (!xml && char.IsUpper((char)c))
				lexer.lexbuf = lexer.lexbuf.Remove((int)lexer.txtstart, 1).Insert((int)lexer.txtstart, char.ToLower((char)c).ToString());

			while ((c = streamio.ReadChar(doc.docIn)) != intVERS_UNKNOWN)
			{
				if (!xml && !IsNamechar(c) || xml && !IsXMLNamechar(c))
					break;

				if (!xml && char.IsUpper((char)c))
					c = char.ToLower((char)c);

				AddCharToLexer(lexer, c);
			}

			lexer.txtend = lexer.lexsize;
			return (char)c;
		}

		/// <summary>
		/// The element name is copied out of the buffer, so callers can roll lexsize back
		/// afterwards. The span is empty at txtstart, and tag types are looked up to set node.tag.
		/// </summary>
		public static Node TagToken(TidyDocImpl doc, NodeType type)
		{
			Lexer lexer = doc.lexer;
			Node node = NewNode(lexer);
			node.type = type;
			node.element = lexer.lexbuf.Substring((int)lexer.txtstart, (int)(lexer.txtend - lexer.txtstart));
			node.start = lexer.txtstart;
			node.end = lexer.txtstart;

			if (type == NodeType.StartTag || type == NodeType.StartEndTag || type == NodeType.EndTag)
				tags.FindTag(doc, node);

			return node;
		}

		/// <summary>
		/// Builds the attribute list in source order until ParseAttribute reports no further name.
		/// Embedded "&lt;%...%&gt;" and "&lt;?...?&gt;" blocks become entries carrying only the
		/// server node. The value is always parsed so the input moves past it, but a name that
		/// fails IsValidAttrName (and, in XML mode, IsValidXMLID) is discarded. isempty becomes
		/// true when the tag ends with "/&gt;".
		/// </summary>
		public static AttVal ParseAttrs(TidyDocImpl doc, ref bool isempty)
		{
			AttVal av, list;
			string value;
			int delim = 0;
			Node asp = null;
			Node php = null;
			list = null;

			while (!EndOfInput(doc))
			{
				string attribute = ParseAttribute(doc, ref isempty, ref asp, ref php);
				if (attribute == null)
				{
					if (asp != null)
					{
						av = new AttVal();
						av.asp = asp;
						AddAttrToList(ref list, av);
					}
					else
					{
						if (php == null)
							break;

						av = new AttVal();
						av.php = php;
						AddAttrToList(ref list, av);
					}
				}
				else
				{
					value = ParseValue(doc, attribute, false, ref isempty, ref delim);

					if (IsValidAttrName(attribute) || config.cfgBool(doc, TidyOptionId.TidyXmlTags) && attrs.IsValidXMLID(attribute))
					{
						av = new AttVal();
						av.delim = delim;
						av.attribute = attribute;
						av.value = value;
						av.dict = attrs.FindAttribute(doc, av);
						AddAttrToList(ref list, av);
						continue;
					}

					av = new AttVal();
					av.attribute = attribute;
					av.value = value;
					FreeAttribute(doc, av);
				}
			}
			return list;
		}

		/// <summary>
		/// True only for a start tag with a dictionary entry whose content model does not have its
		/// lowest bit set.
		/// </summary>
		public static bool ExpectsContent(Node node)
		{
			if (node.type != NodeType.StartTag)
				return false;

			if (node.tag == null)
				return false;

			if ((node.tag.model & 1u) != 0)
				return false;

			return true;
		}

		/// <summary>
		/// Token of the given type spanning the lexer's current txtstart to txtend.
		/// </summary>
		public static Node NewToken(TidyDocImpl doc, NodeType type)
		{
			Lexer lexer = doc.lexer;
			Node node = NewNode(lexer);
			node.type = type;
			node.start = lexer.txtstart;
			node.end = lexer.txtend;
			return node;
		}

		/// <summary>
		/// Parses a doctype from its name to '&gt;'. After the keyword PUBLIC the first quoted string
		/// becomes PUBLIC and any later one SYSTEM; after SYSTEM it becomes SYSTEM. A bracketed
		/// internal subset becomes a child text node. Returns null at end of input or when the name
		/// is not a valid XML name.
		/// </summary>
		public static Node ParseDocTypeDecl(TidyDocImpl doc)
		{
			Lexer lexer = doc.lexer;
			// start marks where the piece being collected begins: first the name, then a keyword,
			// a quoted string or the internal subset.
			int start = (int)lexer.lexsize;
			ParseDocTypeDeclState state = ParseDocTypeDeclState.DT_DOCTYPENAME;
			uint c;
			uint delim = 0;
			bool hasfpi = true;
			Node node = NewNode(lexer);
			node.type = NodeType.DocTypeTag;
			node.start = lexer.txtstart;
			node.end = lexer.txtend;
			lexer.waswhite = false;

			while ((c = streamio.ReadChar(doc.docIn)) != intVERS_UNKNOWN)
			{
				// Outside the internal subset, newlines count as spaces and whitespace runs are
				// stored as one character.
				if (state != ParseDocTypeDeclState.DT_INTSUBSET)
					c = c == '\n' ? ' ' : c;

				if (char.IsWhiteSpace((char)c) && state != ParseDocTypeDeclState.DT_INTSUBSET)
				{
					if (lexer.waswhite)
						continue;

					AddCharToLexer(lexer, c);
					lexer.waswhite = true;
				}
				else
				{
					AddCharToLexer(lexer, c);
					lexer.waswhite = false;
				}

				switch (state)
				{
					case ParseDocTypeDeclState.DT_INTERMEDIATE:
						if (char.ToUpper((char)c) == 'P' || char.ToUpper((char)c) == 'S')
						{
							// A word starting with P or S is taken as PUBLIC or SYSTEM; when it
							// ends, only its first letter is checked.
							start = (int)lexer.lexsize - 1;
							state = ParseDocTypeDeclState.DT_PUBLICSYSTEM;
						}
						else if (c == '[')
						{
							start = (int)lexer.lexsize;
							state = ParseDocTypeDeclState.DT_INTSUBSET;
						}
						else if (c == '\'' || c == '"')
						{
							start = (int)lexer.lexsize;
							delim = c;
							state = ParseDocTypeDeclState.DT_QUOTEDSTRING;
						}
						else if (c == '>')
						{
							// The '>' is removed from the buffer. A SYSTEM identifier is checked
							// as a URL before the name is validated.
							node.end = lexer.lexsize = lexer.lexsize - 1;
							AttVal si = attrs.GetAttrByName(node, "SYSTEM");
							if (si != null)
								attrs.CheckUrl(doc, node, si);

							if (node.element == null || !attrs.IsValidXMLID(node.element))
								return null;

							return node;
						}
						break;

					case ParseDocTypeDeclState.DT_DOCTYPENAME:
						if (char.IsWhiteSpace((char)c) || c == '>' || c == '[')
						{
							// Right after an append, lexbuf.Length equals lexsize, so this takes
							// the name from start up to but not including the terminator. A '>' or
							// '[' is pushed back for DT_INTERMEDIATE to handle.
							node.element = lexer.lexbuf.Substring(start, lexer.lexbuf.Length - start - 1);
							if (c == '>' || c == '[')
							{
								lexer.lexsize--;
								streamio.UngetChar(c, doc.docIn);
							}
							state = ParseDocTypeDeclState.DT_INTERMEDIATE;
						}
						break;

					case ParseDocTypeDeclState.DT_PUBLICSYSTEM:
						if (char.IsWhiteSpace((char)c) || c == '>')
						{
							if (c == '>')
							{
								lexer.lexsize--;
								streamio.UngetChar(c, doc.docIn);
							}
							hasfpi = char.ToUpper(lexer.lexbuf[start]) == 'P';
							state = ParseDocTypeDeclState.DT_INTERMEDIATE;
						}
						break;

					case ParseDocTypeDeclState.DT_QUOTEDSTRING:
						if (c == delim)
						{
							// The string excludes the closing quote. The first string after PUBLIC
							// is the public identifier; hasfpi is then cleared, so a second string
							// becomes SYSTEM.
							string value = lexer.lexbuf.Substring(start, lexer.lexbuf.Length - start - 1);
							AttVal attribute = attrs.AddAttribute(doc, node, hasfpi ? "PUBLIC" : "SYSTEM", value);
							attribute.delim = (int)delim;
							hasfpi = false;
							state = ParseDocTypeDeclState.DT_INTERMEDIATE;
							delim = 0;
						}
						break;

					case ParseDocTypeDeclState.DT_INTSUBSET:
						// The subset text between '[' and ']' becomes a text node under the
						// doctype; the buffer keeps that text.
						if (c == ']')
						{
							lexer.txtstart = (uint)start;
							lexer.txtend = lexer.lexsize - 1;
							Node subset = TextToken(lexer);
							parser.InsertNodeAtEnd(node, subset);
							state = ParseDocTypeDeclState.DT_INTERMEDIATE;
						}
						break;
				}
			}

			// Reaching end of input before '>' discards the doctype.
			FreeNode(doc, node);
			return null;
		}

		/// <summary>
		/// Skips whitespace and stray '=' or quote characters, then reads one attribute name and
		/// returns it; returns null when the tag ends or no name follows. "/&gt;" sets isempty, and
		/// "&lt;%" or "&lt;?" is parsed into asp or php instead of a name. Any other '&lt;' is
		/// pushed back so GetToken sees new markup. The name is lowercased unless TidyXmlTags is
		/// set.
		/// </summary>
		public static string ParseAttribute(TidyDocImpl doc, ref bool isempty, ref Node asp, ref Node php)
		{
			Lexer lexer = doc.lexer;
			int start;
			int len = 0;
			string attr = null;
			asp = null;
			php = null;
			uint c;

			while (true)
			{
				c = streamio.ReadChar(doc.docIn);

				if (c == '/')
				{
					c = streamio.ReadChar(doc.docIn);
					if (c == '>')
					{
						isempty = true;
						return null;
					}
					streamio.UngetChar(c, doc.docIn);
					// A '/' not followed by '>' becomes the first character of the name.
					c = '/';
					break;
				}

				if (c == '>')
					return null;

				if (c == '<')
				{
					c = streamio.ReadChar(doc.docIn);
					if (c == '%')
					{
						asp = ParseAsp(doc);
						return null;
					}
					if (c == '?')
					{
						php = ParsePhp(doc);
						return null;
					}
					streamio.UngetChar(c, doc.docIn);
					streamio.UngetChar('<', doc.docIn);
					return null;
				}

				if (c != '=' && c != '"' && c != '\'')
				{
					if (c == intVERS_UNKNOWN)
					{
						streamio.UngetChar(c, doc.docIn);
						return null;
					}

					if (!char.IsWhiteSpace((char)c))
						break;
				}
			}

			start = (int)lexer.lexsize;
			uint lastc = c;

			// The name ends before '=', '>', '<', whitespace or end of input; a terminator other
			// than whitespace is pushed back for ParseValue or GetToken.
			while (true)
			{
				if (c == '=' || c == '>')
				{
					streamio.UngetChar(c, doc.docIn);
					break;
				}

				if (c == '<' || c == intVERS_UNKNOWN)
				{
					streamio.UngetChar(c, doc.docIn);
					break;
				}

				// A quote right after '-' ends the name, drops the '-', and leaves the quote to be
				// read as a value.
				if (lastc == '-')
				{
					if (c == '"' || c == '\'')
					{
						lexer.lexsize--;
						streamio.UngetChar(c, doc.docIn);
						break;
					}
				}

				if (char.IsWhiteSpace((char)c))
					break;

				if (!config.cfgBool(doc, TidyOptionId.TidyXmlTags) && char.IsUpper((char)c))
					c = char.ToLower((char)c);

				AddCharToLexer(lexer, c);
				lastc = c;
				c = streamio.ReadChar(doc.docIn);
			}

			// The name is copied out, but the buffer is not rolled back here.
			len = (int)lexer.lexsize - start;
			if (len > 0)
			{
				attr = lexer.lexbuf.Substring(start, len);
			}
			else
			{
				attr = null;
			}

			return attr;
		}

		/// <summary>
		/// Reads the value after an attribute name and returns null when no '=' or quote follows;
		/// pdelim reports the quote to use on output. A quoted value runs to its matching quote. An
		/// unquoted one ends at whitespace, '&gt;', '&lt;', a quote directly before '&gt;' (kept in
		/// the value), or "/&gt;" except for URL attributes. Entities are decoded, and unless
		/// TidyLiteralAttribs is set, whitespace is normalised. The buffer is rolled back, so the
		/// result is a copy.
		/// </summary>
		public static string ParseValue(TidyDocImpl doc, string name, bool foldCase, ref bool isempty, ref int pdelim)
		{
			Lexer lexer = doc.lexer;
			int len = 0;
			int start;
			bool munge = true;
			uint c, lastc;
			uint delim = 0;
			pdelim = '"';

			if (config.cfgBool(doc, TidyOptionId.TidyLiteralAttribs))
				munge = false;

			do
			{
				c = streamio.ReadChar(doc.docIn);
				if (c == intVERS_UNKNOWN)
				{
					streamio.UngetChar(c, doc.docIn);
					break;
				}
			} while (char.IsWhiteSpace((char)c));

			if (c != '=' && c != '"' && c != '\'')
			{
				streamio.UngetChar(c, doc.docIn);
				return null;
			}

			do
			{
				c = streamio.ReadChar(doc.docIn);
				if (c == intVERS_UNKNOWN)
				{
					streamio.UngetChar(c, doc.docIn);
					break;
				}
			} while (char.IsWhiteSpace((char)c));

			if (c == '"' || c == '\'')
			{
				delim = c;
			}
			else
			{
				// An unquoted value starting with '<' is a server-side instruction, taken whole by
				// ParseServerInstruction, which also chooses pdelim.
				if (c == '<')
				{
					start = (int)lexer.lexsize;
					AddCharToLexer(lexer, c);
					pdelim = ParseServerInstruction(doc);
					len = (int)lexer.lexsize - start;
					lexer.lexsize = (uint)start;
					if (len > 0)
						return lexer.lexbuf.Substring(start, len);
					return null;
				}
				streamio.UngetChar(c, doc.docIn);
			}

			start = (int)lexer.lexsize;
			c = 0;
			string value;

			while (true)
			{
				lastc = c;
				c = streamio.ReadChar(doc.docIn);

				if (c == intVERS_UNKNOWN)
				{
					streamio.UngetChar(c, doc.docIn);
					break;
				}

				if (delim == 0)
				{
					if (c == '>')
					{
						streamio.UngetChar(c, doc.docIn);
						break;
					}

					if (c == '"' || c == '\'')
					{
						uint quote = c;
						c = streamio.ReadChar(doc.docIn);
						if (c == '>')
						{
							AddCharToLexer(lexer, quote);
							streamio.UngetChar(c, doc.docIn);
							break;
						}
						streamio.UngetChar(c, doc.docIn);
						c = quote;
					}

					// A '<' in an unquoted value ends both the value and the tag. '>' is pushed
					// back after '<', so it is read first and closes the tag, and the '<' then
					// starts the next markup.
					if (c == '<')
					{
						streamio.UngetChar(c, doc.docIn);
						c = '>';
						streamio.UngetChar(c, doc.docIn);
						break;
					}

					if (c == '/')
					{
						c = streamio.ReadChar(doc.docIn);
						if (c == '>' && !attrs.IsUrl(doc, name))
						{
							isempty = true;
							streamio.UngetChar(c, doc.docIn);
							break;
						}
						streamio.UngetChar(c, doc.docIn);
						c = '/';
					}
				}
				else
				{
					if (c == delim)
						break;
				}

				if (c == '&')
				{
					AddCharToLexer(lexer, c);
					ParseEntity(doc, 0);
					// An entity that decodes to a newline becomes a space unless values are kept
					// literal.
					if (lexer.lexbuf[(int)lexer.lexsize - 1] == '\n')
					{
						if (munge)
							ChangeChar(lexer, ' ');
					}
				}
				else
				{
					// A backslash before a newline is dropped and the newline is handled as
					// whitespace; any other backslash is kept.
					if (c == '\\')
					{
						c = streamio.ReadChar(doc.docIn);
						if (c != '\n')
						{
							streamio.UngetChar(c, doc.docIn);
							c = '\\';
						}
					}

					if (char.IsWhiteSpace((char)c))
					{
						if (delim == 0)
							break;

						// When munging a quoted value, newlines in URL attributes are removed and
						// other whitespace becomes a space. Runs collapse because lastc holds the
						// previous character after this conversion.
						if (munge)
						{
							if (c == '\n' && attrs.IsUrl(doc, name))
								continue;

							c = ' ';
							if (lastc == ' ')
								continue;
						}
					}
					else if (foldCase && char.IsUpper((char)c))
					{
						c = char.ToLower((char)c);
					}

					AddCharToLexer(lexer, c);
				}
			}

			len = (int)lexer.lexsize - start;
			lexer.lexsize = (uint)start;

			// An empty quoted value gives "", while a missing unquoted one gives null. When
			// munging, leading and trailing whitespace is trimmed except for alt, title, value and
			// prompt.
			if (len > 0 || delim != 0)
			{
				if (munge && !name.Equals("alt") && !name.Equals("title") && !name.Equals("value") && !name.Equals("prompt"))
				{
					while (char.IsWhiteSpace(lexer.lexbuf[start + len - 1]))
						len--;

					while (len > 0 && char.IsWhiteSpace(lexer.lexbuf[start]))
					{
						start++;
						len--;
					}
				}
				value = lexer.lexbuf.Substring(start, len);
			}
			else
			{
				value = null;
			}

			pdelim = delim != 0 ? (int)delim : '"';
			return value;
		}

		/// <summary>
		/// Appends at the tail so attributes keep source order; the walk makes each append linear
		/// in the length of the list.
		/// </summary>
		public static void AddAttrToList(ref AttVal list, AttVal av)
		{
			if (list == null)
			{
				list = av;
				return;
			}

			AttVal here = list;
			while (here.next != null)
				here = here.next;
			here.next = av;
		}

		/// <summary>
		/// HTML names are ASCII letters, digits, '-', '.', '_' and ':'.
		/// </summary>
		public static bool IsNamechar(uint c)
		{
			return c < 128 && char.IsLetterOrDigit((char)c) || c == '-' || c == '.' || c == '_' || c == ':';
		}

		/// <summary>
		/// Each table lists inclusive ranges as consecutive low and high code point pairs, read by
		/// IsInRanges; a single character appears as a pair with equal bounds.
		/// </summary>
		private static readonly uint[] xmlBaseChars =
		{
			65, 90, 97, 122, 192, 214, 216, 246, 248, 255, 256, 305, 308, 318, 321, 328,
			330, 382, 384, 451, 461, 496, 500, 501, 506, 535, 592, 680, 699, 705, 902, 902,
			904, 906, 908, 908, 910, 929, 931, 974, 976, 982, 986, 986, 988, 988, 990, 990,
			992, 992, 994, 1011, 1025, 1036, 1038, 1103, 1105, 1116, 1118, 1153, 1168, 1220, 1223, 1224,
			1227, 1228, 1232, 1259, 1262, 1269, 1272, 1273, 1329, 1366, 1369, 1369, 1377, 1414, 1488, 1514,
			1520, 1522, 1569, 1594, 1601, 1610, 1649, 1719, 1722, 1726, 1728, 1742, 1744, 1747, 1749, 1749,
			1765, 1766, 2309, 2361, 2365, 2365, 2392, 2401, 2437, 2444, 2447, 2448, 2451, 2472, 2474, 2480,
			2482, 2482, 2486, 2489, 2524, 2525, 2527, 2529, 2544, 2545, 2565, 2570, 2575, 2576, 2579, 2600,
			2602, 2608, 2610, 2611, 2613, 2614, 2616, 2617, 2649, 2652, 2654, 2654, 2674, 2676, 2693, 2699,
			2701, 2701, 2703, 2705, 2707, 2728, 2730, 2736, 2738, 2739, 2741, 2745, 2749, 2749, 2784, 2784,
			2821, 2828, 2831, 2832, 2835, 2856, 2858, 2864, 2866, 2867, 2870, 2873, 2877, 2877, 2908, 2909,
			2911, 2913, 2949, 2954, 2958, 2960, 2962, 2965, 2969, 2970, 2972, 2972, 2974, 2975, 2979, 2980,
			2984, 2986, 2990, 2997, 2999, 3001, 3077, 3084, 3086, 3088, 3090, 3112, 3114, 3123, 3125, 3129,
			3168, 3169, 3205, 3212, 3214, 3216, 3218, 3240, 3242, 3251, 3253, 3257, 3294, 3294, 3296, 3297,
			3333, 3340, 3342, 3344, 3346, 3368, 3370, 3385, 3424, 3425, 3585, 3630, 3632, 3632, 3634, 3635,
			3648, 3653, 3713, 3714, 3716, 3716, 3719, 3720, 3722, 3722, 3725, 3725, 3732, 3735, 3737, 3743,
			3745, 3747, 3749, 3749, 3751, 3751, 3754, 3755, 3757, 3758, 3760, 3760, 3762, 3763, 3773, 3773,
			3776, 3780, 3904, 3911, 3913, 3945, 4256, 4293, 4304, 4342, 4352, 4352, 4354, 4355, 4357, 4359,
			4361, 4361, 4363, 4364, 4366, 4370, 4412, 4412, 4414, 4414, 4416, 4416, 4428, 4428, 4430, 4430,
			4432, 4432, 4436, 4437, 4441, 4441, 4447, 4449, 4451, 4451, 4453, 4453, 4455, 4455, 4457, 4457,
			4461, 4462, 4466, 4467, 4469, 4469, 4510, 4510, 4520, 4520, 4523, 4523, 4526, 4527, 4535, 4536,
			4538, 4538, 4540, 4546, 4587, 4587, 4592, 4592, 4601, 4601, 7680, 7835, 7840, 7929, 7936, 7957,
			7960, 7965, 7968, 8005, 8008, 8013, 8016, 8023, 8025, 8025, 8027, 8027, 8029, 8029, 8031, 8061,
			8064, 8116, 8118, 8124, 8126, 8126, 8130, 8132, 8134, 8140, 8144, 8147, 8150, 8155, 8160, 8172,
			8178, 8180, 8182, 8188, 8486, 8486, 8490, 8491, 8494, 8494, 8576, 8578, 12353, 12436, 12449, 12538,
			12549, 12588, 44032, 55203
		};

		private static readonly uint[] xmlIdeographicChars =
		{
			19968, 40869, 12295, 12295, 12321, 12329
		};

		private static readonly uint[] xmlCombiningChars =
		{
			768, 837, 864, 865, 1155, 1158, 1425, 1441, 1443, 1465, 1467, 1469, 1471, 1471, 1473, 1474,
			1476, 1476, 1611, 1618, 1648, 1648, 1750, 1756, 1757, 1759, 1760, 1764, 1767, 1768, 1770, 1773,
			2305, 2307, 2364, 2364, 2366, 2380, 2381, 2381, 2385, 2388, 2402, 2403, 2433, 2435, 2492, 2492,
			2494, 2494, 2495, 2495, 2496, 2500, 2503, 2504, 2507, 2509, 2519, 2519, 2530, 2531, 2562, 2562,
			2620, 2620, 2622, 2622, 2623, 2623, 2624, 2626, 2631, 2632, 2635, 2637, 2672, 2673, 2689, 2691,
			2748, 2748, 2750, 2757, 2759, 2761, 2763, 2765, 2817, 2819, 2876, 2876, 2878, 2883, 2887, 2888,
			2891, 2893, 2902, 2903, 2946, 2947, 3006, 3010, 3014, 3016, 3018, 3021, 3031, 3031, 3073, 3075,
			3134, 3140, 3142, 3144, 3146, 3149, 3157, 3158, 3202, 3203, 3262, 3268, 3270, 3272, 3274, 3277,
			3285, 3286, 3330, 3331, 3390, 3395, 3398, 3400, 3402, 3405, 3415, 3415, 3633, 3633, 3636, 3642,
			3655, 3662, 3761, 3761, 3764, 3769, 3771, 3772, 3784, 3789, 3864, 3865, 3893, 3893, 3895, 3895,
			3897, 3897, 3902, 3902, 3903, 3903, 3953, 3972, 3974, 3979, 3984, 3989, 3991, 3991, 3993, 4013,
			4017, 4023, 4025, 4025, 8400, 8412, 8417, 8417, 12330, 12335, 12441, 12442
		};

		private static readonly uint[] xmlDigits =
		{
			48, 57, 1632, 1641, 1776, 1785, 2406, 2415, 2534, 2543, 2662, 2671, 2790, 2799, 2918, 2927,
			3047, 3055, 3174, 3183, 3302, 3311, 3430, 3439, 3664, 3673, 3792, 3801, 3872, 3881
		};

		private static readonly uint[] xmlExtenders =
		{
			183, 183, 720, 720, 721, 721, 903, 903, 1600, 1600, 3654, 3654, 3782, 3782, 12293, 12293,
			12337, 12341, 12445, 12446, 12540, 12542
		};

		/// <summary>
		/// Checks the pairs in order and returns on the first range that contains c. Each table
		/// needs an even length, since ranges[i + 1] is read for every i.
		/// </summary>
		private static bool IsInRanges(uint c, uint[] ranges)
		{
			for (int i = 0; i < ranges.Length; i += 2)
			{
				if (c >= ranges[i] && c <= ranges[i + 1])
					return true;
			}
			return false;
		}

		/// <summary>
		/// An XML name character is a letter, '.', '_', ':', '-', or a combining character, digit
		/// or extender from the range tables.
		/// </summary>
		public static bool IsXMLNamechar(uint c)
		{
			return IsXMLLetter(c)
				|| c == '.' || c == '_' || c == ':' || c == '-'
				|| IsInRanges(c, xmlCombiningChars)
				|| IsInRanges(c, xmlDigits)
				|| IsInRanges(c, xmlExtenders);
		}

		/// <summary>
		/// Input counts as exhausted when the reader's position reaches the length of its character
		/// buffer.
		/// </summary>
		public static bool EndOfInput(TidyDocImpl doc)
		{
			return doc.docIn.bufpos == doc.docIn.charbuf.Length;
		}

		/// <summary>
		/// The first character must be a letter and the rest must be HTML name characters. attr
		/// must not be empty; ParseAttribute returns null rather than an empty name.
		/// </summary>
		public static bool IsValidAttrName(string attr)
		{
			uint c = attr[0];

			if (!char.IsLetter((char)c))
				return false;

			for (int i = 1; i < attr.Length; i++)
			{
				c = attr[i];
				if (!IsNamechar(c))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Collects the text after an already consumed "&lt;%" up to "%&gt;", drops that closing
		/// pair, and returns it as an AspTag node, or null if it is empty. txtstart is moved past
		/// the block so the next text starts after it; the text itself stays in the buffer.
		/// </summary>
		public static Node ParseAsp(TidyDocImpl doc)
		{
			Lexer lexer = doc.lexer;
			uint c;
			Node asp = null;
			lexer.txtstart = lexer.lexsize;

			while ((c = streamio.ReadChar(doc.docIn)) != intVERS_UNKNOWN)
			{
				AddCharToLexer(lexer, c);
				if (c == '%')
				{
					if ((c = streamio.ReadChar(doc.docIn)) == intVERS_UNKNOWN)
						break;

					AddCharToLexer(lexer, c);
					if (c == '>')
					{
						lexer.lexsize -= 2;
						break;
					}
				}
			}

			lexer.txtend = lexer.lexsize;
			if (lexer.txtend > lexer.txtstart)
				asp = NewToken(doc, NodeType.AspTag);

			lexer.txtstart = lexer.txtend;
			return asp;
		}

		/// <summary>
		/// Same scheme as ParseAsp for a "&lt;?" block ending at "?&gt;", returning a PhpTag node
		/// or null.
		/// </summary>
		public static Node ParsePhp(TidyDocImpl doc)
		{
			Lexer lexer = doc.lexer;
			uint c;
			Node php = null;
			lexer.txtstart = lexer.lexsize;

			while ((c = streamio.ReadChar(doc.docIn)) != intVERS_UNKNOWN)
			{
				AddCharToLexer(lexer, c);
				if (c == '?')
				{
					if ((c = streamio.ReadChar(doc.docIn)) == intVERS_UNKNOWN)
						break;

					AddCharToLexer(lexer, c);
					if (c == '>')
					{
						lexer.lexsize -= 2;
						break;
					}
				}
			}

			lexer.txtend = lexer.lexsize;
			if (lexer.txtend > lexer.txtstart)
				php = NewToken(doc, NodeType.PhpTag);

			lexer.txtstart = lexer.txtend;
			return php;
		}

		/// <summary>
		/// Copies a server-side value that began with '&lt;', already in the buffer, and returns
		/// the delimiter to quote it with on output. After "&lt;%", "&lt;?" or "&lt;@" it is a rule
		/// that may contain whitespace and ends with its '&gt;' included; otherwise it ends at
		/// whitespace or before '&gt;'. Quoted strings are copied whole, and after a double-quoted
		/// one the result is a single quote. End of input or '&gt;' inside a quote returns 0.
		/// </summary>
		public static int ParseServerInstruction(TidyDocImpl doc)
		{
			Lexer lexer = doc.lexer;
			uint c;
			int delim = '"';
			bool isrule = false;

			c = streamio.ReadChar(doc.docIn);
			AddCharToLexer(lexer, c);

			if (c == '%' || c == '?' || c == '@')
				isrule = true;

			while (true)
			{
				c = streamio.ReadChar(doc.docIn);

				if (c == intVERS_UNKNOWN)
					break;

				if (c == '>')
				{
					if (isrule)
						AddCharToLexer(lexer, c);
					else
						streamio.UngetChar(c, doc.docIn);
					break;
				}

				if (!isrule && char.IsWhiteSpace((char)c))
					break;

				AddCharToLexer(lexer, c);

				if (c == '"')
				{
					do
					{
						c = streamio.ReadChar(doc.docIn);
						if (c == intVERS_UNKNOWN)
						{
							streamio.UngetChar(c, doc.docIn);
							return 0;
						}
						if (c == '>')
						{
							streamio.UngetChar(c, doc.docIn);
							return 0;
						}
						AddCharToLexer(lexer, c);
					} while (c != '"');
					delim = '\'';
				}
				else if (c == '\'')
				{
					do
					{
						c = streamio.ReadChar(doc.docIn);
						if (c == intVERS_UNKNOWN)
						{
							streamio.UngetChar(c, doc.docIn);
							return 0;
						}
						if (c == '>')
						{
							streamio.UngetChar(c, doc.docIn);
							return 0;
						}
						AddCharToLexer(lexer, c);
					} while (c != '\'');
				}
			}

			return delim;
		}

		/// <summary>
		/// Decodes the entity whose '&amp;' is the last buffered character, replacing "&amp;name"
		/// in the buffer with that character. A leading '#' allows numeric references. The name
		/// ends at ';', which is consumed but not added, or at the first non-name character, which
		/// is pushed back. For example, "&amp;lt;" leaves '&lt;', while the unknown "&amp;foo bar"
		/// stays "&amp;foo".
		/// </summary>
		public static void ParseEntity(TidyDocImpl doc, int mode)
		{
			uint start;
			bool first = true;
			bool semicolon = false;
			bool found = false;
			bool isXml = config.cfgBool(doc, TidyOptionId.TidyXmlTags);
			uint c;
			uint ch = 0;
			uint startcol = 0;
			uint entver = 0;
			Lexer lexer = doc.lexer;

			start = lexer.lexsize - 1;

			while ((c = streamio.ReadChar(doc.docIn)) != intVERS_UNKNOWN)
			{
				if (c == ';')
				{
					semicolon = true;
					break;
				}

				if (first && c == '#')
				{
					AddCharToLexer(lexer, c);
					first = false;
				}
				else
				{
					first = false;
					if (IsNamechar(c))
					{
						AddCharToLexer(lexer, c);
					}
					else
					{
						streamio.UngetChar(c, doc.docIn);
						break;
					}
				}
			}

			found = entities.EntityInfo(lexer.lexbuf.Substring((int)start), isXml, ref ch, ref entver);

			// Unknown entities, values from 128 to 159, and values of 256 or more without a
			// closing ';' are not decoded directly.
			if (!found || (ch >= 128 && ch <= 159 || ch >= 256 && c != ';'))
			{
				lexer.columns = startcol;

				if (lexer.lexsize > start + 1)
				{
					// A value from 128 to 159 is mapped through DecodeWin1252 or DecodeMacRoman,
					// as streamio.ReplacementCharEncoding selects; if neither gives a character,
					// the entity is removed from the buffer.
					if (ch >= 128 && ch <= 159)
					{
						uint c1 = 0;

						if (streamio.ReplacementCharEncoding == 7)
							c1 = streamio.DecodeWin1252(ch);
						else if (streamio.ReplacementCharEncoding == 6)
							c1 = streamio.DecodeMacRoman(ch);

						if (c1 != 0)
						{
							lexer.lexsize = start;
							AddCharToLexer(lexer, c1);
							return;
						}

						lexer.lexsize = start;
						return;
					}

					// An unknown entity that ended with ';' gets the ';' back, so the text reads
					// as it was written.
					if (semicolon)
					{
						AddCharToLexer(lexer, ';');
						return;
					}
				}
			}
			else
			{
				if (c != ';')
					lexer.columns = startcol;

				// The entity text is replaced, from the '&' position on, by the decoded character.
				lexer.lexsize = start;

				if (ch == 160 && (mode & Preformatted) != 0)
					ch = ' ';

				AddCharToLexer(lexer, ch);

				// A decoded '&' is written as "&amp;" unless ampersands are quoted on output
				// anyway, so it is not read as a new entity later.
				if (ch == '&' && !config.cfgBool(doc, TidyOptionId.TidyQuoteAmpersand))
					AddStringToLexer(lexer, "amp;");
			}
		}

		/// <summary>
		/// Letters are base or ideographic characters from the range tables.
		/// </summary>
		public static bool IsXMLLetter(uint c)
		{
			return IsInRanges(c, xmlBaseChars) || IsInRanges(c, xmlIdeographicChars);
		}

		/// <summary>
		/// Only sets a flag: the next GetToken returns lexer.token again, so the token to be
		/// replayed must still be stored there.
		/// </summary>
		public static void UngetToken(TidyDocImpl doc)
		{
			doc.lexer.pushed = true;
		}

		/// <summary>
		/// Finds body under the top-level html element. In a frameset document it looks for body
		/// inside noframes within the first frameset. Returns null when any step finds nothing,
		/// including a frameset without noframes.
		/// </summary>
		public static Node FindBody(TidyDocImpl doc)
		{
			Node node = doc != null ? doc.root.content : null;

			while (node != null && !tags.nodeIsHTML(node))
				node = node.next;

			if (node == null)
				return null;

			node = node.content;
			while (node != null && !tags.nodeIsBODY(node) && !tags.nodeIsFRAMESET(node))
				node = node.next;

			if (node != null && tags.nodeIsFRAMESET(node))
			{
				node = node.content;
				while (node != null && !tags.nodeIsNOFRAMES(node))
					node = node.next;

				if (node != null)
				{
					node = node.content;
					while (node != null && !tags.nodeIsBODY(node))
						node = node.next;
				}
			}

			return node;
		}

		/// <summary>
		/// Appends one UTF-16 code unit at a time through AddCharToLexer.
		/// </summary>
		public static void AddStringLiteral(Lexer lexer, string str)
		{
			for (int i = 0; i < str.Length; i++)
				AddCharToLexer(lexer, str[i]);
		}

		/// <summary>
		/// Unlinks first and then releases, so the attribute's server nodes are released after it
		/// has left the list.
		/// </summary>
		public static void RemoveAttribute(TidyDocImpl doc, Node node, AttVal attr)
		{
			DetachAttribute(node, attr);
			FreeAttribute(doc, attr);
		}

		/// <summary>
		/// Unlinks the first entry that is the same object as attr; if attr is not in the list,
		/// nothing changes. attr.next is left as it was.
		/// </summary>
		public static void DetachAttribute(Node node, AttVal attr)
		{
			AttVal av;
			AttVal prev = null;

			for (av = node.attributes; av != null; av = av.next)
			{
				if (ReferenceEquals(av, attr))
				{
					if (prev != null)
					{
						prev.next = attr.next;
						return;
					}
					node.attributes = attr.next;
					return;
				}
				prev = av;
			}
		}

		/// <summary>
		/// Appends through AddAttrToList, so the node's list keeps source order.
		/// </summary>
		public static void InsertAttributeAtEnd(Node node, AttVal av)
		{
			AddAttrToList(ref node.attributes, av);
		}

		/// <summary>
		/// First top-level child of the root that is a doctype, or null.
		/// </summary>
		public static Node FindDocType(TidyDocImpl doc)
		{
			Node node = doc != null ? doc.root.content : null;
			while (node != null && node.type != NodeType.DocTypeTag)
				node = node.next;
			return node;
		}

		/// <summary>
		/// Chooses the XHTML doctype by the TidyDoctypeMode option and records it in
		/// versionEmitted. Returns true when the doctype is omitted, and when an XHTML 1.1 or Basic
		/// doctype declared in the input is kept.
		/// </summary>
		public static bool SetXHTMLDocType(TidyDocImpl doc)
		{
			Lexer lexer = doc.lexer;
			Node doctype = FindDocType(doc);
			TidyDoctypeModes dtmode = (TidyDoctypeModes)config.cfgGet(doc, TidyOptionId.TidyDoctypeMode);
			string pub = "PUBLIC";
			string sys = "SYSTEM";

			// X10T is recorded unless a branch below picks another version; this includes the omit
			// and user cases.
			lexer.versionEmitted = X10T;

			if (dtmode == TidyDoctypeModes.TidyDoctypeOmit)
			{
				if (doctype != null)
					clean.DiscardElement(doc, doctype);
				return true;
			}

			// User mode without a doctype string leaves the document unchanged.
			if (dtmode == TidyDoctypeModes.TidyDoctypeUser && config.cfgGetString(doc, TidyOptionId.TidyDoctype) == null)
				return false;

			// Without a doctype, one is created before the html element; an existing doctype has
			// its name lowercased.
			if (doctype == null)
				doctype = NewDocTypeNode(doc);
			else
				doctype.element = doctype.element.ToLower();

			switch (dtmode)
			{
				case TidyDoctypeModes.TidyDoctypeStrict:
					attrs.RepairAttrValue(doc, doctype, pub, GetFPIFromVers(X10S));
					attrs.RepairAttrValue(doc, doctype, sys, GetSIFromVers(X10S));
					lexer.versionEmitted = X10S;
					break;

				case TidyDoctypeModes.TidyDoctypeLoose:
					attrs.RepairAttrValue(doc, doctype, pub, GetFPIFromVers(X10T));
					attrs.RepairAttrValue(doc, doctype, sys, GetSIFromVers(X10T));
					lexer.versionEmitted = X10T;
					break;

				case TidyDoctypeModes.TidyDoctypeUser:
					attrs.RepairAttrValue(doc, doctype, pub, config.cfgGetString(doc, TidyOptionId.TidyDoctype));
					// User mode sets PUBLIC to the configured string and SYSTEM to an empty
					// string.
					attrs.RepairAttrValue(doc, doctype, sys, "");
					break;

				case TidyDoctypeModes.TidyDoctypeAuto:
					// An XHTML 1.1 doctype from the input that the document still fits is kept,
					// with the standard system identifier added if it had none.
					if ((lexer.versions & XH11) != 0 && lexer.doctype == XH11)
					{
						if (attrs.GetAttrByName(doctype, sys) == null)
							attrs.RepairAttrValue(doc, doctype, sys, GetSIFromVers(XH11));
						lexer.versionEmitted = XH11;
						return true;
					}

					// XHTML 1.1 is emitted when it is still possible and no HTML 4 family flag
					// remains.
					if ((lexer.versions & XH11) != 0 && (lexer.versions & VERS_HTML40) == 0)
					{
						attrs.RepairAttrValue(doc, doctype, pub, GetFPIFromVers(XH11));
						attrs.RepairAttrValue(doc, doctype, sys, GetSIFromVers(XH11));
						lexer.versionEmitted = XH11;
					}
					else
					{
						if ((lexer.versions & XB10) != 0 && lexer.doctype == XB10)
						{
							if (attrs.GetAttrByName(doctype, sys) == null)
								attrs.RepairAttrValue(doc, doctype, sys, GetSIFromVers(XB10));
							lexer.versionEmitted = XB10;
							return true;
						}

						// Otherwise a transitional doctype is used if any loose version fits; if
						// none does, the doctype is discarded.
						if ((lexer.versions & VERS_LOOSE) != 0)
						{
							attrs.RepairAttrValue(doc, doctype, pub, GetFPIFromVers(X10T));
							attrs.RepairAttrValue(doc, doctype, sys, GetSIFromVers(X10T));
							lexer.versionEmitted = X10T;
						}
						else
						{
							if (doctype != null)
								clean.DiscardElement(doc, doctype);
							return false;
						}
					}
					break;
			}

			return false;
		}

		/// <summary>
		/// A declared XHTML 1.1 or Basic doctype wins if the document still fits it; otherwise
		/// HTMLVersion's choice is returned, where int.MaxValue becomes 2147483647 when nothing
		/// fits.
		/// </summary>
		public static uint ApparentVersion(TidyDocImpl doc)
		{
			if (doc.lexer.doctype == XH11 || doc.lexer.doctype == XB10)
			{
				if ((doc.lexer.versions & doc.lexer.doctype) != 0)
					return doc.lexer.doctype;
			}

			return (uint)HTMLVersion(doc);
		}

		/// <summary>
		/// Returns null when the document has no top-level html element; otherwise the new, empty
		/// doctype is inserted just before it.
		/// </summary>
		public static Node NewDocTypeNode(TidyDocImpl doc)
		{
			Node doctype = null;
			Node html = FindHTML(doc);

			if (html == null)
				return null;

			doctype = NewNode(null);
			doctype.type = NodeType.DocTypeTag;
			parser.InsertNodeBeforeElement(html, doctype);
			return doctype;
		}

		/// <summary>
		/// Returns the public identifier of the first row whose vers equals vers exactly, so a mask
		/// with several bits matches nothing. For HT20 this is the first of its three rows. Returns
		/// null when no row matches.
		/// </summary>
		public static string GetFPIFromVers(uint vers)
		{
			for (int i = 0; i < W3C_Doctypes.Length; i++)
			{
				if (W3C_Doctypes[i].vers == vers)
					return W3C_Doctypes[i].fpi;
			}
			return null;
		}

		/// <summary>
		/// Same search as GetFPIFromVers, returning the system identifier; HT20 and HT32 rows have
		/// none, so the result is null for them.
		/// </summary>
		public static string GetSIFromVers(uint vers)
		{
			for (int i = 0; i < W3C_Doctypes.Length; i++)
			{
				if (W3C_Doctypes[i].vers == vers)
					return W3C_Doctypes[i].si;
			}
			return null;
		}

		/// <summary>
		/// Among table rows whose flag is still set in lexer.versions, picks the one with the
		/// lowest score and returns its flag. XHTML output limits the choice to XHTML rows. A
		/// strict or loose doctype mode, or a declared doctype from HTML 4 on, limits it to rows
		/// from HTML 4 on. For example, with both H41S and H40S possible, scores 3 and 6 give H41S.
		/// Returns int.MaxValue when no row qualifies.
		/// </summary>
		public static int HTMLVersion(TidyDocImpl doc)
		{
			int i;
			int best = 0;
			uint score = 0;
			uint vers = doc.lexer.versions;
			uint dtver = doc.lexer.doctype;
			TidyDoctypeModes dtmode = (TidyDoctypeModes)config.cfgGet(doc, TidyOptionId.TidyDoctypeMode);
			bool xhtml = (config.cfgBool(doc, TidyOptionId.TidyXmlOut) || doc.lexer.isvoyager) && !config.cfgBool(doc, TidyOptionId.TidyHtmlOut);
			bool html4 = dtmode == TidyDoctypeModes.TidyDoctypeStrict || dtmode == TidyDoctypeModes.TidyDoctypeLoose || (VERS_FROM40 & dtver) != 0;

			for (i = 0; i < W3C_Doctypes.Length; i++)
			{
				if (xhtml && (VERS_XHTML & W3C_Doctypes[i].vers) == 0)
					continue;

				if (html4 && (VERS_FROM40 & W3C_Doctypes[i].vers) == 0)
					continue;

				if ((vers & W3C_Doctypes[i].vers) != 0)
				{
					// score == 0 means nothing has been chosen yet. Only the last row has a zero
					// score, and its zero flag can never match.
					if (W3C_Doctypes[i].score < score || score == 0)
					{
						score = W3C_Doctypes[i].score;
						best = i;
					}
				}
			}

			if (score != 0)
				return (int)W3C_Doctypes[best].vers;

			return int.MaxValue;
		}

		/// <summary>
		/// Returns true at once for XML output. Otherwise it creates the doctype if it is missing
		/// and sets its PUBLIC identifier from the guessed version; SYSTEM is rewritten only if the
		/// input doctype had one. Always returns true.
		/// </summary>
		public static bool FixDocType(TidyDocImpl doc)
		{
			Lexer lexer = doc.lexer;
			Node doctype = FindDocType(doc);
			uint guessed = intVERS_UNKNOWN;
			bool hadSI = false;

			if (config.cfgBool(doc, TidyOptionId.TidyXmlOut))
				return true;

			// hadSI has to be read before the attributes are repaired.
			if (doctype != null)
				hadSI = attrs.GetAttrByName(doctype, "SYSTEM") != null;

			if (config.cfgBool(doc, TidyOptionId.TidyXmlOut) && !config.cfgBool(doc, TidyOptionId.TidyXhtmlOut))
				guessed = X10T;
			else
				guessed = HT32;

			lexer.versionEmitted = guessed;

			if (doctype != null)
				doctype.element = doctype.element.ToLower();
			else
				doctype = NewDocTypeNode(doc);

			attrs.RepairAttrValue(doc, doctype, "PUBLIC", GetFPIFromVers(guessed));

			if (hadSI)
				attrs.RepairAttrValue(doc, doctype, "SYSTEM", GetSIFromVers(guessed));

			return true;
		}

		/// <summary>
		/// Adds a generator meta element to head unless one with exactly the same content already
		/// exists. Returns false when such an element is found, when there is no head, or when
		/// TidyAccessibilityCheckLevel is nonzero; returns true after inserting a new meta as the
		/// first child of head.
		/// </summary>
		public static bool AddGenerator(TidyDocImpl doc)
		{
			AttVal attval;
			Node node;
			Node head = FindHEAD(doc);

			if (head != null)
			{
				string generator = "IxmeVo RTF-2-HTML";

				for (node = head.content; node != null; node = node.next)
				{
					if (tags.nodeIsMETA(node))
					{
						attval = attrs.AttrGetById(node, TidyAttrId.TidyAttr_NAME);

						if (attrs.AttrValueIs(attval, "generator"))
						{
							attval = attrs.AttrGetById(node, TidyAttrId.TidyAttr_CONTENT);

							if (attrs.AttrHasValue(attval) && attval.value.Equals(generator))
							{
								attval.value = generator;
								return false;
							}
						}
					}
				}

				if (config.cfgGet(doc, TidyOptionId.TidyAccessibilityCheckLevel) == 0ul)
				{
					node = InferredTag(doc, TidyTagId.TidyTag_META);
					attrs.AddAttribute(doc, node, "name", "generator");
					attrs.AddAttribute(doc, node, "content", generator);
					parser.InsertNodeAtStart(head, node);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// First top-level XML declaration, or null.
		/// </summary>
		public static Node FindXmlDecl(TidyDocImpl doc)
		{
			Node node = doc != null ? doc.root.content : null;
			while (node != null && node.type != NodeType.XmlDecl)
				node = node.next;
			return node;
		}

		/// <summary>
		/// Makes sure an XML declaration is the first child of the root, creating one if needed,
		/// then adds encoding and version if they are missing. Only root.content is checked, so a
		/// declaration elsewhere is not reused. Encoding is added only when the output encoding
		/// option is not 4 and GetEncodingNameFromTidyId returns a name. Always returns true.
		/// </summary>
		public static bool FixXmlDecl(TidyDocImpl doc)
		{
			Node xml;
			AttVal version, encoding;
			Lexer lexer = doc.lexer;
			Node root = doc.root;

			if (root.content != null && root.content.type == NodeType.XmlDecl)
			{
				xml = root.content;
			}
			else
			{
				xml = NewNode(lexer);
				xml.type = NodeType.XmlDecl;
				if (root.content != null)
					parser.InsertNodeBeforeElement(root.content, xml);
				else
					root.content = xml;
			}

			version = attrs.GetAttrByName(xml, "version");
			encoding = attrs.GetAttrByName(xml, "encoding");

			if (encoding == null && config.cfgGet(doc, TidyOptionId.TidyOutCharEncoding) != 4)
			{
				string enc = streamio.GetEncodingNameFromTidyId((uint)config.cfgGet(doc, TidyOptionId.TidyOutCharEncoding));
				if (enc != null)
					attrs.AddAttribute(doc, xml, "encoding", enc);
			}

			if (version == null)
				attrs.AddAttribute(doc, xml, "version", "1.0");

			return true;
		}

		/// <summary>
		/// Releases the pushed-back token and empties the inline stack before detaching the lexer
		/// from doc; a null lexer is ignored.
		/// </summary>
		public static void FreeLexer(TidyDocImpl doc)
		{
			Lexer lexer = doc.lexer;
			if (lexer != null)
			{
				if (lexer.pushed)
					FreeNode(doc, lexer.token);

				while (lexer.istacksize > 0)
					istack.PopInline(doc, null);

				doc.lexer = null;
			}
		}

		public static Lexer NewLexer(TidyDocImpl doc)
		{
			Lexer lexer = new Lexer();
			if (lexer != null)
			{
				lexer.lines = 1;
				lexer.columns = 1;
				lexer.state = LexerState.LEX_CONTENT;
				lexer.versions = VERS_ALL | VERS_PROPRIETARY;
				lexer.doctype = intVERS_UNKNOWN;
				lexer.root = doc.root;
			}
			return lexer;
		}

		/// <summary>
		/// Walks up from the parent past each ancestor whose content model includes mask 16, and
		/// returns the first ancestor without it, or null.
		/// </summary>
		public static Node FindContainer(Node node)
		{
			node = node != null ? node.parent : null;
			while (node != null && tags.nodeHasCM(node, 16u))
				node = node.parent;
			return node;
		}

		/// <summary>
		/// Each row holds score, version flag, name, public identifier and system identifier.
		/// HTMLVersion prefers the lowest score among rows that fit; several rows can share a flag,
		/// and lookups by flag take the first. The last row is all zero and matches no version.
		/// </summary>
		public static lexer.doctypes[] W3C_Doctypes = new lexer.doctypes[]
		{
			new lexer.doctypes(2u, HT20, "HTML 2.0", "-//IETF//DTD HTML 2.0//EN", null),
			new lexer.doctypes(2u, HT20, "HTML 2.0", "-//IETF//DTD HTML//EN", null),
			new lexer.doctypes(2u, HT20, "HTML 2.0", "-//W3C//DTD HTML 2.0//EN", null),
			new lexer.doctypes(1u, HT32, "HTML 3.2", "-//W3C//DTD HTML 3.2//EN", null),
			new lexer.doctypes(1u, HT32, "HTML 3.2", "-//W3C//DTD HTML 3.2 Final//EN", null),
			new lexer.doctypes(1u, HT32, "HTML 3.2", "-//W3C//DTD HTML 3.2 Draft//EN", null),
			new lexer.doctypes(6u, H40S, "HTML 4.0 Strict", "-//W3C//DTD HTML 4.0//EN", "http://www.w3.org/TR/REC-html40/strict.dtd"),
			new lexer.doctypes(8u, H40T, "HTML 4.0 Transitional", "-//W3C//DTD HTML 4.0 Transitional//EN", "http://www.w3.org/TR/REC-html40/loose.dtd"),
			new lexer.doctypes(7u, H40F, "HTML 4.0 Frameset", "-//W3C//DTD HTML 4.0 Frameset//EN", "http://www.w3.org/TR/REC-html40/frameset.dtd"),
			new lexer.doctypes(3u, H41S, "HTML 4.01 Strict", "-//W3C//DTD HTML 4.01//EN", "http://www.w3.org/TR/html4/strict.dtd"),
			new lexer.doctypes(5u, H41T, "HTML 4.01 Transitional", "-//W3C//DTD HTML 4.01 Transitional//EN", "http://www.w3.org/TR/html4/loose.dtd"),
			new lexer.doctypes(4u, H41F, "HTML 4.01 Frameset", "-//W3C//DTD HTML 4.01 Frameset//EN", "http://www.w3.org/TR/html4/frameset.dtd"),
			new lexer.doctypes(9u, X10S, "XHTML 1.0 Strict", "-//W3C//DTD XHTML 1.0 Strict//EN", "http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd"),
			new lexer.doctypes(11u, X10T, "XHTML 1.0 Transitional", "-//W3C//DTD XHTML 1.0 Transitional//EN", "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"),
			new lexer.doctypes(10u, X10F, "XHTML 1.0 Frameset", "-//W3C//DTD XHTML 1.0 Frameset//EN", "http://www.w3.org/TR/xhtml1/DTD/xhtml1-frameset.dtd"),
			new lexer.doctypes(12u, XH11, "XHTML 1.1", "-//W3C//DTD XHTML 1.1//EN", "http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd"),
			new lexer.doctypes(13u, XB10, "XHTML Basic 1.0", "-//W3C//DTD XHTML Basic 1.0//EN", "http://www.w3.org/TR/xhtml-basic/xhtml-basic10.dtd"),
			new lexer.doctypes(0u, 0u, null, null, null)
		};

		/// <summary>
		/// Same value as intVERS_PROPRIETARY, but a static field rather than a constant.
		/// </summary>
		public static uint VERS_PROPRIETARY = 57344u;

		/// <summary>
		/// One row of W3C_Doctypes.
		/// </summary>
		public class doctypes
		{
			public uint score;
			public uint vers;
			public string name;
			public string fpi;
			public string si;

			public doctypes(uint aScore, uint aVers, string aName, string aFpi, string aSi)
			{
				score = aScore;
				vers = aVers;
				name = aName;
				fpi = aFpi;
				si = aSi;
			}
		}
	}
}
