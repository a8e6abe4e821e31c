namespace HTMLProcessorNET
{
	/// <summary>
	/// Tag tests and removal of elements from the document tree.
	/// </summary>
	public static class clean
	{
		public static bool TagIsId(Node node, TidyTagId id)
		{
			return node != null && node.tag != null && node.tag.id == id;
		}

		/// <summary>
		/// Unlinks the element from its parent and siblings, then frees it and its children.
		/// </summary>
		public static void DiscardElement(TidyDocImpl doc, Node element)
		{
			if (element.prev != null)
				element.prev.next = element.next;
			else if (element.parent != null)
				element.parent.content = element.next;

			if (element.next != null)
				element.next.prev = element.prev;
			else if (element.parent != null)
				element.parent.last = element.prev;

			element.parent = element.prev = element.next = null;
			lexer.FreeNode(doc, element);
		}
	}
}
