using System.Reflection;

namespace RALROVO.SCADA.Shared
{
    public static class VersionInfo
    {
        /// <summary>
        /// Vrátí version zadané entry assembly. Pokud nelza zjistit, vrací defaultVersion.
        /// </summary>
        /// <param name="defaultVersion"></param>
        /// <returns></returns>
        public static string GetEntryAssemblyVersion(string defaultVersion)
        {
            // GetEntryAssembly can return null, for example when the code is hosted by an
            // unmanaged process or a test runner.
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            if (entryAssembly != null)
            {
                string version = entryAssembly.GetName().Version.ToString();
                return version;
            }

            // kdyby to nekdy selhalo kvuli konfiguraci, ve ktere nebude aplikace normalne spuštěna, tak to nema shodit celou aplikaci (a licenci), jen to pocist, ze je to vyvojaova verze   
            return defaultVersion;
        }
    }
}
