/*
 * Enumerations shared by the lexer, the tables and the document. Several depend on their members'
 * order or names: option ids index the document's option arrays, tag and attribute ids are matched
 * against table entries, and node type names appear in printed token descriptions.
 */
namespace HTMLProcessorNET
{
	/// <summary>
	/// Names are printed through ToString by the tokenizer program and the test helper, so renaming
	/// a member changes every expected test string that contains it, such as StartTag.
	/// </summary>
	public enum NodeType
	{
		RootNode,
		DocTypeTag,
		CommentTag,
		ProcInsTag,
		TextNode,
		StartTag,
		EndTag,
		StartEndTag,
		CDATATag,
		SectionTag,
		AspTag,
		JsteTag,
		PhpTag,
		XmlDecl
	}

	public enum LexerState
	{
		LEX_CONTENT,
		LEX_GT,
		LEX_ENDTAG,
		LEX_STARTTAG,
		LEX_COMMENT,
		LEX_DOCTYPE,
		LEX_PROCINSTR,
		LEX_CDATA,
		LEX_SECTION,
		LEX_ASP,
		LEX_JSTE,
		LEX_PHP,
		LEX_XMLDECL
	}

	public enum ParseDocTypeDeclState
	{
		DT_INTERMEDIATE,
		DT_DOCTYPENAME,
		DT_PUBLICSYSTEM,
		DT_QUOTEDSTRING,
		DT_INTSUBSET
	}

	/// <summary>
	/// Values of the TidyDoctypeMode option. Auto is 0, the default.
	/// </summary>
	public enum TidyDoctypeModes
	{
		TidyDoctypeAuto,
		TidyDoctypeOmit,
		TidyDoctypeStrict,
		TidyDoctypeLoose,
		TidyDoctypeUser
	}

	/// <summary>
	/// Each value is an index into both TidyDocImpl.options and stringOptions. Their lengths come
	/// from this enum's member count, so a new member gets its own slot, starting at 0 or null.
	/// </summary>
	public enum TidyOptionId
	{
		TidyAccessibilityCheckLevel,
		TidyDoctype,
		TidyDoctypeMode,
		TidyFixComments,
		TidyHtmlOut,
		TidyLiteralAttribs,
		TidyOutCharEncoding,
		TidyQuoteAmpersand,
		TidyXhtmlOut,
		TidyXmlOut,
		TidyXmlPIs,
		TidyXmlTags
	}

	public enum TidyAttrId
	{
		/// <summary>
		/// No entry of the attribute table carries this id, and as the zero value it is the default
		/// for any unset TidyAttrId.
		/// </summary>
		TidyAttr_UNKNOWN,
		TidyAttr_ACTION,
		TidyAttr_BACKGROUND,
		TidyAttr_CITE,
		TidyAttr_CLASSID,
		TidyAttr_CODEBASE,
		TidyAttr_CONTENT,
		TidyAttr_DATA,
		TidyAttr_HREF,
		TidyAttr_ID,
		TidyAttr_LONGDESC,
		TidyAttr_NAME,
		TidyAttr_PROFILE,
		TidyAttr_SRC,
		TidyAttr_USEMAP
	}

	/// <summary>
	/// One id for each element in the tag table, and UNKNOWN for names outside it.
	/// </summary>
	public enum TidyTagId
	{
		/// <summary>
		/// FindTag also gives this id, with model 0, to the definitions it makes in XML mode for
		/// names outside the table.
		/// </summary>
		TidyTag_UNKNOWN,
		TidyTag_A,
		TidyTag_ABBR,
		TidyTag_ACRONYM,
		TidyTag_ADDRESS,
		TidyTag_APPLET,
		TidyTag_AREA,
		TidyTag_B,
		TidyTag_BASE,
		TidyTag_BASEFONT,
		TidyTag_BDO,
		TidyTag_BIG,
		TidyTag_BLOCKQUOTE,
		TidyTag_BODY,
		TidyTag_BR,
		TidyTag_BUTTON,
		TidyTag_CAPTION,
		TidyTag_CENTER,
		TidyTag_CITE,
		TidyTag_CODE,
		TidyTag_COL,
		TidyTag_COLGROUP,
		TidyTag_DD,
		TidyTag_DEL,
		TidyTag_DFN,
		TidyTag_DIR,
		TidyTag_DIV,
		TidyTag_DL,
		TidyTag_DT,
		TidyTag_EM,
		TidyTag_FIELDSET,
		TidyTag_FONT,
		TidyTag_FORM,
		TidyTag_FRAME,
		TidyTag_FRAMESET,
		TidyTag_H1,
		TidyTag_H2,
		TidyTag_H3,
		TidyTag_H4,
		TidyTag_H5,
		TidyTag_H6,
		TidyTag_HEAD,
		TidyTag_HR,
		TidyTag_HTML,
		TidyTag_I,
		TidyTag_IFRAME,
		TidyTag_IMG,
		TidyTag_INPUT,
		TidyTag_INS,
		TidyTag_ISINDEX,
		TidyTag_KBD,
		TidyTag_LABEL,
		TidyTag_LEGEND,
		TidyTag_LI,
		TidyTag_LINK,
		TidyTag_MAP,
		TidyTag_MENU,
		TidyTag_META,
		TidyTag_NOFRAMES,
		TidyTag_NOSCRIPT,
		TidyTag_OBJECT,
		TidyTag_OL,
		TidyTag_OPTGROUP,
		TidyTag_OPTION,
		TidyTag_P,
		TidyTag_PARAM,
		TidyTag_PRE,
		TidyTag_Q,
		TidyTag_S,
		TidyTag_SAMP,
		TidyTag_SCRIPT,
		TidyTag_SELECT,
		TidyTag_SMALL,
		TidyTag_SPAN,
		TidyTag_STRIKE,
		TidyTag_STRONG,
		TidyTag_STYLE,
		TidyTag_SUB,
		TidyTag_SUP,
		TidyTag_TABLE,
		TidyTag_TBODY,
		TidyTag_TD,
		TidyTag_TEXTAREA,
		TidyTag_TFOOT,
		TidyTag_TH,
		TidyTag_THEAD,
		TidyTag_TITLE,
		TidyTag_TR,
		TidyTag_TT,
		TidyTag_U,
		TidyTag_UL,
		TidyTag_VAR
	}
}
