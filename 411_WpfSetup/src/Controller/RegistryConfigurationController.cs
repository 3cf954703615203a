using System.IO;
using WpfSetup.Model;

namespace WpfSetup.Controller
{
    /// <summary>
    /// The SCADA server's projects folder: the one recorded at its installation ("Projects Root
    /// Folder"), else the default under the installation directory.
    /// </summary>
    public static class RegistryConfigurationController
    {
        public const string ProjectsFolderName = "Zalnofen SCADA Projects";

        public static string GetProjectPathOrDefault()
        {
            string path = RegistryController.GetFromProductRegistry(ZalnofenScadaServer._Name, "Projects Root Folder");
            if (!string.IsNullOrEmpty(path))
                return path;
            string root = RegistryController.GetIsInstalled() ? RegistryController.GetRegistryDirectoryInstallation() : null;
            return Path.Combine(string.IsNullOrEmpty(root) ? StaticPaths.ZalnofenScadaDefaultInstallationPath : root, ProjectsFolderName);
        }

        public static string GetProjectPathRootOrDefault() => GetProjectPathOrDefault();
    }
}
