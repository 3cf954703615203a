/*
 * Resolves, once per process, the fixed set of directories and files the IDE uses. The install
 * root comes from the "baseDirectory" app setting, and the tool, library, runtime and profile
 * folders are built under it. Settings, recycle bin, modules and support folders sit under a
 * machine-wide common application data folder. Recent files, layout and grid settings sit under
 * the per-user roaming folder. Both data folders are split by IDE revision. Every value is static
 * readonly and built by field initializers in declaration order; the static constructor then
 * traces the resolved paths.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    using System;
    using System.IO;
    using RALROVO.Core.Configuration;
    using RALROVO.Core.Logging;

    public static class PathNames
    {
        private static readonly RalrovoTraceSource Trace = TraceManager.Get(typeof(PathNames), "paths", "declaration", "debug");

        /// <summary>
        /// Each later path is combined from an earlier field, so these initializers must keep their
        /// order. A field moved above the one it reads would see null and throw. The type would
        /// then fail with TypeInitializationException on every access.
        /// </summary>
        public static readonly DirectoryInfo IdePath = new DirectoryInfo(GetBaseDirectory());
        public static readonly DirectoryInfo ToolPath = new DirectoryInfo(Path.Combine(IdePath.FullName, "Tools"));
        public static readonly DirectoryInfo LibrariesPath = new DirectoryInfo(Path.Combine(IdePath.FullName, "Library"));
        public static readonly DirectoryInfo HwLibrariesPath = new DirectoryInfo(Path.Combine(IdePath.FullName, "HwLibrary"));
        public static readonly DirectoryInfo RuntimePath = new DirectoryInfo(Path.Combine(IdePath.FullName, "Runtime"));
        public static readonly DirectoryInfo HwProfilesPath = new DirectoryInfo(Path.Combine(IdePath.FullName, "HwProfiles"));
        public static readonly DirectoryInfo ModemProfilesPath = new DirectoryInfo(Path.Combine(IdePath.FullName, "ModemProfiles"));

        public static readonly DirectoryInfo CompanyDataPath = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Caldelio"));
        /// <summary>
        /// The folder name embeds the current IDE revision, so each revision keeps its own
        /// settings, recycle bin, modules and support data. For example, revision 512 gives "IDE
        /// (512)" under the common data folder.
        /// </summary>
        public static readonly DirectoryInfo AppDataPath = new DirectoryInfo(Path.Combine(CompanyDataPath.FullName, $"IDE ({IdeVersion.GetVersion_CurrentIde().RevisionNumber})"));
        /// <summary>
        /// This is the per-user counterpart of CompanyDataPath, rooted in the roaming
        /// ApplicationData folder rather than the machine-wide one.
        /// </summary>
        public static readonly DirectoryInfo UserDataPath = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Caldelio"));
        public static readonly DirectoryInfo UserAppDataPath = new DirectoryInfo(Path.Combine(UserDataPath.FullName, $"IDE ({IdeVersion.GetVersion_CurrentIde().RevisionNumber})"));
        public static readonly DirectoryInfo CaldelioVisualPath = new DirectoryInfo(Path.Combine(ToolPath.FullName, "CaldelioVisual"));
        public static readonly DirectoryInfo RecycleBinPath = new DirectoryInfo(Path.Combine(AppDataPath.FullName, "RecycleBin"));
        public static readonly DirectoryInfo SolutionTempPath = new DirectoryInfo(Path.Combine(AppDataPath.FullName, "SolutionTemp"));
        public static readonly DirectoryInfo ModulesPath = new DirectoryInfo(Path.Combine(AppDataPath.FullName, "Bin"));
        public static readonly DirectoryInfo GenericHwLibrariesPath = new DirectoryInfo(Path.Combine(AppDataPath.FullName, "HwLibrary"));
        public static readonly DirectoryInfo SupportPath = new DirectoryInfo(Path.Combine(AppDataPath.FullName, "Support"));


        /// <summary>
        /// Like DirectoryInfo above, FileInfo only records a path. Nothing in this class checks
        /// that a file exists or creates a folder.
        /// </summary>
        public static readonly FileInfo RuntimeBaseVmLibPath = new FileInfo(Path.Combine(RuntimePath.FullName, "runtime.bin"));
        public static readonly FileInfo LinkerPath = new FileInfo(Path.Combine(ToolPath.FullName, "SharkLN.exe"));
        public static readonly FileInfo SettingsPath = new FileInfo(Path.Combine(AppDataPath.FullName, "settings.xml"));
        public static readonly FileInfo DefaultSettingsPath = new FileInfo(Path.Combine(IdePath.FullName, "defaultSettings.xml"));
        public static readonly FileInfo RecentFilesPath = new FileInfo(Path.Combine(UserAppDataPath.FullName, "recentFiles.xml"));
        public static readonly FileInfo LayoutPath = new FileInfo(Path.Combine(UserAppDataPath.FullName, "layout.xml"));
        public static readonly FileInfo DataGridSettingsPath = new FileInfo(Path.Combine(UserAppDataPath.FullName, "dataGridSettings.xml"));

        /// <summary>
        /// Reads the configured install root, passing the application base directory as the
        /// fallback value for the setting.
        /// </summary>
        private static string GetBaseDirectory()
        {
            string baseDirectory = AppSettingsGetter.GetString("baseDirectory", AppDomain.CurrentDomain.BaseDirectory);
            // Rooted values are used as given. Relative ones are resolved against the application
            // base directory, not the process's current working directory. For example, a setting
            // of "Ide" under base "C:\App\" becomes "C:\App\Ide".
            if (Path.IsPathRooted(baseDirectory))
            {
                return baseDirectory;
            }
            else
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, baseDirectory);
            }
        }

        /// <summary>
        /// Runs once, after every field initializer above has finished, so each traced value is
        /// already resolved.
        /// </summary>
        static PathNames()
        {
            Trace.TraceInformation("PathNames.AppDataPath = {0}", AppDataPath);
            Trace.TraceInformation("PathNames.CompanyDataPath = {0}", CompanyDataPath);
            Trace.TraceInformation("PathNames.HwLibrariesPath = {0}", HwLibrariesPath);
            Trace.TraceInformation("PathNames.GenericHwLibrariesPath = {0}", GenericHwLibrariesPath);
            Trace.TraceInformation("PathNames.HwProfilesPath = {0}", HwProfilesPath);
            Trace.TraceInformation("PathNames.IdePath = {0}", IdePath);
            Trace.TraceInformation("PathNames.LibrariesPath = {0}", LibrariesPath);
            Trace.TraceInformation("PathNames.LinkerPath = {0}", LinkerPath);
            Trace.TraceInformation("PathNames.ModemProfilesPath = {0}", ModemProfilesPath);
            Trace.TraceInformation("PathNames.ModulesPath = {0}", ModulesPath);
            Trace.TraceInformation("PathNames.RecycleBinPath = {0}", RecycleBinPath);
            Trace.TraceInformation("PathNames.RuntimePath = {0}", RuntimePath);
            Trace.TraceInformation("PathNames.SettingsPath = {0}", SettingsPath);
            Trace.TraceInformation("PathNames.ToolPath = {0}", ToolPath);
            Trace.TraceInformation("PathNames.UserAppDataPath = {0}", UserAppDataPath);
            Trace.TraceInformation("PathNames.UserDataPath = {0}", UserDataPath);
            Trace.TraceInformation("PathNames.CaldelioVisualPath = {0}", CaldelioVisualPath);
            Trace.TraceInformation("PathNames.DataGridSettingsPath = {0}", DataGridSettingsPath);
            Trace.TraceInformation("PathNames.SupportPath = {0}", SupportPath);
        }
    }
}
