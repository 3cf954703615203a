using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using WpfSetup.Controller;
using ServiceController = WpfSetup.Controller.ServiceController;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Service
{
    /// <summary>
    ///  Definition Service Object in GUI and Server - Day to Day management
    /// </summary>
    public class ServiceModel : PropertyChangedNotifierBase
    {
        private string _ServiceName;
        private string _ServiceDisplayName;
        private ServiceControllerStatus _ServiceStatus;
        private int _ServiceId;
        private bool _CanStart;
        private bool _CanStop;

        /// <summary>
        ///  Name of service
        /// </summary>
        public string ServiceName
        {
            get => _ServiceName;
            set => _ServiceName = value;
        }

        /// <summary>
        /// Service Display Name
        /// </summary>
        public string ServiceDisplayName
        {
            get => _ServiceDisplayName;
            set
            {
                _ServiceDisplayName = value;
                this.RaisePropertyChanged("ServiceDisplayName");
            }
        }

        /// <summary>
        /// Service Status
        /// </summary>
        public ServiceControllerStatus ServiceStatus
        {
            get => _ServiceStatus;
            set
            {
                _ServiceStatus = value;
                this.RaisePropertyChanged("ServiceStatus");
            }
        }

        /// <summary>
        /// Service ID
        /// </summary>
        public int ServiceId
        {
            get => _ServiceId;
            set
            {
                _ServiceId = value;
                this.RaisePropertyChanged("ServiceId");
            }
        }


        /// <summary>
        /// True in case when Service is Stopped
        /// </summary>
        public bool CanStart
        {
            get => _CanStart;
            set
            {
                _CanStart = value;
                this.RaisePropertyChanged("CanStart");
            }
        }

        /// <summary>
        /// True in case when Service is Running
        /// </summary>
        public bool CanStop
        {
            get => _CanStop;
            set
            {
                _CanStop = value;
                this.RaisePropertyChanged("CanStop");
            }
        }

        /// <summary>
        ///  Creates model of given service and its executable
        /// </summary>
        public ServiceModel(string serviceName, string executibleName)
        {
            ServiceName = serviceName;

            var service = ServiceController.GetService(serviceName);
            if (service != null)
            {
                ServiceDisplayName = service.DisplayName;
                ServiceStatus = service.Status;

                // The extension is stripped to get the process name, for example "app.exe" gives
                // "app"; a name without a dot makes LastIndexOf return -1, and Remove throws.
                var process = Process.GetProcessesByName(executibleName.Remove(executibleName.LastIndexOf(".")));
                // When several processes share the name, the first one returned is used, which may
                // not be the service's own process.
                if (process.Count() > 0)
                    ServiceId = process[0].Id;
            }
        }

        /// <summary>
        /// Quite a hard method to update GUI without recreating ServiceModel object (e.g. Setup - after uninstall process ZalnofenLogger Service doesn't exist but we wan to still have it on the screen
        /// </summary>
        public void RefreshServiceStatus()
        {
            var service = ServiceController.GetService(ServiceName);
            if (service != null)
                this.ServiceStatus = service.Status;
        }

        /// <summary>
        /// Method to start Service
        /// </summary>
        public void StartService()
        {
            ServiceController.StartService(ServiceName);
            this.RefreshServiceStatus();
        }

        /// <summary>
        /// Method to stop Service
        /// </summary>
        public void StopService()
        {
            ServiceController.StopService(ServiceName);
            this.RefreshServiceStatus();
        }

        /// <summary>
        /// Method to restart Service
        /// </summary>
        public void RestartService()
        {
            ServiceController.RebootService(ServiceName);
            this.RefreshServiceStatus();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Only Running and Stopped change the buttons; pending or paused states keep the
            // previous CanStart and CanStop values.
            if (propertyName == "ServiceStatus")
            {
                switch (ServiceStatus)
                {
                    case ServiceControllerStatus.Running:
                        CanStart = false;
                        CanStop = !CanStart;
                        break;
                    case ServiceControllerStatus.Stopped:
                        CanStart = true;
                        CanStop = !CanStart;
                        break;
                }
            }
        }
    }
}
