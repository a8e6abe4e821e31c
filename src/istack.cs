namespace HTMLProcessorNET
{
	/// <summary>
	/// The lexer's stack of inline elements, which are reopened as implicit start tags.
	/// </summary>
	public static class istack
	{
		public static AttVal DupAttrs(TidyDocImpl doc, AttVal list)
		{
			if (list == null)
				return null;

			AttVal copy = new AttVal();
			copy.attribute = list.attribute;
			copy.value = list.value;
			copy.delim = list.delim;
			copy.dict = list.dict;
			copy.asp = list.asp;
			copy.php = list.php;
			copy.next = DupAttrs(doc, list.next);
			return copy;
		}

		/// <summary>
		/// Returns an implicit start tag for the entry at lexer.insert and moves insert to the next
		/// entry, or to null after the last. With insert null, returns lexer.inode and clears it.
		/// </summary>
		public static Node InsertedToken(TidyDocImpl doc)
		{
			Lexer lexer = doc.lexer;
			Node node;
			if (lexer.insert == null)
			{
				node = lexer.inode;
				lexer.inode = null;
				return node;
			}

			InlineEntry entry = lexer.insert;
			node = HTMLProcessorNET.lexer.NewToken(doc, NodeType.StartTag);
			node.isImplicit = true;
			node.element = entry.element;
			node.tag = entry.tag;
			node.attributes = DupAttrs(doc, entry.attributes);

			int next = lexer.istack.IndexOf(entry) + 1;
			lexer.insert = next < lexer.istacksize ? lexer.istack[next] : null;
			return node;
		}

		/// <summary>
		/// Removes the top entry of the inline stack. The node closed with it is not looked at.
		/// </summary>
		public static void PopInline(TidyDocImpl doc, Node node)
		{
			Lexer lexer = doc.lexer;
			InlineEntry top = lexer.istack[lexer.istacksize - 1];
			lexer.istack.RemoveAt(lexer.istacksize - 1);
			if (ReferenceEquals(lexer.insert, top))
				lexer.insert = null;
		}
	}
}
