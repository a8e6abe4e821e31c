using System;
using System.Collections.Generic;
using System.Linq;

namespace HTMLProcessorNET
{
	/// <summary>
	/// A document being processed: its tree, its input, its lexer and its option values.
	/// </summary>
	public class TidyDocImpl
	{
		public Node root = new Node { type = NodeType.RootNode };
		public Lexer lexer;
		public StreamIn docIn;
		/// <summary>
		/// Option values indexed by TidyOptionId: booleans as 0 or 1, numbers as they are. Every
		/// option starts at 0, which is off.
		/// </summary>
		public ulong[] options = new ulong[Enum.GetValues<TidyOptionId>().Length];
		/// <summary>
		/// Values of the string options, indexed by TidyOptionId. Every one starts as null.
		/// </summary>
		public string[] stringOptions = new string[Enum.GetValues<TidyOptionId>().Length];
		/// <summary>
		/// Anchors registered for id and name attributes, each name with its element.
		/// </summary>
		public Dictionary<string, Node> anchors = new Dictionary<string, Node>();
	}

	/// <summary>
	/// The whole input as code points, read from bufpos onward.
	/// </summary>
	public class StreamIn
	{
		public uint[] charbuf;
		public int bufpos;

		public StreamIn(string text)
		{
			charbuf = text.EnumerateRunes().Select(r => (uint)r.Value).ToArray();
		}
	}

	/// <summary>
	/// A token or a tree node. Its text is the span [start, end) of the lexer's buffer.
	/// </summary>
	public class Node
	{
		public Node parent;
		public Node prev;
		public Node next;
		public Node content;
		public Node last;
		public AttVal attributes;
		public Dict tag;
		public string element;
		public NodeType type;
		public uint start;
		public uint end;
		public uint line;
		public uint column;
		public bool closed;
		public bool isImplicit;
		public bool linebreak;
		public bool specialCloseTag;
	}

	/// <summary>
	/// One attribute of a node. An ASP or PHP block inside a tag is an entry with no name that
	/// holds the block in asp or php.
	/// </summary>
	public class AttVal
	{
		public AttVal next;
		public AttrDict dict;
		public Node asp;
		public Node php;
		public int delim;
		public string attribute;
		public string value;
	}

	/// <summary>
	/// A tag definition: its id, its name and its content-model bits (1 empty, 16 inline).
	/// </summary>
	public class Dict
	{
		public TidyTagId id;
		public string name;
		public uint model;

		public Dict(TidyTagId aId, string aName, uint aModel)
		{
			id = aId;
			name = aName;
			model = aModel;
		}
	}

	/// <summary>
	/// An attribute definition: its id, its name and whether its value is a URL.
	/// </summary>
	public class AttrDict
	{
		public TidyAttrId id;
		public string name;
		public bool isUrl;

		public AttrDict(TidyAttrId aId, string aName, bool aIsUrl)
		{
			id = aId;
			name = aName;
			isUrl = aIsUrl;
		}
	}

	/// <summary>
	/// An inline element on the lexer's inline stack, to be reopened after a block boundary.
	/// </summary>
	public class InlineEntry
	{
		public Dict tag;
		public string element;
		public AttVal attributes;
	}

	/// <summary>
	/// The lexer's state. Tokens refer to spans of lexbuf, whose first lexsize characters are in
	/// use.
	/// </summary>
	public class Lexer
	{
		public uint lines;
		public uint columns;
		public bool waswhite;
		public bool pushed;
		public bool isvoyager;
		public uint versions;
		public uint doctype;
		public uint versionEmitted;
		public Node root;
		public Node parent;
		public Node token;
		public Node inode;
		public InlineEntry insert;
		public List<InlineEntry> istack = new List<InlineEntry>();
		public LexerState state;
		public string lexbuf = "";
		public uint lexsize;
		public uint txtstart;
		public uint txtend;

		public int istacksize => istack.Count;
	}
}
