/*
 * Keeps one shared instance holding two string maps, device type prefixes and variable names,
 * which are read from dictionary.xml in the SmaNet folder of the generic hardware library path.
 * The private constructor runs once, during type initialisation. It writes a default file if none
 * exists and watches that file. Watcher events only raise a flag, and the file is actually re-read
 * on the next GetInstance call. Callers then look up device prefixes by the start of a device
 * type, or by the end of a device name.
 */
using System;
using System.Collections.Generic;
using System.IO;


using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    //............................................................................................................
    public class SmaDictionary
    {
        /// <summary>
        /// Static fields are initialised in textual order, so the directory path must come before
        /// the file path built from it, and both must come before m_Instance, whose constructor
        /// uses them.
        /// </summary>
        private static readonly string m_DictionaryDirPath = Path.Combine(PathNames.GenericHwLibrariesPath.FullName, "SmaNet");
        private static readonly string m_DictionaryFilePath = Path.Combine(m_DictionaryDirPath, "dictionary.xml");
        private static readonly SmaDictionary m_Instance = new SmaDictionary();
        /// <summary>
        /// Starts true, so the first GetInstance call loads the file. It is volatile because
        /// watcher callbacks set it on thread-pool threads rather than on the thread that calls
        /// GetInstance.
        /// </summary>
        private static volatile bool m_ReloadDictionary = true;
        private static FileSystemWatcher m_FileSystemWatcher = null;

        /// <summary>
        /// LoadDictionary clears and refills both maps in place, so a held reference sees reloaded
        /// content and may see the maps empty while a load runs.
        /// </summary>
        public Dictionary<string, string>DevicePrefixes { get; private set; } = new Dictionary<string,string>();
        public Dictionary<string, string> VarNames { get; private set; } = new Dictionary<string, string>();

        //............................................................................................................
        private SmaDictionary()
        {
            // Any failure is swallowed, for example a directory that cannot be watched. The
            // instance still loads on the first GetInstance but is not told about later edits.
            try
            {
                // A default file is written only when none exists, so an edited file is not
                // overwritten at start-up.
                if (!File.Exists(m_DictionaryFilePath))
                {
                    CreateDefaultDictionary();
                }

                // The filter is the bare file name, so only events for dictionary.xml in that
                // directory raise the reload flag.
                m_FileSystemWatcher = new FileSystemWatcher(m_DictionaryDirPath, Path.GetFileName(m_DictionaryFilePath));
                m_FileSystemWatcher.Changed += new FileSystemEventHandler(OnFileChanged);
                m_FileSystemWatcher.Created += new FileSystemEventHandler(OnFileChanged);
                m_FileSystemWatcher.Deleted += new FileSystemEventHandler(OnFileChanged);

                m_FileSystemWatcher.EnableRaisingEvents = true;
            }
            catch { }
        }
        private static void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            m_ReloadDictionary = true;
        }

        //............................................................................................................
        public static SmaDictionary GetInstance()
        {
            // For example, the first call loads the file because the flag starts true; after an
            // edit the watcher raises the flag again and the next call reloads.
            if (m_ReloadDictionary)
            {
                m_Instance.LoadDictionary();
            }
            // The instance is returned even when either map is empty, for example after a failed
            // load; the empty state is only reported.
            if (m_Instance.DevicePrefixes.Count == 0 || m_Instance.VarNames.Count == 0)
            {
                CommonTaskHelpers.EmitTrace(GT._("SmaNet"), GT._("SmaNet dictionary is empty."));
            }

            return m_Instance;
        }

        //............................................................................................................
        public void LoadDictionary()
        {
            try
            {
                // The flag is cleared before reading, so a change event that arrives mid-read
                // raises it again and forces another reload on the next GetInstance.
                m_ReloadDictionary = false;
                // Clearing first means that a failed read leaves the maps empty, or part-filled,
                // which GetInstance then reports.
                DevicePrefixes.Clear();
                VarNames.Clear();

                var serializer = new RalrovoXmlSerializer(m_DictionaryFilePath);

                var xmlDictionary = serializer.ReadRoot<SmaDictionaryContent>(SmaDictionaryContent.XML_NAMESPACE, 
                                            SmaDictionaryContent.XML_NODE_SmaDicitonary);

                FillUpDictionary(DevicePrefixes, xmlDictionary.DevicePrefixes);
                FillUpDictionary(VarNames, xmlDictionary.VariableNames);

                CommonTaskHelpers.EmitTrace(GT._("SmaNet"), GT._("SmaNet dictionary successfully loaded. Record count:'{0}'"),
                    (object)Convert.ToString(DevicePrefixes.Count + VarNames.Count));
            }
            catch (Exception)
            {
                // The exception is not rethrown; callers see only the trace and whatever the maps
                // hold.
                CommonTaskHelpers.EmitTrace(GT._("SmaNet"), GT._("Cannot load SmaNet dictionary."));
            }
        }
        //............................................................................................................
        void FillUpDictionary(Dictionary<string, string> dest, IList<SmaDictionaryItem> source)
        {
            // A later item with the same key replaces the earlier value instead of throwing as Add
            // would, so the two default "E-Total" entries leave a single key. A null list or key
            // throws, and LoadDictionary's catch handles it.
            for (int i = 0; i < source.Count; ++i)
            {
                var key = source[i].Key;
                var val = source[i].Value;
                
                if (dest.ContainsKey(key))
                {
                    dest[key] = val;
                }
                else
                {
                    dest.Add(key, val);
                }
            }
        }

        //............................................................................................................
        public void CreateDefaultDictionary()
        {
            try
            {
                var serializer = new RalrovoXmlSerializer(m_DictionaryFilePath);

                // The directory is created before WriteRoot, so a first run has somewhere to write
                // the file.
                if (!Directory.Exists(m_DictionaryDirPath))
                {
                    Directory.CreateDirectory(m_DictionaryDirPath);
                }

                serializer.WriteRoot(SmaDictionaryContent.XML_NAMESPACE, SmaDictionaryContent.XML_NODE_SmaDicitonary,
                                     SmaDictionaryContent.CreateDefaultContent());
                CommonTaskHelpers.EmitTrace(GT._("SmaNet"), GT._("No SmaNet dictionary found, creating default file."));
            }
            catch (Exception)
            {
                CommonTaskHelpers.EmitTrace(GT._("SmaNet"), GT._("Cannot create default SmaNet dictionary."));
            }
        }

        //............................................................................................................
        public string GetDevicePrefix(string devType)
        {
            // Returns the value of the first key, in the map's enumeration order, that devType
            // starts with. With the defaults, "WR1234" gives "dinv"; a type that matches no key is
            // returned unchanged.
            foreach(var item in DevicePrefixes)
            {
                if (devType.StartsWith(item.Key))
                {
                    return item.Value;
                }
            }

            return devType;
        }

        //............................................................................................................
        public string GetDevicePrefixFromDeviceName(string devName)
        {
            // Matches an underscore plus a prefix value at the end of the name. "00000042_dinv"
            // yields "dinv"; a name with no such suffix yields an empty string.
            foreach (var item in DevicePrefixes)
            {
                if (devName.EndsWith("_" + item.Value))
                {
                    return item.Value;
                }
            }

            return string.Empty;
        }
    }
}
