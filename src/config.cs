/*
 * Reads option values by indexing a document's number and string arrays with the option id; any
 * nonzero number makes a boolean option true.
 */
namespace HTMLProcessorNET
{
	/// <summary>
	/// Reads a document's option values.
	/// </summary>
	public static class config
	{
		public static bool cfgBool(TidyDocImpl doc, TidyOptionId id)
		{
			return doc.options[(int)id] != 0;
		}

		public static ulong cfgGet(TidyDocImpl doc, TidyOptionId id)
		{
			return doc.options[(int)id];
		}

		public static string cfgGetString(TidyDocImpl doc, TidyOptionId id)
		{
			return doc.stringOptions[(int)id];
		}
	}
}
