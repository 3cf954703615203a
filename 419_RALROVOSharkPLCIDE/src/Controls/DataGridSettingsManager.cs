using System.Collections.Generic;
using System.IO;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf.DataGridExtensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// The IDE's data-grid settings, one <see cref="DataGridSettingsEx"/> per grid key, kept for
    /// the sessions (<see cref="DataGridSession"/>) and saved to / loaded from the user's
    /// data-grid settings file. Loading or resetting raises DataGridSettingsInvalidatedEvent, on
    /// which every session takes the settings of its key again.
    /// </summary>
    public class DataGridSettingsManager
    {
        private const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-ide-2";
        private const string XML_ROOT = "dataGridSettings";

        public static readonly EventDefinition<bool> DataGridSettingsInvalidatedEvent = new EventDefinition<bool>();

        public static DataGridSettingsManager Current { get; } = new DataGridSettingsManager();

        private readonly object m_Locker = new object();
        private Dictionary<string, DataGridSettingsEx> m_Settings = new Dictionary<string, DataGridSettingsEx>();

        /// <summary>The settings kept under the key; new (empty) ones are made and kept for an unknown key.</summary>
        public DataGridSettingsEx GetSettings(string key)
        {
            lock (m_Locker)
            {
                DataGridSettingsEx settings;
                if (!m_Settings.TryGetValue(key, out settings))
                    m_Settings[key] = settings = new DataGridSettingsEx(key);
                return settings;
            }
        }

        /// <summary>Forgets all settings; the grids go back to their own columns.</summary>
        public void Reset()
        {
            lock (m_Locker)
                m_Settings = new Dictionary<string, DataGridSettingsEx>();
            DataGridSettingsInvalidatedEvent.Publish(true);
        }

        public void Save(FileInfo file)
        {
            var settingsList = new SettingsList();
            lock (m_Locker)
                settingsList.Settings.AddRange(m_Settings.Values);
            if (!file.Directory.Exists)
                file.Directory.Create();
            new RalrovoXmlSerializer(file.FullName).WriteRoot(XML_NAMESPACE, XML_ROOT, settingsList);
        }

        public void Load(FileInfo file)
        {
            var settingsList = new RalrovoXmlSerializer(file.FullName).ReadRoot<SettingsList>(XML_NAMESPACE, XML_ROOT);
            var settings = new Dictionary<string, DataGridSettingsEx>();
            foreach (var gridSettings in settingsList?.Settings ?? new List<DataGridSettingsEx>())
                if (gridSettings.Key != null)
                    settings[gridSettings.Key] = gridSettings;
            lock (m_Locker)
                m_Settings = settings;
            DataGridSettingsInvalidatedEvent.Publish(true);
        }

        /// <summary>The file's root: the list of the grids' settings.</summary>
        private class SettingsList : IRalrovoSerializable
        {
            public List<DataGridSettingsEx> Settings = new List<DataGridSettingsEx>();

            public string DefaultName => XML_ROOT;

            public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

            public void ReadFrom(IReader reader)
            {
                Settings = new List<DataGridSettingsEx>(reader.ReadListOfObjects<DataGridSettingsEx>(XML_NAMESPACE, XML_ROOT) ?? new DataGridSettingsEx[0]);
            }

            public void WriteTo(IWriter writer)
            {
                writer.WriteListOfObjects(XML_NAMESPACE, XML_ROOT, Settings);
            }
        }
    }
}
