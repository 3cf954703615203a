/*
 * String keys for library metadata entries, all sharing the library.metadata prefix.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
	public static class MetadataKeys
	{
		public const string Call = "library.metadata.call";
		public const string Parameter = "library.metadata.parameter";
		public const string VariableModel = "library.metadata.vmodel";
		public const string Common = "library.metadata.common";
	}
}
