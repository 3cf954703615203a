/*
 * Supplies translated labels for Modbus import settings.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusTools.Resources
{
    public static class Strings
    {
        /// <summary>
        /// Each getter calls GT._ on every read, so no label text is cached here.
        /// </summary>
        public static string ImportFileColon { get { return GT._("Import file:"); } }
        public static string DelimiterColon { get { return GT._("Delimiter:"); } }
        public static string MaxElementsInGroupColon { get { return GT._("Maximal elements in group:"); } }
        public static string MergeOverEmptySpace { get { return GT._("Merge over empty space"); } }
        public static string EncodingColon { get { return GT._("Encoding:"); } }
    }
}
