/*
 * Resolves, once in the static constructor, the OPC data folder under the company data path and
 * the opc.xml settings file inside it, then logs the settings path to the paths trace source.
 */
using System.IO;
using RALROVO.Core.Logging;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class PathNamesOPC
    {
        #region Locals

        private static readonly RalrovoTraceSource Trace;

        static PathNamesOPC()
        {
            Trace = TraceManager.Get(typeof(PathNamesOPC), "paths", "declaration", "debug");

            OpcDataPath = new DirectoryInfo(Path.Combine(PathNames.CompanyDataPath.FullName, "OPC"));
            SettingsPath = new FileInfo(Path.Combine(OpcDataPath.FullName, "opc.xml"));

            Trace.TraceInformation("PathNamesOPC.SettingsPath = {0}", SettingsPath);
        }

        #endregion

        public static readonly DirectoryInfo OpcDataPath;

        public static readonly FileInfo SettingsPath;
    }
}
