/*
 * Checks the lexer's output through the Lex helper, which builds a document with the given
 * options, calls GetToken until end of input and describes each token. Most facts compare whole
 * token lists. A few call GetToken directly when lexer state must be set first or a token object
 * compared.
 */
using HTMLProcessorNET;
using Xunit;

/// <summary>
/// The tokenising jobs, through GetToken as a caller calls it.
/// </summary>
public class TokenTests
{
	[Fact]
	public void MixedContentGivesTextTagsAttributesAndComments()
	{
		// Expected results: tag and attribute names are lowercased, the double-quoted class value
		// is trimmed and space runs are collapsed. &nbsp; becomes U+00A0, a literal ampersand is
		// kept as &amp;, and the newline before </p> is gone.
		Assert.Equal(new[]
		{
			"StartTag p class=intro id=main",
			"TextNode 'Hello world &amp; more\u00a0'",
			"StartEndTag br",
			"StartTag img src=a.png alt=' pic '",
			"CommentTag ' note '",
			"EndTag p"
		}, Lex.Tokens("<P CLASS=\"  intro  \" id=main>Hello   world &amp; more&nbsp;<BR/><img src=\"a.png\" alt=' pic '><!-- note -->\n</p>"));
		// Before a plain '>' the slash stays in the unquoted href value, while "/>" after "all"
		// closes br as a StartEndTag.
		Assert.Equal(new[] { "StartTag a href=/x/", "StartEndTag br clear=all" }, Lex.Tokens("<a href=/x/><br clear=all/>"));
	}

	[Fact]
	public void WhitespaceModes()
	{
		Assert.Equal(new[] { "StartTag ul", "StartTag li", "TextNode 'a'", "EndTag li", "StartTag li", "TextNode 'b'", "EndTag li", "EndTag ul" },
			Lex.Tokens("<ul>\n  <li>a</li>\n  <li>b</li>\n</ul>\n", lexer.IgnoreWhitespace));
		Assert.Equal(new[] { "TextNode ' a b '", "EndTag p" }, Lex.Tokens(" a \n\t b </p>"));
		// Preformatted mode keeps tabs and newlines but turns both &nbsp; and U+00A0 into plain
		// spaces.
		Assert.Equal(new[] { "TextNode ' a \n\t b  x'" }, Lex.Tokens(" a \n\t b&nbsp;\u00a0x", lexer.Preformatted));
		Assert.Equal(new[] { "TextNode 'a<b>c'" }, Lex.Tokens("a<b>c", lexer.IgnoreMarkup));
	}

	[Fact]
	public void ScriptBodyIsReadRawUpToItsEndTag()
	{
		TidyDocImpl doc = Lex.Doc("<script>var s = \"<p>hi</p>\" + \"<\\/b>\"; if (a<b) x(\"<script></script>\");</script><p>");
		doc.lexer.parent = lexer.GetToken(doc, lexer.MixedContent);
		// Each "</" inside the body comes back as "<\/", including the one in the quoted nested
		// script. The body runs to the final </script>.
		Assert.Equal("TextNode 'var s = \"<p>hi<\\/p>\" + \"<\\/b>\"; if (a<b) x(\"<script><\\/script>\");'", Lex.Show(doc, lexer.GetToken(doc, lexer.CdataContent)));
		Assert.Equal(new[] { "EndTag script", "StartTag p" }, Lex.Tokens(doc));
	}

	[Fact]
	public void DoctypesKeepTheirIdentifiersAndInternalSubset()
	{
		// The SYSTEM value gets URL treatment, turning the space into %20 and the backslash into
		// '/', while the token text keeps the original.
		Assert.Equal(new[] { "DocTypeTag html PUBLIC=-//W3C//DTD HTML 4.01//EN SYSTEM=http://a%20b/s.dtd 'html PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"http://a b\\s.dtd\"'" },
			Lex.Tokens("<!DOCTYPE html PUBLIC \"-//W3C//DTD HTML 4.01//EN\"\n \"http://a b\\s.dtd\">"));
		Assert.Equal(new[] { "DocTypeTag html SYSTEM='about:legacy-compat' 'html SYSTEM 'about:legacy-compat''" },
			Lex.Tokens("<!doctype html SYSTEM 'about:legacy-compat'>"));

		TidyDocImpl doc = Lex.Doc("<!DOCTYPE doc [ <!ENTITY x \"y\"> ]>");
		Node doctype = lexer.GetToken(doc, lexer.MixedContent);
		Assert.Equal("doc", doctype.element);
		Assert.Equal(" <!ENTITY x \"y\"> ", Lex.Text(doc, doctype.content));
	}

	[Fact]
	public void ProcessingInstructionsAndXmlDeclaration()
	{
		Assert.Equal(new[] { "XmlDecl version=1.0 encoding='utf-8'", "ProcInsTag xml-stylesheet ' href=\"s.css\"'", "ProcInsTag pi ' a'", "ProcInsTag pi", "TextNode '?'", "ProcInsTag" },
			Lex.Tokens("<?xml version=\"1.0\" encoding='utf-8'?><?xml-stylesheet href=\"s.css\"?><?pi a><?pi?>?<?>"));
		// With XML PIs on, only "?>" ends the instruction, so the '>' after "a" stays inside it.
		Assert.Equal(new[] { "ProcInsTag pi ' a>b'", "TextNode 'c'" }, Lex.Tokens("<?pi a>b?>c", lexer.MixedContent, TidyOptionId.TidyXmlPIs));
	}

	[Fact]
	public void ServerBlocksAloneAndInsideTags()
	{
		Assert.Equal(new[] { "AspTag '= x '", "TextNode 'a'", "PhpTag 'php echo 1; '", "JsteTag ' j '", "StartTag p" },
			Lex.Tokens("<%= x %>a<?php echo 1; ?><# j #><p>"));
		// Blocks inside a tag become nameless attribute entries, shown by their type and kept in
		// source order among the real attributes.
		Assert.Equal(new[] { "StartTag img AspTag== x  src=a.png PhpTag=php y  alt=b", "TextNode 'c'" },
			Lex.Tokens("<img <%= x %> src=\"a.png\" <?php y ?> alt=b>c"));
		Assert.Equal(new[] { "StartTag a title='<%= \"x\" %>' href=<?php u ?>" },
			Lex.Tokens("<a title=<%= \"x\" %> href=<?php u ?>>"));
	}

	[Fact]
	public void CdataAndOtherSections()
	{
		Assert.Equal(new[] { "CDATATag 'raw <b> ] ]]'", "SectionTag 'if !IE'", "TextNode 'x'", "SectionTag 'endif'" },
			Lex.Tokens("<![CDATA[raw <b> ] ]]]]><![if !IE]>x<![endif]>"));
	}

	[Fact]
	public void EntitiesAreDecodedOrLeftLiteral()
	{
		// In these cases &#150; maps through Windows-1252 to U+2013, and &eacute decodes without
		// its ';' while &hellip does not. The surrogate &#xD800; stays literal because
		// Rune.TryCreate rejects it.
		Assert.Equal(new[] { "TextNode 'a<b AB \u2013 &bogus; &amp; \u00e9 &hellip x&#xD800;y &#'" },
			Lex.Tokens("a&lt;b &#65;&#x42; &#150; &bogus; &amp &eacute &hellip x&#xD800;y &#"));
		Assert.Equal(new[] { "StartTag a title='x &amp; y z'" }, Lex.Tokens("<a title='x &amp; y&#10;z'>"));
		// 129 is undefined in Windows-1252, so the reference yields nothing.
		Assert.Equal(new[] { "TextNode 'ab'" }, Lex.Tokens("a&#129;b"));
		try
		{
			// The encoding is a static field shared by every test, hence the restore in finally.
			// Mac Roman maps 136 to U+00E0.
			streamio.ReplacementCharEncoding = 6;
			Assert.Equal(new[] { "TextNode '\u00e0'" }, Lex.Tokens("&#136;"));
		}
		finally
		{
			streamio.ReplacementCharEncoding = 7;
		}
	}

	[Fact]
	public void UngetTokenReturnsTheSameTokenAgain()
	{
		TidyDocImpl doc = Lex.Doc("<p>a");
		Node p = lexer.GetToken(doc, lexer.MixedContent);
		lexer.UngetToken(doc);
		Assert.Same(p, lexer.GetToken(doc, lexer.MixedContent));
		Assert.Equal(new[] { "TextNode 'a'" }, Lex.Tokens(doc));
	}

	[Fact]
	public void XmlModeKeepsCaseAndKnowsEveryName()
	{
		Assert.Equal(new[] { "StartTag Foo Bar=1", "StartEndTag x:y", "TextNode '&nbsp;&amp;<'", "EndTag Foo" },
			Lex.Tokens("<Foo Bar=\"1\"><x:y/>&nbsp;&amp;&lt;</Foo>", lexer.MixedContent, TidyOptionId.TidyXmlTags));
	}

	[Fact]
	public void ErrorPaths()
	{
		Assert.Empty(Lex.Tokens("</p"));
		// An unknown start tag gives a null token, and its attributes do not appear in any later
		// token.
		Assert.Equal(new[] { "null", "TextNode 'x'" }, Lex.Tokens("<foo a=1>x"));
		Assert.Equal(new[] { "CommentTag ' a -= b '", "TextNode 'after'" }, Lex.Tokens("<!-- a -- b -->after"));
		Assert.Equal(new[] { "CommentTag ' a == b '" }, Lex.Tokens("<!-- a -- b -->", lexer.MixedContent, TidyOptionId.TidyFixComments));
		Assert.Equal(new[] { "CommentTag ' open'" }, Lex.Tokens("<!-- open"));
		Assert.Equal(new[] { "CommentTag ' open -'" }, Lex.Tokens("<!-- open -"));
		Assert.Equal(new[] { "null", "TextNode 'x'" }, Lex.Tokens("<!DOCTYPE 1bad>x"));
	}
}
