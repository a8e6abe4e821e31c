using System.Collections.Generic;
using HTMLProcessorNET;

/// <summary>
/// Builds documents the way a caller does, and describes the tokens that GetToken returns.
/// </summary>
internal static class Lex
{
	public static TidyDocImpl Doc(string html, params TidyOptionId[] on)
	{
		TidyDocImpl doc = new TidyDocImpl();
		foreach (TidyOptionId id in on)
			doc.options[(int)id] = 1;
		doc.docIn = new StreamIn(html);
		doc.lexer = lexer.NewLexer(doc);
		return doc;
	}

	public static string Text(TidyDocImpl doc, Node node)
	{
		return doc.lexer.lexbuf.Substring((int)node.start, (int)(node.end - node.start));
	}

	/// <summary>
	/// "Type element name=value ... 'text'", each part only where the token has it. A value in
	/// single quotes had them as its delimiter.
	/// </summary>
	public static string Show(TidyDocImpl doc, Node node)
	{
		if (node == null)
			return "null";
		string s = node.type.ToString();
		if (node.element != null)
			s += " " + node.element;
		for (AttVal av = node.attributes; av != null; av = av.next)
		{
			Node block = av.asp ?? av.php;
			s += " " + (block != null ? block.type + "=" + Text(doc, block) : av.attribute + "=" + Quote(av.value, av.delim == '\''));
		}
		string text = Text(doc, node);
		return text.Length > 0 ? s + " " + Quote(text, true) : s;
	}

	private static string Quote(string text, bool quoted)
	{
		return quoted ? "'" + text + "'" : text;
	}

	/// <summary>
	/// Every token up to the end of input, with "null" for a null token before the end.
	/// </summary>
	public static string[] Tokens(TidyDocImpl doc, uint mode = lexer.MixedContent)
	{
		List<string> tokens = new List<string>();
		while (true)
		{
			Node node = lexer.GetToken(doc, mode);
			if (node == null && lexer.EndOfInput(doc))
				return tokens.ToArray();
			tokens.Add(Show(doc, node));
		}
	}

	public static string[] Tokens(string html, uint mode = lexer.MixedContent, params TidyOptionId[] on)
	{
		return Tokens(Doc(html, on), mode);
	}
}
