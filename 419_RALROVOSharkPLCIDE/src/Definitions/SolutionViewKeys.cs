/*
 * Keys selecting a solution item view: default, editor, printable or property editor.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class SolutionViewKeys
	{
		public const string Default = "default";
		public const string Editor = "editor";
		public const string PrintableView = "printableview";
		public const string PropertyEditor = "propertyeditor";
	}
}
