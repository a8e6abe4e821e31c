using System;
using System.Globalization;
using System.Net;
using System.Text;

namespace HTMLProcessorNET
{
	/// <summary>
	/// Looks up character entities and numeric character references.
	/// </summary>
	public static class entities
	{
		/// <summary>
		/// text is a reference without its ';', such as "&amp;amp", "&amp;#65" or "&amp;#x41".
		/// Returns true with its code point for a known named entity or a numeric reference to a
		/// character. In XML mode the only names are amp, lt, gt, quot and apos.
		/// </summary>
		public static bool EntityInfo(string text, bool isXml, ref uint code, ref uint versions)
		{
			Rune rune;
			if (text.StartsWith("&#"))
			{
				bool hex = text.StartsWith("&#x", StringComparison.OrdinalIgnoreCase);
				NumberStyles style = hex ? NumberStyles.AllowHexSpecifier : NumberStyles.None;
				if (!uint.TryParse(text.Substring(hex ? 3 : 2), style, CultureInfo.InvariantCulture, out uint value) || !Rune.TryCreate(value, out rune))
					return false;
			}
			else
			{
				if (isXml && Array.IndexOf(new[] { "&amp", "&lt", "&gt", "&quot", "&apos" }, text) < 0)
					return false;
				string decoded = WebUtility.HtmlDecode(text + ";");
				if (decoded == text + ";")
					return false;
				rune = Rune.GetRuneAt(decoded, 0);
			}

			code = (uint)rune.Value;
			versions = lexer.VERS_ALL;
			return true;
		}
	}
}
