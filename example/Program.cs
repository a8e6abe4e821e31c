using System;
using System.IO;
using HTMLProcessorNET;

/// <summary>
/// Tokenises an HTML file: Tokenize FILE [MODE], where MODE is 0 IgnoreWhitespace, 1 MixedContent
/// (the default), 2 Preformatted or 3 IgnoreMarkup. Prints one line per token.
/// </summary>
TidyDocImpl doc = new TidyDocImpl();
doc.docIn = new StreamIn(File.ReadAllText(args[0]));
doc.lexer = lexer.NewLexer(doc);
uint mode = args.Length > 1 ? uint.Parse(args[1]) : lexer.MixedContent;

while (true)
{
	Node token = lexer.GetToken(doc, mode);
	// A null token before the end of input is an unknown start tag, which is skipped.
	if (token == null)
	{
		if (lexer.EndOfInput(doc))
			break;
		continue;
	}

	Console.Write(token.type + (token.element != null ? " " + token.element : ""));
	for (AttVal av = token.attributes; av != null; av = av.next)
	{
		Node block = av.asp ?? av.php;
		if (block != null)
			Console.Write(" " + block.type + "=\"" + Text(block) + "\"");
		else
			Console.Write(" " + av.attribute + "=\"" + av.value + "\"");
	}
	Console.WriteLine(" |" + Text(token) + "|");
}

string Text(Node node)
{
	return doc.lexer.lexbuf.Substring((int)node.start, (int)(node.end - node.start));
}
