using System;
using System.Linq;
using System.Text;

namespace HTMLProcessorNET
{
	/// <summary>
	/// The attribute table and the helpers that find, add, change and check attributes.
	/// </summary>
	public static class attrs
	{
		/// <summary>
		/// The attributes with ids of their own, and whether each holds a URL.
		/// </summary>
		private static readonly AttrDict[] attribute_defs =
		{
			new AttrDict(TidyAttrId.TidyAttr_ACTION, "action", true),
			new AttrDict(TidyAttrId.TidyAttr_BACKGROUND, "background", true),
			new AttrDict(TidyAttrId.TidyAttr_CITE, "cite", true),
			new AttrDict(TidyAttrId.TidyAttr_CLASSID, "classid", true),
			new AttrDict(TidyAttrId.TidyAttr_CODEBASE, "codebase", true),
			new AttrDict(TidyAttrId.TidyAttr_CONTENT, "content", false),
			new AttrDict(TidyAttrId.TidyAttr_DATA, "data", true),
			new AttrDict(TidyAttrId.TidyAttr_HREF, "href", true),
			new AttrDict(TidyAttrId.TidyAttr_ID, "id", false),
			new AttrDict(TidyAttrId.TidyAttr_LONGDESC, "longdesc", true),
			new AttrDict(TidyAttrId.TidyAttr_NAME, "name", false),
			new AttrDict(TidyAttrId.TidyAttr_PROFILE, "profile", true),
			new AttrDict(TidyAttrId.TidyAttr_SRC, "src", true),
			new AttrDict(TidyAttrId.TidyAttr_USEMAP, "usemap", true)
		};

		public static AttrDict FindAttribute(TidyDocImpl doc, AttVal av)
		{
			return Array.Find(attribute_defs, d => d.name == av.attribute);
		}

		public static bool AttrIsId(AttVal av, TidyAttrId id)
		{
			return av != null && av.dict != null && av.dict.id == id;
		}

		public static AttVal AttrGetById(Node node, TidyAttrId id)
		{
			AttVal av = node.attributes;
			while (av != null && !AttrIsId(av, id))
				av = av.next;
			return av;
		}

		public static AttVal GetAttrByName(Node node, string name)
		{
			AttVal av = node.attributes;
			while (av != null && av.attribute != name)
				av = av.next;
			return av;
		}

		public static bool AttrHasValue(AttVal av)
		{
			return av != null && av.value != null;
		}

		/// <summary>
		/// Case is ignored.
		/// </summary>
		public static bool AttrValueIs(AttVal av, string value)
		{
			return AttrHasValue(av) && string.Equals(av.value, value, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Appends a new attribute to the node and returns it.
		/// </summary>
		public static AttVal AddAttribute(TidyDocImpl doc, Node node, string name, string value)
		{
			AttVal av = lexer.NewAttributeEx(doc, name, value, '"');
			lexer.InsertAttributeAtEnd(node, av);
			return av;
		}

		/// <summary>
		/// Sets the value of the named attribute, adding the attribute when the node lacks it.
		/// </summary>
		public static void RepairAttrValue(TidyDocImpl doc, Node node, string name, string value)
		{
			AttVal av = GetAttrByName(node, name);
			if (av != null)
				av.value = value;
			else
				AddAttribute(doc, node, name, value);
		}

		public static bool IsUrl(TidyDocImpl doc, string name)
		{
			return attribute_defs.Any(d => d.isUrl && d.name == name);
		}

		/// <summary>
		/// A valid XML name starts with a letter, '_' or ':' and goes on with name characters.
		/// </summary>
		public static bool IsValidXMLID(string name)
		{
			if (string.IsNullOrEmpty(name) || !lexer.IsXMLLetter(name[0]) && name[0] != '_' && name[0] != ':')
				return false;
			return name.All(c => lexer.IsXMLNamechar(c));
		}

		/// <summary>
		/// Makes the value a usable URL: backslashes become '/', and spaces and non-ASCII
		/// characters are percent-escaped as UTF-8.
		/// </summary>
		public static void CheckUrl(TidyDocImpl doc, Node node, AttVal av)
		{
			if (!AttrHasValue(av))
				return;

			StringBuilder url = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(av.value.Replace('\\', '/')))
			{
				if (b == ' ' || b > 127)
					url.Append('%').Append(b.ToString("X2"));
				else
					url.Append((char)b);
			}
			av.value = url.ToString();
		}

		private static readonly TidyTagId[] anchor_elements =
		{
			TidyTagId.TidyTag_A, TidyTagId.TidyTag_APPLET, TidyTagId.TidyTag_FORM, TidyTagId.TidyTag_FRAME,
			TidyTagId.TidyTag_IFRAME, TidyTagId.TidyTag_IMG, TidyTagId.TidyTag_MAP
		};

		public static bool IsAnchorElement(TidyDocImpl doc, Node node)
		{
			return anchor_elements.Any(id => clean.TagIsId(node, id));
		}

		/// <summary>
		/// Drops the node's entries from the document's anchor list.
		/// </summary>
		public static void RemoveAnchorByNode(TidyDocImpl doc, Node node)
		{
			foreach (string name in doc.anchors.Where(a => a.Value == node).Select(a => a.Key).ToList())
				doc.anchors.Remove(name);
		}
	}
}
