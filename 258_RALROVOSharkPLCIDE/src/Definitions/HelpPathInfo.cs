/*
 * Turns a help path of the form "chmName;htmName" into an absolute, localized .chm path plus a
 * topic inside it. The culture and the help folder are computed once per process in the static
 * constructor. Each instance recomputes its fields whenever HelpPath is set, which Create does at
 * construction.
 */
using System.IO;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using System.Reflection;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class HelpPathInfo
    {
        /// <summary>
        /// Only the first two letters of the configured culture count, and anything but "cs" maps
        /// to "en", so "tr-TR" uses English files. The culture name must have at least two
        /// characters. The help folder is "Help" beside the entry assembly.
        /// </summary>
        static HelpPathInfo()
        {
            m_CultureName = SettingsService.Current.Settings.CultureName.ToLower().Substring(0, 2);
            if (m_CultureName != "cs")
            {
                m_CultureName = "en";
            }
            String appPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            m_HelpFolder = appPath + Path.DirectorySeparatorChar.ToString() + "Help";
        }

        private HelpPathInfo() { }

        private static string m_HelpFolder;

        private static string m_CultureName;

        private string m_HelpPath;



        public string HelpPath
        {
            get { return m_HelpPath; }
            // Setting HelpPath immediately recomputes HelpFile, HelpFileExists and Topic; the
            // file's existence is checked only here, not on later reads.
            set
            {
                m_HelpPath = value;
                Update();
            }
        }


        public string HelpFile { get; private set; }
        public bool HelpFileExists { get; private set; }
        public string Topic { get; private set; }

        public static HelpPathInfo Create(string helpPath)
        {
            return new HelpPathInfo() { HelpPath = helpPath };
        }


        /// <summary>
        /// For example, "plc_editor.chm;timer.htm" under culture en gives HelpFile
        /// "&lt;app&gt;\Help\plc_editor_en.chm" and Topic "en\timer.htm"; without a ';', Topic is
        /// null. Only the first ';' splits the path, and the .chm and .htm suffix checks are
        /// case-sensitive.
        /// </summary>
        private void Update()
        {
            if (String.IsNullOrWhiteSpace(HelpPath))
            {
                HelpFile = null;
                HelpFileExists = false;
                Topic = null;
                return;
            }

            /* Help path format: "chmFileName;htmFileName" */
            // part before ';' contains chm file name
            String path = HelpPath.IndexOf(';') == -1 ? HelpPath : HelpPath.Substring(0, HelpPath.IndexOf(';'));
            // Remove  file extension - will be appended later
            path = path.EndsWith(".chm") ? path.Substring(0, path.Length - 4) : path;
            // Assemble absolute path            
            HelpFile = m_HelpFolder + Path.DirectorySeparatorChar.ToString() + path + "_" + m_CultureName + ".chm";
            HelpFileExists = File.Exists(HelpFile);
            // Part after ';' contains htm file name
            if (HelpPath.IndexOf(';') == -1)
            {
                // No topic to seek
                Topic = null;
                return;
            }
            String topicPath = HelpPath.Substring(HelpPath.IndexOf(';') + 1);
            topicPath = topicPath.EndsWith(".htm") ? topicPath.Substring(0, topicPath.Length - 4) : topicPath;
            Topic = m_CultureName + Path.DirectorySeparatorChar.ToString() + topicPath + ".htm";
        }

        public override string ToString()
        {
            return "HelpPathInfo: " + Topic + " @ " + HelpFile;
        }
    }
}
