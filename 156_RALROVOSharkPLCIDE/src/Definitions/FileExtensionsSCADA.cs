/*
 * Holds the DpTable template file extension, written without a leading dot.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class FileExtensionsSCADA
    {
        public const string DpTableTemplateExtension = "dptable";

    }
}
