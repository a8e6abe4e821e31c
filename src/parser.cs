using System;

namespace HTMLProcessorNET
{
	/// <summary>
	/// Links nodes into the document tree, and tells script languages apart.
	/// </summary>
	public static class parser
	{
		public static void InsertNodeAtStart(Node element, Node node)
		{
			node.parent = element;
			node.prev = null;
			node.next = element.content;
			if (element.content != null)
				element.content.prev = node;
			else
				element.last = node;
			element.content = node;
		}

		public static void InsertNodeAtEnd(Node element, Node node)
		{
			node.parent = element;
			node.next = null;
			node.prev = element.last;
			if (element.last != null)
				element.last.next = node;
			else
				element.content = node;
			element.last = node;
		}

		public static void InsertNodeBeforeElement(Node element, Node node)
		{
			Node parent = element.parent;
			node.parent = parent;
			node.next = element;
			node.prev = element.prev;
			element.prev = node;
			if (node.prev != null)
				node.prev.next = node;
			else if (parent != null)
				parent.content = node;
		}

		/// <summary>
		/// True unless the element's type or language attribute names a language other than
		/// JavaScript.
		/// </summary>
		public static bool IsJavaScript(Node node)
		{
			foreach (string name in new[] { "type", "language" })
			{
				AttVal av = attrs.GetAttrByName(node, name);
				if (attrs.AttrHasValue(av) && av.value.IndexOf("javascript", StringComparison.OrdinalIgnoreCase) < 0)
					return false;
			}
			return true;
		}
	}
}
