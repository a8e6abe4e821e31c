/*
 * Tests the tree helpers on documents built node by node. Nodes come from InferredTag or GetToken
 * and are linked with InsertNodeAtEnd. The finders, attribute list operations, doctype and
 * XML-declaration fixers, generator meta insertion, lexer lifecycle and name-character predicates
 * are then checked against the resulting tree. Most tests share Add, which appends an inferred
 * element under a parent, and Attrs, which flattens an attribute list to a comparable string. No
 * test shares state with another.
 */
using System.Linq;
using HTMLProcessorNET;
using Xunit;

/// <summary>
/// The node, attribute, doctype and lexer helpers, on trees built as a caller builds them.
/// </summary>
public class TreeTests
{
	/// <summary>
	/// Appends a newly inferred element as the last child of parent and returns it, so calls can
	/// nest to build chains such as html, frameset, noframes.
	/// </summary>
	private static Node Add(TidyDocImpl doc, Node parent, TidyTagId id)
	{
		Node node = lexer.InferredTag(doc, id);
		parser.InsertNodeAtEnd(parent, node);
		return node;
	}

	/// <summary>
	/// Joins the attributes in list order as name=value pairs separated by '|', so an assertion
	/// checks both order and contents. A node without attributes gives an empty string, and a null
	/// value adds nothing after '='.
	/// </summary>
	private static string Attrs(Node node)
	{
		string s = "";
		for (AttVal av = node.attributes; av != null; av = av.next)
			s += (s.Length > 0 ? "|" : "") + av.attribute + "=" + av.value;
		return s;
	}

	/// <summary>
	/// A document with an html element whose doctype mode is set.
	/// </summary>
	private static TidyDocImpl XhtmlDoc(TidyDoctypeModes mode)
	{
		TidyDocImpl doc = Lex.Doc("");
		// The mode is stored as a ulong in the numeric option table, indexed by the option id.
		doc.options[(int)TidyOptionId.TidyDoctypeMode] = (ulong)mode;
		Add(doc, doc.root, TidyTagId.TidyTag_HTML);
		return doc;
	}

	[Fact]
	public void NewInferredAndClonedNodes()
	{
		TidyDocImpl doc = Lex.Doc("<b class=x>");
		// The b start tag read here is the source for the clone below.
		Node b = lexer.GetToken(doc, lexer.MixedContent);
		Node text = lexer.NewNode(doc.lexer);
		Assert.Equal(NodeType.TextNode, text.type);
		Assert.Equal(1u, text.line);
		Assert.Equal("\n", Lex.Text(doc, lexer.NewLineNode(doc.lexer)));

		Node meta = lexer.InferredTag(doc, TidyTagId.TidyTag_META);
		Assert.Equal("StartTag meta", Lex.Show(doc, meta));
		Assert.True(meta.isImplicit);

		// The clone shares b's tag definition but gets its own attribute list head.
		Node clone = lexer.CloneNode(doc, b);
		Assert.Equal("StartTag b class=x", Lex.Show(doc, clone));
		Assert.Same(b.tag, clone.tag);
		Assert.NotSame(b.attributes, clone.attributes);
	}

	[Fact]
	public void AttributesAreInsertedDetachedAndRemoved()
	{
		TidyDocImpl doc = Lex.Doc("");
		// NewNode is called with no lexer; only the node's attribute list is used afterward.
		Node node = lexer.NewNode(null);
		AttVal src = lexer.NewAttributeEx(doc, "src", "b.png", '"');
		AttVal alt = lexer.NewAttributeEx(doc, "alt", "a", '"');
		Assert.True(attrs.AttrIsId(src, TidyAttrId.TidyAttr_SRC));
		lexer.InsertAttributeAtEnd(node, src);
		// alt goes ahead of src, and AddAttribute then appends id last, giving the order alt, src,
		// id.
		lexer.InsertAttributeAtStart(node, alt);
		attrs.AddAttribute(doc, node, "id", "c");
		Assert.Equal("alt=a|src=b.png|id=c", Attrs(node));

		lexer.DetachAttribute(node, src);
		// Detaching src again, once it is no longer in the list, leaves the list unchanged.
		lexer.DetachAttribute(node, src);
		Assert.Equal("alt=a|id=c", Attrs(node));
		lexer.RemoveAttribute(doc, node, alt);
		Assert.Equal("id=c", Attrs(node));
	}

	[Fact]
	public void FreeNodeDropsTheAnchorsOfItsAnchorElements()
	{
		TidyDocImpl doc = Lex.Doc("<a name=top><img id=pic><p id=x>");
		Node a = lexer.GetToken(doc, lexer.MixedContent);
		Node img = lexer.GetToken(doc, lexer.MixedContent);
		Node p = lexer.GetToken(doc, lexer.MixedContent);
		// Nesting img under a puts it inside the subtree FreeNode releases; p stays outside it.
		parser.InsertNodeAtEnd(a, img);
		doc.anchors["top"] = a;
		doc.anchors["pic"] = img;
		doc.anchors["x"] = p;

		// Freeing a drops the anchors of a and its descendant img, leaving only x, and clears both
		// nodes' attribute lists.
		lexer.FreeNode(doc, a);
		Assert.Equal(new[] { "x" }, doc.anchors.Keys.ToArray());
		Assert.Null(a.attributes);
		Assert.Null(img.attributes);
	}

	[Fact]
	public void FindersWalkTheTree()
	{
		TidyDocImpl doc = Lex.Doc("");
		// With an empty root NewDocTypeNode returns null; after html is added below, it yields a
		// node.
		Assert.Null(lexer.NewDocTypeNode(doc));
		Node html = Add(doc, doc.root, TidyTagId.TidyTag_HTML);
		Node head = Add(doc, html, TidyTagId.TidyTag_HEAD);
		Node noframes = Add(doc, Add(doc, html, TidyTagId.TidyTag_FRAMESET), TidyTagId.TidyTag_NOFRAMES);
		// The frameset's noframes has no body yet, so no body is found.
		Assert.Null(lexer.FindBody(doc));
		// FindBody must reach a body nested inside frameset and noframes, not only a direct child
		// of html.
		Node body = Add(doc, noframes, TidyTagId.TidyTag_BODY);
		Node p = Add(doc, body, TidyTagId.TidyTag_P);
		Node i = Add(doc, Add(doc, p, TidyTagId.TidyTag_B), TidyTagId.TidyTag_I);

		Assert.Same(html, lexer.FindHTML(doc));
		Assert.Same(head, lexer.FindHEAD(doc));
		Assert.Same(body, lexer.FindBody(doc));
		// FindContainer returns p for i rather than i's immediate parent b.
		Assert.Same(p, lexer.FindContainer(i));

		Assert.Null(lexer.FindDocType(doc));
		Node doctype = lexer.NewDocTypeNode(doc);
		Assert.Same(doctype, lexer.FindDocType(doc));
		// The new doctype becomes the root's first child, ahead of html.
		Assert.Same(doctype, doc.root.content);
		Assert.Null(lexer.FindXmlDecl(doc));
		// The declaration is inserted at the front, displacing the doctype as first child.
		lexer.FixXmlDecl(doc);
		Assert.Same(doc.root.content, lexer.FindXmlDecl(doc));
	}

	[Fact]
	public void VersionsAndIdentifiers()
	{
		TidyDocImpl doc = Lex.Doc("");
		doc.lexer.versions = lexer.H41S | lexer.H41T | lexer.X10S;
		// With several versions possible, H41S is chosen while XML output is off and X10S once it
		// is on; with only HT32 the result is int.MaxValue.
		Assert.Equal((int)lexer.H41S, lexer.HTMLVersion(doc));
		doc.options[(int)TidyOptionId.TidyXmlOut] = 1;
		Assert.Equal((int)lexer.X10S, lexer.HTMLVersion(doc));
		doc.lexer.versions = lexer.HT32;
		Assert.Equal(int.MaxValue, lexer.HTMLVersion(doc));

		doc.lexer.doctype = lexer.XH11;
		// A doctype of XH11 gives int.MaxValue while versions exclude XH11, and XH11 once they
		// include it.
		Assert.Equal((uint)int.MaxValue, lexer.ApparentVersion(doc));
		doc.lexer.versions = lexer.XH11 | lexer.H41S;
		Assert.Equal(lexer.XH11, lexer.ApparentVersion(doc));

		Assert.Equal("-//W3C//DTD HTML 4.01//EN", lexer.GetFPIFromVers(lexer.H41S));
		Assert.Equal("http://www.w3.org/TR/html4/strict.dtd", lexer.GetSIFromVers(lexer.H41S));
		// HT32 has no system identifier, which is why its doctype below carries PUBLIC alone.
		Assert.Null(lexer.GetSIFromVers(lexer.HT32));
	}

	[Fact]
	public void FixDocTypeWritesHtml32()
	{
		TidyDocImpl doc = XhtmlDoc(TidyDoctypeModes.TidyDoctypeAuto);
		// In auto mode with only an empty html element, a doctype is created with the HTML 3.2
		// identifier, and HT32 is recorded as emitted.
		Assert.True(lexer.FixDocType(doc));
		Assert.Equal("PUBLIC=-//W3C//DTD HTML 3.2//EN", Attrs(lexer.FindDocType(doc)));
		Assert.Equal(lexer.HT32, doc.lexer.versionEmitted);

		doc = Lex.Doc("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"x.dtd\"><html>");
		// The doctype and html tokens are appended in source order so the parsed doctype is the
		// one rewritten.
		parser.InsertNodeAtEnd(doc.root, lexer.GetToken(doc, lexer.MixedContent));
		parser.InsertNodeAtEnd(doc.root, lexer.GetToken(doc, lexer.MixedContent));
		Assert.True(lexer.FixDocType(doc));
		Assert.Equal("html", lexer.FindDocType(doc).element);
		// The existing node is rewritten in place: PUBLIC gets the 3.2 identifier and the SYSTEM
		// attribute remains without a value.
		Assert.Equal("PUBLIC=-//W3C//DTD HTML 3.2//EN|SYSTEM=", Attrs(lexer.FindDocType(doc)));
	}

	[Fact]
	public void SetXHTMLDocTypeFollowsTheDoctypeMode()
	{
		// pub and sys match the prefixes Attrs produces, so expected strings read
		// PUBLIC=fpi|SYSTEM=si.
		string pub = "PUBLIC=", sys = "|SYSTEM=";
		TidyDocImpl doc = XhtmlDoc(TidyDoctypeModes.TidyDoctypeStrict);
		// Strict mode writes the X10S identifiers and records X10S as emitted, while the call
		// returns false.
		Assert.False(lexer.SetXHTMLDocType(doc));
		Assert.Equal(pub + lexer.GetFPIFromVers(lexer.X10S) + sys + lexer.GetSIFromVers(lexer.X10S), Attrs(lexer.FindDocType(doc)));
		Assert.Equal(lexer.X10S, doc.lexer.versionEmitted);

		doc = XhtmlDoc(TidyDoctypeModes.TidyDoctypeLoose);
		Assert.False(lexer.SetXHTMLDocType(doc));
		Assert.Equal(pub + lexer.GetFPIFromVers(lexer.X10T) + sys + lexer.GetSIFromVers(lexer.X10T), Attrs(lexer.FindDocType(doc)));

		doc = XhtmlDoc(TidyDoctypeModes.TidyDoctypeUser);
		Assert.False(lexer.SetXHTMLDocType(doc));
		// User mode without a TidyDoctype string adds no doctype. Once the string is set, PUBLIC
		// takes it and SYSTEM has no value.
		Assert.Null(lexer.FindDocType(doc));
		doc.stringOptions[(int)TidyOptionId.TidyDoctype] = "-//Me//DTD Mine//EN";
		lexer.SetXHTMLDocType(doc);
		Assert.Equal(pub + "-//Me//DTD Mine//EN" + sys, Attrs(lexer.FindDocType(doc)));

		doc = XhtmlDoc(TidyDoctypeModes.TidyDoctypeOmit);
		lexer.NewDocTypeNode(doc);
		// Omit mode removes the existing doctype and returns true.
		Assert.True(lexer.SetXHTMLDocType(doc));
		Assert.Null(lexer.FindDocType(doc));

		doc = XhtmlDoc(TidyDoctypeModes.TidyDoctypeAuto);
		Assert.False(lexer.SetXHTMLDocType(doc));
		// Auto mode with the lexer's default versions settles on X10T.
		Assert.Equal(lexer.X10T, doc.lexer.versionEmitted);
		doc = XhtmlDoc(TidyDoctypeModes.TidyDoctypeAuto);
		doc.lexer.versions = doc.lexer.doctype = lexer.XH11;
		Assert.True(lexer.SetXHTMLDocType(doc));
		// With versions and doctype both XH11, only SYSTEM is written; sys.Substring(1) drops the
		// leading separator.
		Assert.Equal(sys.Substring(1) + lexer.GetSIFromVers(lexer.XH11), Attrs(lexer.FindDocType(doc)));
		doc = XhtmlDoc(TidyDoctypeModes.TidyDoctypeAuto);
		doc.lexer.versions = lexer.H41S;
		// When versions hold only H41S, auto mode writes no doctype.
		Assert.False(lexer.SetXHTMLDocType(doc));
		Assert.Null(lexer.FindDocType(doc));
	}

	[Fact]
	public void AddGeneratorAddsOneMetaTag()
	{
		TidyDocImpl doc = XhtmlDoc(TidyDoctypeModes.TidyDoctypeAuto);
		Node head = Add(doc, lexer.FindHTML(doc), TidyTagId.TidyTag_HEAD);
		Add(doc, head, TidyTagId.TidyTag_TITLE);
		Assert.True(lexer.AddGenerator(doc));
		// A second call returns false and adds nothing. The meta sits before title as head's first
		// child.
		Assert.False(lexer.AddGenerator(doc));
		Assert.Equal("name=generator|content=IxmeVo RTF-2-HTML", Attrs(head.content));
		Assert.True(tags.nodeIsMETA(head.content));
		Assert.False(tags.nodeIsMETA(head.content.next));
	}

	[Fact]
	public void FixXmlDeclPutsADeclarationFirst()
	{
		TidyDocImpl doc = XhtmlDoc(TidyDoctypeModes.TidyDoctypeAuto);
		doc.options[(int)TidyOptionId.TidyOutCharEncoding] = 7;
		Assert.True(lexer.FixXmlDecl(doc));
		// The declaration lists encoding before version and sits ahead of html.
		Assert.Equal("encoding=windows-1252|version=1.0", Attrs(doc.root.content));
		Assert.Same(lexer.FindHTML(doc), doc.root.content.next);

		doc = Lex.Doc("<?xml version=\"1.1\"?>");
		doc.options[(int)TidyOptionId.TidyOutCharEncoding] = 4;
		// The declaration read from input is kept. With this encoding option no encoding attribute
		// is added, and version stays 1.1.
		doc.root.content = lexer.GetToken(doc, lexer.MixedContent);
		lexer.FixXmlDecl(doc);
		Assert.Equal("version=1.1", Attrs(doc.root.content));
	}

	[Fact]
	public void NewLexerAndFreeLexer()
	{
		TidyDocImpl doc = Lex.Doc("<b class=x>");
		Lexer lx = doc.lexer;
		Assert.Equal(LexerState.LEX_CONTENT, lx.state);
		// A new lexer starts in content state, allows every version plus proprietary ones, has an
		// unknown doctype and points at the document root.
		Assert.Equal(lexer.VERS_ALL | lexer.VERS_PROPRIETARY, lx.versions);
		Assert.Equal(lexer.intVERS_UNKNOWN, lx.doctype);
		Assert.Same(doc.root, lx.root);

		Node b = lexer.GetToken(doc, lexer.MixedContent);
		// The pushed-back b and the two inline stack entries must all be released by FreeLexer,
		// which clears b's attributes and empties the stack.
		lexer.UngetToken(doc);
		lx.istack.Add(new InlineEntry { tag = b.tag, element = b.element });
		lx.istack.Add(new InlineEntry { tag = b.tag, element = b.element });
		lexer.FreeLexer(doc);
		Assert.Null(doc.lexer);
		Assert.Equal(0, lx.istacksize);
		Assert.Null(b.attributes);
	}

	[Fact]
	public void GetTokenReplaysInlineElementsFirst()
	{
		TidyDocImpl doc = Lex.Doc("<b class=x><i>text<p>");
		Node b = lexer.GetToken(doc, lexer.MixedContent);
		Node i = lexer.GetToken(doc, lexer.MixedContent);
		doc.lexer.istack.Add(new InlineEntry { tag = b.tag, element = b.element, attributes = b.attributes });
		doc.lexer.istack.Add(new InlineEntry { tag = i.tag, element = i.element });
		// Pointing insert at the first stack entry makes GetToken replay the stacked inline
		// elements before reading more input.
		doc.lexer.insert = doc.lexer.istack[0];

		Node again = lexer.GetToken(doc, lexer.MixedContent);
		Assert.True(again.isImplicit);
		// The replayed b is implicit and gets its own copy of the stacked attributes.
		Assert.NotSame(b.attributes, again.attributes);
		Assert.Equal("StartTag b class=x", Lex.Show(doc, again));
		Assert.Equal("StartTag i", Lex.Show(doc, lexer.GetToken(doc, lexer.MixedContent)));
		// A pending inode is returned before the remaining input, so u comes ahead of the text and
		// p.
		doc.lexer.inode = lexer.InferredTag(doc, TidyTagId.TidyTag_U);
		Assert.Equal(new[] { "StartTag u", "TextNode 'text'", "StartTag p" }, Lex.Tokens(doc));
	}

	[Fact]
	public void NameCharacterRules()
	{
		// IsNamechar accepts ASCII letters, digits and the marks -._: but rejects é and a code
		// point above 0xFFFF.
		Assert.All("aZ09-._:", c => Assert.True(lexer.IsNamechar(c)));
		Assert.All(" <>=/\"'\u00e9", c => Assert.False(lexer.IsNamechar(c)));
		Assert.False(lexer.IsNamechar(0x10041));
		// An attribute name may contain '-' but must not start with a digit or contain ';'.
		Assert.True(lexer.IsValidAttrName("data-x"));
		Assert.False(lexer.IsValidAttrName("1a"));
		Assert.False(lexer.IsValidAttrName("a;b"));

		// The XML predicates are wider: é counts as a letter and the middle dot as a name
		// character.
		Assert.True(lexer.IsXMLLetter('\u00e9'));
		Assert.False(lexer.IsXMLLetter('1'));
		Assert.True(lexer.IsXMLNamechar('\u00b7'));
	}
}
