/*
 * Wraps one controller or terminal item and tracks the deploy platforms resolved for its hardware
 * capabilities, along with whether each platform is selected. The constructor checks the item kind
 * and then fills two dictionaries keyed by platform key: one holds the registrations and the other
 * holds selection flags, all starting false. Callers change flags through SetValue and query
 * dependencies and registrations by key. PersistSelection then writes the flags, plus a "deploy"
 * entry, into the item's deploy property, but only when they differ from what is already stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DeployResultItem
    {
        /// <summary>
        /// Both dictionaries are filled together, and SetValue only writes keys that have a
        /// registration, so this dictionary has the same key set as the registrations.
        /// </summary>
        private Dictionary<string, bool> m_PlatformsSelectionDictionary;
        private Dictionary<string, DeployPlatformRegistration> m_PlatformsDictionary;

        public Item ControllerOrTerminal { get; private set; }

        public string Name => ControllerOrTerminal.GetName();

        /// <summary>
        /// Keys are only added during initialization, so this is true when no platform resolved
        /// from either capability set.
        /// </summary>
        public bool IsEmpty => m_PlatformsSelectionDictionary.Count == 0;

        /// <summary>
        /// True if any platform other than "program" is selected; for example, selecting only
        /// "program" gives false.
        /// </summary>
        public bool IsSelectedNonProgramPlatform => m_PlatformsSelectionDictionary.Any(x => x.Key != "program" && x.Value);

        public DeployResultItem(Item controllerOrTerminal)
        {
            if (!controllerOrTerminal.IsItem("controller") && !controllerOrTerminal.IsItem("terminal"))
                throw new ArgumentException("Device item must be 'Controller' or 'Terminal'.", "device");

            ControllerOrTerminal = controllerOrTerminal;

            InitializePlatformsSelectionDictionary();
        }

        private void InitializePlatformsSelectionDictionary()
        {
            m_PlatformsDictionary = new Dictionary<string, DeployPlatformRegistration>();
            m_PlatformsSelectionDictionary = new Dictionary<string, bool>();

            // Platforms are resolved from both the controller and the terminal hardware
            // capabilities of the same item and then concatenated.
            var registrations = DeployPlatformsManager.Current.ResolvePlatforms(ControllerProperties.HwCapabilities.Get(ControllerOrTerminal))
                .Concat(DeployPlatformsManager.Current.ResolvePlatforms(TerminalProperties.HwCapabilities.Get(ControllerOrTerminal))).ToArray();

            foreach (var registration in registrations)
            {
                // Add throws if two registrations share a platform key, for example one key
                // resolved from both capability sets.
                m_PlatformsDictionary.Add(registration.Platform.Key, registration);
                m_PlatformsSelectionDictionary.Add(registration.Platform.Key, false);
            }
        }

        public IEnumerable<string> GetPlatformKeys()
        {
            return m_PlatformsSelectionDictionary.Keys.ToArray();
        }

        /// <summary>
        /// This is a reverse lookup that returns the keys of registrations listing key among their
        /// dependencies. For example, if "web" depends on "program", passing "program" yields
        /// "web".
        /// </summary>
        public IEnumerable<string> GetPlatformKeysThatDependsOn(string key)
        {
            return m_PlatformsDictionary.Values.Where(registration => registration.Dependencies.Any(platform => platform.Key == key))
                .Select(registration => registration.Platform.Key).ToArray();
        }

        /// <summary>
        /// This is a forward lookup of the keys that key's registration depends on. It returns null
        /// for an unknown key, and also null when that registration's Dependencies is null.
        /// </summary>
        public IEnumerable<string> GetDependentPlatformKeys(string key)
        {
            if (m_PlatformsDictionary.ContainsKey(key))
            {
                var registration = m_PlatformsDictionary[key];
                return registration.Dependencies?.Select(platform => platform.Key).ToArray();
            }

            return null;
        }

        public bool IsPlatformSupported(string platformKey)
        {
            return m_PlatformsDictionary.ContainsKey(platformKey);
        }

        /// <summary>
        /// Keys without a registration are ignored, so an unsupported platform never becomes
        /// selected.
        /// </summary>
        public void SetValue(string key, bool value)
        {
            if (m_PlatformsDictionary.ContainsKey(key))
            {
                if (m_PlatformsSelectionDictionary.ContainsKey(key))
                {
                    m_PlatformsSelectionDictionary[key] = value;
                }
                else
                {
                    m_PlatformsSelectionDictionary.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Returns the stored flag directly, or defaultValue for a key that has no flag.
        /// </summary>
        public bool TryGetValue(string key, bool defaultValue = false)
        {
            if (m_PlatformsSelectionDictionary.ContainsKey(key))
            {
                return m_PlatformsSelectionDictionary[key];
            }

            return defaultValue;
        }

        /// <summary>
        /// When haveToBeSelected is true, the registration is returned only while its key is
        /// selected; when false, it is returned whenever the key is supported. Any other case
        /// returns null.
        /// </summary>
        public DeployPlatformRegistration TryGetRegistration(string key, bool haveToBeSelected = true)
        {
            if (haveToBeSelected)
            {
                if (m_PlatformsSelectionDictionary.ContainsKey(key) && m_PlatformsSelectionDictionary[key] && m_PlatformsDictionary.ContainsKey(key))
                {
                    return m_PlatformsDictionary[key];
                }

                return null;
            }
            else
            {
                return m_PlatformsDictionary.ContainsKey(key) ? m_PlatformsDictionary[key] : null;
            }
        }

        /// <summary>
        /// The stored table holds one entry more than the platform count, because of the extra
        /// "deploy" flag set to true.
        /// </summary>
        public void PersistSelection()
        {
            var hashTable = new PersistentHashtable<string, bool>();
            hashTable.Add("deploy", true);

            foreach (KeyValuePair<string, bool> kvp in m_PlatformsSelectionDictionary) hashTable.Add(kvp.Key, kvp.Value);

            UpdateStoredSettings(ControllerOrTerminal, hashTable);
        }

        private static void UpdateStoredSettings(Item device, PersistentHashtable<string, bool> hashTable)
        {
            var currentSettings = DeployProperties.Deploy.Get(device);
            var doSave = true;

            // A null stored table or a different count forces a save, and so does any key that is
            // missing or has a different value. For example, stored {deploy:true, program:false}
            // against new {deploy:true, program:true} mismatches on program and saves.
            if (currentSettings != null && currentSettings.Count == hashTable.Count)
            {
                doSave = false;
                foreach (KeyValuePair<string, bool> kvp in hashTable)
                {
                    var isValueSame = currentSettings.TryGetValue(kvp.Key, out bool v) && v == kvp.Value;
                    if (!isValueSame)
                    {
                        doSave = true;

                        break;
                    }
                }
            }

            if (doSave)
            {
                DeployProperties.Deploy.Set(device, hashTable);
            }
        }
    }
}
