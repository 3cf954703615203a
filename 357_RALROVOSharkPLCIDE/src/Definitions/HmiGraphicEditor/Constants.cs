/*
 * Shared enums for the HMI graphic editor, plus one extension method that maps a file content type
 * to the name of its export folder.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public enum GadgetImageStretch : int
    {
        None,
        Stretch,
        UniformStretch
    }

    public enum FileContentType
    {
        Image
    }

    /// <summary>The graphic export's folder of each content type (its content URIs point into it).</summary>
    public static class FileContentTypeExtensions
    {
        /// <summary>
        /// Image maps to "images"; any other value falls back to its enum name in lower case.
        /// </summary>
        public static string GetDirectoryName(this FileContentType type) => type == FileContentType.Image ? "images" : type.ToString().ToLowerInvariant();
    }

    public enum ChartTypes
    {
        Line
    }

    public enum ChartLegendSettings
    {
        Show,
        Hide,
    }
}

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public struct ContextRange
    {
        public int Start;
        public int End;
    }
}
