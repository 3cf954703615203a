using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
    public static class FileExtensionsHistory
    {
        /// <summary>
        /// History id mapping output file.
        /// </summary>
        public const string PersistentHistoryIdMapExtension = "histidmap";
    }
}
