/*
 * Holds the table of element definitions and the tests that read a node's tag. FindTag matches
 * node.element against the table names and stores the matching Dict on the node. The nodeIs tests
 * and nodeHasCM then read only node.tag, through its id or its model bits. A model of 17 sets both
 * bits, so br, img, input and basefont count as both empty and inline. The table itself is never
 * changed: XML-mode definitions for unknown names are made anew and are not added to it.
 */
using System;

namespace HTMLProcessorNET
{
	/// <summary>
	/// The tag table of the HTML 4.01 elements and the tests on a node's tag.
	/// </summary>
	public static class tags
	{
		/// <summary>
		/// Content-model bits: 1 marks empty elements, 16 inline ones.
		/// </summary>
		private static readonly Dict[] tag_defs =
		{
			new Dict(TidyTagId.TidyTag_A, "a", 16u),
			new Dict(TidyTagId.TidyTag_ABBR, "abbr", 16u),
			new Dict(TidyTagId.TidyTag_ACRONYM, "acronym", 16u),
			new Dict(TidyTagId.TidyTag_ADDRESS, "address", 0u),
			new Dict(TidyTagId.TidyTag_APPLET, "applet", 16u),
			new Dict(TidyTagId.TidyTag_AREA, "area", 1u),
			new Dict(TidyTagId.TidyTag_B, "b", 16u),
			new Dict(TidyTagId.TidyTag_BASE, "base", 1u),
			new Dict(TidyTagId.TidyTag_BASEFONT, "basefont", 17u),
			new Dict(TidyTagId.TidyTag_BDO, "bdo", 16u),
			new Dict(TidyTagId.TidyTag_BIG, "big", 16u),
			new Dict(TidyTagId.TidyTag_BLOCKQUOTE, "blockquote", 0u),
			new Dict(TidyTagId.TidyTag_BODY, "body", 0u),
			new Dict(TidyTagId.TidyTag_BR, "br", 17u),
			new Dict(TidyTagId.TidyTag_BUTTON, "button", 16u),
			new Dict(TidyTagId.TidyTag_CAPTION, "caption", 0u),
			new Dict(TidyTagId.TidyTag_CENTER, "center", 0u),
			new Dict(TidyTagId.TidyTag_CITE, "cite", 16u),
			new Dict(TidyTagId.TidyTag_CODE, "code", 16u),
			new Dict(TidyTagId.TidyTag_COL, "col", 1u),
			new Dict(TidyTagId.TidyTag_COLGROUP, "colgroup", 0u),
			new Dict(TidyTagId.TidyTag_DD, "dd", 0u),
			new Dict(TidyTagId.TidyTag_DEL, "del", 0u),
			new Dict(TidyTagId.TidyTag_DFN, "dfn", 16u),
			new Dict(TidyTagId.TidyTag_DIR, "dir", 0u),
			new Dict(TidyTagId.TidyTag_DIV, "div", 0u),
			new Dict(TidyTagId.TidyTag_DL, "dl", 0u),
			new Dict(TidyTagId.TidyTag_DT, "dt", 0u),
			new Dict(TidyTagId.TidyTag_EM, "em", 16u),
			new Dict(TidyTagId.TidyTag_FIELDSET, "fieldset", 0u),
			new Dict(TidyTagId.TidyTag_FONT, "font", 16u),
			new Dict(TidyTagId.TidyTag_FORM, "form", 0u),
			new Dict(TidyTagId.TidyTag_FRAME, "frame", 1u),
			new Dict(TidyTagId.TidyTag_FRAMESET, "frameset", 0u),
			new Dict(TidyTagId.TidyTag_H1, "h1", 0u),
			new Dict(TidyTagId.TidyTag_H2, "h2", 0u),
			new Dict(TidyTagId.TidyTag_H3, "h3", 0u),
			new Dict(TidyTagId.TidyTag_H4, "h4", 0u),
			new Dict(TidyTagId.TidyTag_H5, "h5", 0u),
			new Dict(TidyTagId.TidyTag_H6, "h6", 0u),
			new Dict(TidyTagId.TidyTag_HEAD, "head", 0u),
			new Dict(TidyTagId.TidyTag_HR, "hr", 1u),
			new Dict(TidyTagId.TidyTag_HTML, "html", 0u),
			new Dict(TidyTagId.TidyTag_I, "i", 16u),
			new Dict(TidyTagId.TidyTag_IFRAME, "iframe", 16u),
			new Dict(TidyTagId.TidyTag_IMG, "img", 17u),
			new Dict(TidyTagId.TidyTag_INPUT, "input", 17u),
			new Dict(TidyTagId.TidyTag_INS, "ins", 0u),
			new Dict(TidyTagId.TidyTag_ISINDEX, "isindex", 1u),
			new Dict(TidyTagId.TidyTag_KBD, "kbd", 16u),
			new Dict(TidyTagId.TidyTag_LABEL, "label", 16u),
			new Dict(TidyTagId.TidyTag_LEGEND, "legend", 0u),
			new Dict(TidyTagId.TidyTag_LI, "li", 0u),
			new Dict(TidyTagId.TidyTag_LINK, "link", 1u),
			new Dict(TidyTagId.TidyTag_MAP, "map", 16u),
			new Dict(TidyTagId.TidyTag_MENU, "menu", 0u),
			new Dict(TidyTagId.TidyTag_META, "meta", 1u),
			new Dict(TidyTagId.TidyTag_NOFRAMES, "noframes", 0u),
			new Dict(TidyTagId.TidyTag_NOSCRIPT, "noscript", 0u),
			new Dict(TidyTagId.TidyTag_OBJECT, "object", 16u),
			new Dict(TidyTagId.TidyTag_OL, "ol", 0u),
			new Dict(TidyTagId.TidyTag_OPTGROUP, "optgroup", 0u),
			new Dict(TidyTagId.TidyTag_OPTION, "option", 0u),
			new Dict(TidyTagId.TidyTag_P, "p", 0u),
			new Dict(TidyTagId.TidyTag_PARAM, "param", 1u),
			new Dict(TidyTagId.TidyTag_PRE, "pre", 0u),
			new Dict(TidyTagId.TidyTag_Q, "q", 16u),
			new Dict(TidyTagId.TidyTag_S, "s", 16u),
			new Dict(TidyTagId.TidyTag_SAMP, "samp", 16u),
			new Dict(TidyTagId.TidyTag_SCRIPT, "script", 16u),
			new Dict(TidyTagId.TidyTag_SELECT, "select", 16u),
			new Dict(TidyTagId.TidyTag_SMALL, "small", 16u),
			new Dict(TidyTagId.TidyTag_SPAN, "span", 16u),
			new Dict(TidyTagId.TidyTag_STRIKE, "strike", 16u),
			new Dict(TidyTagId.TidyTag_STRONG, "strong", 16u),
			new Dict(TidyTagId.TidyTag_STYLE, "style", 0u),
			new Dict(TidyTagId.TidyTag_SUB, "sub", 16u),
			new Dict(TidyTagId.TidyTag_SUP, "sup", 16u),
			new Dict(TidyTagId.TidyTag_TABLE, "table", 0u),
			new Dict(TidyTagId.TidyTag_TBODY, "tbody", 0u),
			new Dict(TidyTagId.TidyTag_TD, "td", 0u),
			new Dict(TidyTagId.TidyTag_TEXTAREA, "textarea", 16u),
			new Dict(TidyTagId.TidyTag_TFOOT, "tfoot", 0u),
			new Dict(TidyTagId.TidyTag_TH, "th", 0u),
			new Dict(TidyTagId.TidyTag_THEAD, "thead", 0u),
			new Dict(TidyTagId.TidyTag_TITLE, "title", 0u),
			new Dict(TidyTagId.TidyTag_TR, "tr", 0u),
			new Dict(TidyTagId.TidyTag_TT, "tt", 16u),
			new Dict(TidyTagId.TidyTag_U, "u", 16u),
			new Dict(TidyTagId.TidyTag_UL, "ul", 0u),
			new Dict(TidyTagId.TidyTag_VAR, "var", 16u),
		};

		/// <summary>
		/// Searches the table linearly by id. It returns null for TidyTag_UNKNOWN, which no entry
		/// carries, and for any id the table lacks.
		/// </summary>
		public static Dict LookupTagDef(TidyTagId id)
		{
			return Array.Find(tag_defs, d => d.id == id);
		}

		/// <summary>
		/// Sets node.tag from node.element; null for unknown names. In XML mode every name has a
		/// definition, which is made for it when it is not in the table.
		/// </summary>
		public static void FindTag(TidyDocImpl doc, Node node)
		{
			// The comparison is exact and case-sensitive, so "P" does not find "p". With XML tags
			// on, "P" therefore gets an UNKNOWN definition instead of the p entry.
			node.tag = Array.Find(tag_defs, d => d.name == node.element);
			// Outside XML mode an unmatched name leaves tag null. In XML mode each call builds a
			// new Dict, so two nodes with the same unknown name hold different objects with equal
			// fields; compare their names, not the references.
			if (node.tag == null && config.cfgBool(doc, TidyOptionId.TidyXmlTags))
				node.tag = new Dict(TidyTagId.TidyTag_UNKNOWN, node.element, 0u);
		}

		/// <summary>
		/// This test and the four after it go through TagIsId. A null node, a node whose tag is
		/// null, or an XML-mode UNKNOWN definition gives false.
		/// </summary>
		public static bool nodeIsHTML(Node node)
		{
			return clean.TagIsId(node, TidyTagId.TidyTag_HTML);
		}

		public static bool nodeIsBODY(Node node)
		{
			return clean.TagIsId(node, TidyTagId.TidyTag_BODY);
		}

		public static bool nodeIsFRAMESET(Node node)
		{
			return clean.TagIsId(node, TidyTagId.TidyTag_FRAMESET);
		}

		public static bool nodeIsNOFRAMES(Node node)
		{
			return clean.TagIsId(node, TidyTagId.TidyTag_NOFRAMES);
		}

		public static bool nodeIsMETA(Node node)
		{
			return clean.TagIsId(node, TidyTagId.TidyTag_META);
		}

		/// <summary>
		/// contentModel is a bit mask, and any shared bit gives true. For example, asking with 17
		/// is true for br (17), a (16) and hr (1), but false for div (0). XML-mode UNKNOWN
		/// definitions have model 0 and never match.
		/// </summary>
		public static bool nodeHasCM(Node node, uint contentModel)
		{
			return node != null && node.tag != null && (node.tag.model & contentModel) != 0;
		}
	}
}
