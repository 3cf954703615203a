/*
 * File extension strings, without a leading dot, for the compiled VM image, sasm, ST source,
 * persistent variable id map, memory layout and executable image.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	public static class FileExtensions
	{
		public const string CompiledVMImageExtension = "bin";
		public const string SasmExtension = "sasm";
		public const string StExtension = "st";
		public const string PersistentVariableIdMapExtension = "idmap";
		public const string PersistentMemoryLayoutExtension = "layout";
		public const string SharkExecutableImageExtension = "exs";
	}
}
