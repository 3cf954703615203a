/*
 * Extension strings, without a dot, for library files and their metadata files.
 */
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
	public static class FileExtensions
	{
		public const string LibraryExtension = "slb";
		public const string MetadataExtension = "smt";
	}
}
