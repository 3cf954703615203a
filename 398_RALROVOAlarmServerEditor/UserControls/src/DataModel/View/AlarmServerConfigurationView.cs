using System;
using System.ComponentModel;
using System.Threading;
using RALROVO.AlarmServer.ServerAccess;
using RALROVO.AlarmServer.Shared.Configuration;

namespace RALROVO.AlarmServer.DataModel.View
{
    /// <summary>
    /// An alarm-server configuration as the editor holds it (never came; written from 398's callers):
    /// the configuration, the alarm server it was downloaded from, and the refresh of its alarm points' states
    /// from that server (StartRefresh/StopRefresh; the window stops it on closing). While updating, the states
    /// changed since the last call (<see cref="AlarmServerClient.GetChangedStates"/>) become the points'
    /// current records, once a second.
    /// </summary>
    public class AlarmServerConfigurationView : INotifyPropertyChanged
    {
        private Timer m_UpdateTimer;

        public AlarmServerConfigurationView(ServerConfiguration configuration)
        {
            Configuration = configuration;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ServerConfiguration Configuration { get; private set; }

        /// <summary>The alarm server the configuration came from; null for a new or opened one.</summary>
        public AlarmServerClient Client { get; set; }

        /// <summary>The last update's failure, null while the server answers.</summary>
        public Exception UpdateError { get; private set; }

        public bool IsUpdating { get { return m_UpdateTimer != null; } }

        public void StartUpdate()
        {
            if (m_UpdateTimer != null || Client == null)
                return;
            m_UpdateTimer = new Timer(o => Update(), null, 0, Timeout.Infinite);
            OnPropertyChanged("IsUpdating");
        }

        public void StopUpdate()
        {
            var timer = m_UpdateTimer;
            m_UpdateTimer = null;
            if (timer != null)
            {
                timer.Dispose();
                OnPropertyChanged("IsUpdating");
            }
        }

        private void Update()
        {
            try
            {
                foreach (var record in Client.GetChangedStates(null))
                {
                    var point = Configuration.AlarmPoints[record.Id];
                    if (point != null)
                        point.CurrentRecord = record;
                }
                UpdateError = null;
            }
            catch (Exception exc)
            {
                UpdateError = exc;
            }
            var timer = m_UpdateTimer;
            if (timer != null)
                timer.Change(1000, Timeout.Infinite);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
