/*
 * Gathers what the About box shows: loaded module names with their file versions, release notes
 * text with its version line, and license text. The constructor runs the three loaders in order.
 * Module loading must come first, because it composes this object with the global MEF container to
 * fill the imported module list. Text resources are looked up by the current culture and fall back
 * to the default culture when the first read fails; HelpCommandImpl passes Version on as the
 * dialog's assembly version.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Resources;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class AboutDialogOptionalContent
    {
        public const string RELEASENOTES_FILENAME = "Release Notes.txt";
        public const string VERSION_PARAMETER = "Version:";

        public AboutDialogOptionalContent()
        {
            InitializeModules();
            InitializeReleaseNotes();
            InitializeLicences();
        }
        /// <summary>
        /// Loads licenses for the configured culture and retries with the default culture; if both
        /// reads fail, Licences ends up empty.
        /// </summary>
        private void InitializeLicences()
        {
            String cultureName = SettingsService.Current.Settings.CultureName;
            Uri uri;
            uri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Help.AboutBox;component/Resources/Licenses/Licenses." + cultureName + ".txt");

            if (!GetLicences(uri))
            {
                Uri uriDefaultCulture = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Help.AboutBox;component/Resources/Licenses/Licenses." + Settings.DEFAULTVALUE_cultureName + ".txt");
                GetLicences(uriDefaultCulture);
            }
        }
        /// <summary>
        /// Copies the resource line by line, dropping lines that start with '#' and widening each
        /// tab to two spaces. Any exception, including a missing resource, sets Licences to empty
        /// and returns false so the caller tries the fallback.
        /// </summary>
        private bool GetLicences(Uri uri)
        {
            try
            {
                StreamResourceInfo info = System.Windows.Application.GetResourceStream(uri);
                StringBuilder sb = new StringBuilder();
                using (StreamReader sr = new StreamReader(info.Stream))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (!line.StartsWith("#"))
                        {
                            line = line.Replace("\t", "  ");
                            sb.AppendLine(line);
                        }
                    }
                    this.Licences = sb.ToString();
                    return true;
                }
            }
            catch
            {
                this.Licences = string.Empty;
                return false;
            }

        }
        private void InitializeReleaseNotes()
        {
            string cultureName = SettingsService.Current.Settings.CultureName;
            System.Uri uri;
            uri = new System.Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Help.AboutBox;component/Resources/ReleaseNotesFiles/ReleaseNotes." + cultureName + ".txt");

            if (!GetReleaseNotesAndVersion(uri))
            {
                System.Uri uriDefaultCulture = new System.Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Help.AboutBox;component/Resources/ReleaseNotesFiles/ReleaseNotes." + Settings.DEFAULTVALUE_cultureName + ".txt");
                GetReleaseNotesAndVersion(uriDefaultCulture);
            }
        }
        /// <summary>
        /// Uses the same comment and tab rules as licenses, but a line wrapped in double quotes is
        /// a parameter, not text. Only "Version:" is read, and because scanning continues, the last
        /// such line wins; other quoted lines are dropped. For example, "# note", a quoted
        /// "Version: 1.0 rc" and "Fixed\tcrash" give Version "1.0 rc" and notes "Fixed  crash". On
        /// failure, both ReleaseNotes and Version are reset to empty.
        /// </summary>
        private bool GetReleaseNotesAndVersion(Uri uri)
        {
            try
            {
                StreamResourceInfo info = System.Windows.Application.GetResourceStream(uri);
                StringBuilder sb = new StringBuilder();
                using (StreamReader sr = new StreamReader(info.Stream))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (!line.StartsWith("#"))
                        {
                            if (line.StartsWith("\"") && line.EndsWith("\""))
                            {
                                string param = line.Substring(1, line.Length - 2);
                                if (param.StartsWith(VERSION_PARAMETER))
                                {
                                    this.Version = param.Substring(VERSION_PARAMETER.Length, param.Length - VERSION_PARAMETER.Length).Trim();
                                }
                            }
                            else
                            {
                                line = line.Replace("\t", "  ");
                                sb.AppendLine(line);
                            }
                        }
                    }
                    this.ReleaseNotes = sb.ToString();
                    return true;
                }
            }
            catch
            {
                this.ReleaseNotes = string.Empty;
                this.Version = string.Empty;
                return false;
            }
        }
        /// <summary>
        /// ComposeParts fills m_Modules with every exported IModule. Each module becomes an
        /// anonymous object holding its assembly's AssemblyName and file version string, exposed
        /// together as object[].
        /// </summary>
        private void InitializeModules()
        {
            AttributedModelServices.ComposeParts(GlobalContext.Container, this);
            // GetAttribute returns null when an assembly has no AssemblyFileVersionAttribute; such
            // a module is listed with a null version.
            object[] modules = m_Modules.Select(m => new { Name = m.GetType().Assembly.GetName(), Version = GetAttribute<AssemblyFileVersionAttribute>(m.GetType().Assembly) != null ? GetAttribute<AssemblyFileVersionAttribute>(m.GetType().Assembly).Version : null }).ToArray();
            this.Modules = modules;
        }

        /// <summary>
        /// Returns the attribute of type T on the assembly, or null when it is absent;
        /// Attribute.GetCustomAttribute throws AmbiguousMatchException if several are present.
        /// </summary>
        public T GetAttribute<T>(Assembly asm) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(asm, typeof(T));
        }


        /// <summary>
        /// Stays null until InitializeModules composes this object with the container.
        /// </summary>
        [ImportMany(typeof(IModule))]
		private IModule[] m_Modules;

		public object[] Modules { get; private set; }
        public string ReleaseNotes { get; private set; }
        public string Version { get; private set; }
        public string Licences { get; private set; }


    }
}
