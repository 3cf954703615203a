/*
 * Localized labels for the OPC export file dialog; each getter looks its text up through GT._ on
 * every read.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.ExportImport.Opc.Resources
{
    public static class Strings
    {
        public static string FileNameColon
        {
            get { return GT._("File name:"); }
        }

        public static string FileReplaceColon
        {
            get { return GT._("Replace file:"); }
        }

        public static string LocationColon
        {
            get { return GT._("Location:"); }
        }
    }
}
