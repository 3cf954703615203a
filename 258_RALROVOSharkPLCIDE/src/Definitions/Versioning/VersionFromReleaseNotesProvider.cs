/*
 * Reads the product version from the release notes text resource and exports it to MEF consumers
 * in full and short forms. One shared instance parses the version once, in its constructor. It
 * tries the current culture's resource first and the default culture's resource second.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions.Versioning
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VersionFromReleaseNotesProvider
    {
        public const string VERSION_PARAMETER = "Version:";

        private VersionFromReleaseNotesProvider()
        {
            InitializeVersions();
        }

        /// <summary>
        /// Each form is exported under its own contract name; both values are fixed once
        /// construction finishes.
        /// </summary>
        [Export("VersionInformationImportKeys.VersionFromReleaseNotesFull")]
        public String VersionFull { get; private set; }

        [Export("VersionInformationImportKeys.VersionFromReleaseNotesShort")]
        public String VersionShort { get; private set; }

        private void InitializeVersions()
        {
            // Scans for the first line wrapped in double quotes whose content starts with
            // "Version:". For example, a quoted "Version: 2.4.1 beta" gives VersionFull "2.4.1
            // beta" and VersionShort "2.4.1". Returns false when the resource is missing,
            // unreadable or has no such line, since any exception is swallowed.
            Boolean TrySetVersion(Uri uri)
            {
                try
                {
                    StreamResourceInfo info = Application.GetResourceStream(uri);

                    using (StreamReader sr = new StreamReader(info.Stream))
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (line.StartsWith("\"") && line.EndsWith("\""))
                            {
                                string param = line.Substring(1, line.Length - 2);
                                if (param.StartsWith(VERSION_PARAMETER))
                                {
                                    VersionFull = param.Substring(VERSION_PARAMETER.Length, param.Length - VERSION_PARAMETER.Length).Trim();
                                    Int32 i = VersionFull.IndexOf(' ');
                                    // A version with no space gives the full text as the short
                                    // version.
                                    VersionShort = i > 0 ? VersionFull.Substring(0, i) : VersionFull;
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch { }

                return false;
            }


            Uri uri = new Uri(
                "pack://application:,,,/RALROVO.SharkPLC.IDE.Help.AboutBox;component/Resources/ReleaseNotesFiles/ReleaseNotes." + SettingsService.Current.Settings.CultureName + ".txt");


            if (!TrySetVersion(uri))
            {
                Uri uriDefaultCulture = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Help.AboutBox;component/Resources/ReleaseNotesFiles/ReleaseNotes." + SettingsModel.Settings.DEFAULTVALUE_cultureName + ".txt");

                // If neither resource yields a version, VersionShort becomes empty while
                // VersionFull keeps its default of null.
                if (!TrySetVersion(uriDefaultCulture))
                {
                    VersionShort = String.Empty;
                }
            }

        }


    }
}
