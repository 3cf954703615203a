/*
 * Keeps the IDE settings in one static instance, whose private constructor reads the user settings
 * file into Settings. If the file is missing or unreadable, a new Settings is used instead.
 * LoadSettingsRest reads the default and user files again and copies onto Settings every matching
 * property that either file sets, applying user values after defaults. SaveSettings compares
 * against the loaded defaults, so LoadSettingsRest has to run first. The saved file then keeps
 * only values that differ from the default file.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SettingsModel
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Logging;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Persistence.Xml;
    using RALROVO.Core.Utility;
    using System.Resources;
    using RALROVO.SharkPLC.IDE.Definitions.Tasks;
    using RALROVO.Core.Gettext;

    public class SettingsService
    {
        static readonly RalrovoTraceSource m_Trace = TraceManager.Get(typeof(SettingsService), "settings", "service", "normal");

        Settings defaultSettings;
        Settings userSettings;

        static readonly SettingsService m_Current = new SettingsService();

        SettingsService()
        {
            LoadSettings();
        }

        private void LoadSettings()
        {
            if (File.Exists(PathNames.SettingsPath.FullName))
            {
                try
                {
                    var serializer = new RalrovoXmlSerializer(PathNames.SettingsPath.FullName);                    
                    this.Settings = serializer.ReadRoot<Settings>("http://dev.example/SharkIDE", "settings");
                }
                catch (Exception ex)
                {
                    // The failure is only logged; Settings stays null here and is replaced below.
                    m_Trace.TraceEvent(TraceEventType.Error, 0, "An exception occured during loading settings from file {0}:\n{1}", PathNames.SettingsPath.FullName, ex.ToString());
                }
            }
            // Covers both a missing file and a failed read.
            if (this.Settings == null)
                this.Settings = new Settings();
        }

        /// <summary>
        /// Returns an empty Settings when the file is missing or cannot be read, so the callers
        /// below never get null. A read error is also emitted as a task trace, not only logged.
        /// </summary>
        private Settings LoadSettings( string settingsFilePath)
        {
            Settings settings = new Settings();
            if (File.Exists(settingsFilePath))
            {
                try
                {
                    var serializer = new RalrovoXmlSerializer(settingsFilePath);
                    // Reads through SettingsDummy, whose ReadFrom fills the wrapped Settings
                    // property by property.
                    settings = serializer.ReadRoot<SettingsDummy>("http://dev.example/SharkIDE", "settings").Settings;
                }
                catch (Exception ex)
                {
                    m_Trace.TraceEvent(TraceEventType.Error, 0, "An exception occured during loading settings from file {0}:\n{1}", settingsFilePath, ex.ToString());
                    CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Settings load error"), SH.Format("An exception occured during loading settings from file {0}:\n{1}", settingsFilePath, ex.ToString()));
                }
            }            
            return settings;                            
        }

        internal void LoadSettingsRest()
        {
            defaultSettings = LoadSettings(PathNames.DefaultSettingsPath.FullName);            
            userSettings = LoadSettings(PathNames.SettingsPath.FullName);

            // Load properties defined in defaultSettings
            foreach (PropertyDefinitionBase prop in DefinitionManager.Current.Properties.Where((p) => p.Flags.HasFlag(PropertyFlags.SavedProperty | PropertyFlags.UserSettings) && p.IsDefinedFor(this.Settings)))
            {
                // The filter keeps only properties that carry both the SavedProperty and
                // UserSettings flags. A source that still has its default value does not set the
                // property, so it is skipped. User values are applied last and win. For example,
                // "Dark" in the default file and "Light" in the user file leave "Light".
                if (!prop.HasDefaultValue(defaultSettings))
                {
                    prop.Set(Settings, prop.Get(defaultSettings));
                }
                if (!prop.HasDefaultValue(userSettings))
                {
                    prop.Set(Settings, prop.Get(userSettings));
                }
            }
        }

        public static SettingsService Current
        {
            get { return m_Current; }
        }

        public Settings Settings { get; private set; }

        public void SaveSettings()
        {
            if (!Directory.Exists(PathNames.AppDataPath.FullName))
            {
                // The directory must exist before the serializer below writes the settings file.
                FileAccessLock.CreateDirectory(PathNames.AppDataPath);
            }

            // Works on a deep copy so that unsetting values for the file does not change the live
            // Settings.
            var clone = new Settings();
            Factory.Current.DeepInto(Settings, clone);
            clone.CultureName = Settings.CultureName;


            foreach (PropertyDefinitionBase prop in DefinitionManager.Current.Properties.Where((p) => p.Flags.HasFlag(PropertyFlags.SavedProperty | PropertyFlags.UserSettings) && p.IsDefinedFor(this.Settings)))
            {
                // A value the user set that equals the default file's value is unset, so the file
                // stores only differences. For example, a move step of 1 in both is dropped.
                if (!prop.HasDefaultValue(clone) && prop.Get(clone).Equals(prop.Get(defaultSettings)))
                    prop.Set(clone, PropertyDefinitionBase.UnsetValue);
            }

            var serializer = new RalrovoXmlSerializer(PathNames.SettingsPath.FullName);
            serializer.WriteRoot("http://dev.example/SharkIDE", "settings", new SettingsDummy(clone));
        }

        /// <summary>
        /// Wraps a Settings object for the serializer. The parameterless constructor gives an empty
        /// Settings to read into. WriteTo writes the object's own data and then its defined
        /// properties, while ReadFrom reads only the properties.
        /// </summary>
        class SettingsDummy : IRalrovoSerializable
        {
            public SettingsDummy() : this(null) { }
            public SettingsDummy(Settings settings = null)
            {
                Settings = settings ?? new Settings();
            }

            public Settings Settings { get; private set; }

            public string DefaultName
            {
                get { return "settings"; }
            }

            public void ReadFrom(IReader reader)
            {
                PropertySerializer.ReadProperties(reader, Settings);
            }

            public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

            public void WriteTo(IWriter writer)
            {
                Settings.WriteTo((IWriter)writer);
                PropertySerializer.WriteProperties(writer, Settings);
            }
        }

    }
}
