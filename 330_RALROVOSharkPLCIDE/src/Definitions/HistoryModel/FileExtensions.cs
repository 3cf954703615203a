using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    /// <summary>
    /// Defines the supported history file extensions that are handled by the IDE.
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// The extension for a history logfile.
        /// </summary>
        public const string HistoryLogfileExtension = "hst";
    }
}
