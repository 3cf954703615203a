/*
 * Returns the entry assembly's version text, or defaultVersion when there is no entry assembly, as
 * when called from unmanaged code.
 */
using System.Reflection;

namespace RALROVO.SCADA.Shared
{
    public static class VersionInfo
    {
        public static string GetEntryAssemblyVersion(string defaultVersion)
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                return entryAssembly.GetName().Version.ToString();
            }
            return defaultVersion;
        }
    }
}
