using System.Text;

namespace HTMLProcessorNET
{
	/// <summary>
	/// Reads code points from a StreamIn and names and decodes character encodings. Encoding
	/// numbers: 4 UTF-8, 6 Mac Roman, 7 Windows-1252.
	/// </summary>
	public static class streamio
	{
		/// <summary>
		/// The encoding through which numeric references from 128 to 159 are read.
		/// </summary>
		public static int ReplacementCharEncoding = 7;

		/// <summary>
		/// Returns the next code point, or lexer.intVERS_UNKNOWN at the end without moving past it.
		/// </summary>
		public static uint ReadChar(StreamIn input)
		{
			if (input.bufpos >= input.charbuf.Length)
				return lexer.intVERS_UNKNOWN;
			return input.charbuf[input.bufpos++];
		}

		/// <summary>
		/// Puts c back so that the next ReadChar returns it. Putting back the end marker does
		/// nothing.
		/// </summary>
		public static void UngetChar(uint c, StreamIn input)
		{
			if (c != lexer.intVERS_UNKNOWN)
				input.charbuf[--input.bufpos] = c;
		}

		public static string GetEncodingNameFromTidyId(uint id)
		{
			switch (id)
			{
				case 4:
					return "utf-8";
				case 6:
					return "macintosh";
				case 7:
					return "windows-1252";
				default:
					return null;
			}
		}

		public static uint DecodeWin1252(uint c)
		{
			return DecodeByte(1252, c);
		}

		public static uint DecodeMacRoman(uint c)
		{
			return DecodeByte(10000, c);
		}

		/// <summary>
		/// The code point of byte c, from 128 to 159, in the code page; 0 for other bytes and for
		/// bytes the code page leaves undefined, which decode to the control character of their
		/// own number.
		/// </summary>
		private static uint DecodeByte(int codePage, uint c)
		{
			if (c < 128 || c > 159)
				return 0;
			uint decoded = CodePagesEncodingProvider.Instance.GetEncoding(codePage).GetString(new byte[] { (byte)c })[0];
			return decoded == c ? 0 : decoded;
		}
	}
}
