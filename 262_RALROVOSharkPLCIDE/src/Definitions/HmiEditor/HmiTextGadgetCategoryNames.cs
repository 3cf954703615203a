/*
 * Holds the translated "Text Gadgets" category name, looked up once.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	using RALROVO.Core.Gettext;

	public static class HmiTextGadgetCategoryNames
	{
		public static readonly string MainCategory = GT._("Text Gadgets");
	}
}
