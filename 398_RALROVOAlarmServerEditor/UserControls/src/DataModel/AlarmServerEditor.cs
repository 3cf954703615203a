using System.ComponentModel;
using System.IO;
using RALROVO.AlarmServer.DataModel.View;
using RALROVO.AlarmServer.Shared.Configuration;

namespace RALROVO.AlarmServer.DataModel
{
    /// <summary>
    /// The alarm-server editor's data context (never came; written from 398's MainWindow, which takes
    /// it always to hold a configuration and stops its update on closing). A configuration comes new, from a
    /// file, or from the alarm server (<see cref="AlarmServerConfigurationView.Client"/> set); it is saved to a
    /// file or uploaded.
    /// </summary>
    public class AlarmServerEditor : INotifyPropertyChanged
    {
        private AlarmServerConfigurationView m_AlarmServerConfiguration;

        public AlarmServerEditor()
        {
            NewConfiguration();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AlarmServerConfigurationView AlarmServerConfiguration
        {
            get { return m_AlarmServerConfiguration; }
            set
            {
                if (m_AlarmServerConfiguration != null)
                    m_AlarmServerConfiguration.StopUpdate();
                m_AlarmServerConfiguration = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AlarmServerConfiguration"));
            }
        }

        /// <summary>The file the configuration was opened from or last saved to; null for a new or downloaded one.</summary>
        public string FileName { get; set; }

        public void NewConfiguration()
        {
            AlarmServerConfiguration = new AlarmServerConfigurationView(new ServerConfiguration());
            FileName = null;
        }

        public void Open(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                AlarmServerConfiguration = new AlarmServerConfigurationView(ServerConfiguration.Load(stream));
            FileName = fileName;
        }

        public void Save(string fileName)
        {
            using (var stream = File.Create(fileName))
                AlarmServerConfiguration.Configuration.Save(stream, null);
            FileName = fileName;
        }
    }
}
