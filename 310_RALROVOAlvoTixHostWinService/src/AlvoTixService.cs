/*
 * Hosts the engine as a Windows service. Main hands one AlvoTixService to ServiceBase.Run, and the
 * service control manager then calls OnStart, which runs StartDevice, and OnStop, which runs
 * StopDevice. StartDevice builds a LicenseInfo in three stages: a hardware serial key, then an
 * activation file next to the assembly, then a board check on Unix only. It passes that
 * LicenseInfo to a new AlvoTixDevice. The device is kept in m_alvotix_device for StopDevice to
 * use. Failures along the way are swallowed, so the service still starts when it is unlicensed or
 * has no device.
 */
using RALROVO.AlvoTix.DataAccess;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration;
using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.AlvoTix.Engine;
using RALROVO.AlvoTix.Licenses.Check;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.AlvoTix.Host.WinService
{
    public class AlvoTixService : System.ServiceProcess.ServiceBase
    {
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set only by StartDevice. It stays null if device construction throws, and StopDevice
        /// then fails inside its own catch.
        /// </summary>
        AlvoTixDevice m_alvotix_device;

        public AlvoTixService()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Searches the directory of the assembly that holds this type for files ending in .licact
        /// and loads the first one returned. Returns null when there is no match or when opening or
        /// parsing throws.
        /// </summary>
        private Activation GetActivation()
        {
            try
            {
                var files = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetAssembly(this.GetType()).Location),
                    "*.licact");
                if (files.Length > 0)
                {
                    using (var stream = new FileStream(files[0], FileMode.Open, FileAccess.Read))
                    {
                        return Activation.LoadFromStream(stream);
                    }
                }
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// ServiceBase.Run blocks while the service control manager drives this single service.
        /// </summary>
        static void Main()
        {
            System.ServiceProcess.ServiceBase[] ServicesToRun;
            ServicesToRun = new System.ServiceProcess.ServiceBase[] { new AlvoTixService() };

            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            // 
            // AlvoTixService
            // 
            this.ServiceName = "AlvoTix Service";

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs from OnStart. The first stage that succeeds sets hw_auth and fills license_info.
        /// The defaults below describe an unauthorized service. The device is created either way.
        /// </summary>
        public void StartDevice()
        {
            try
            {
                // LicenseInfo is a struct here, so all four fields must be assigned before the
                // value can be used.
                LicenseInfo license_info;
                license_info.Authorized = false;
                license_info.AuthorizationType = "Not defined";
                license_info.LicenseNumber = "0000-0000-0000-0000-0000";
                license_info.Comment = "Windows Service Unauthorized";

                var base_dir = Path.GetDirectoryName(Assembly.GetAssembly(this.GetType()).Location) + Path.DirectorySeparatorChar;

                DeviceConfiguration.CheckConfig("alvotix.config");
                // Reads the configuration from alvotix.config in the assembly's directory.
                ConfigurationReader ConfReader = new ConfigurationReader(base_dir + "alvotix.config");

                int num = 0;
                try
                {
                    
                    // If COM_NUM_HW_KEY is missing or not numeric, the catch leaves num at 0, and
                    // the hardware key stage is skipped.
                    num = XmlConvert.ToInt32(ConfReader["COM_NUM_HW_KEY"]);
                }
                catch
                {
                }
                //First checking for HW Serial key
                bool hw_auth = false;
                string serial_key = "0000-0000-0000-0000-0000";
                if (num > 0)
                {
                    //checking for HW key
                    hw_auth = HWAuthentication.CheckSerialHWKey(out serial_key, num);
                    if(hw_auth)
                    {
                        try
                        {
                            // The key must be five four-character groups joined by single
                            // separators. For example, "AAAA-BBBB-CCCC-DDDD-EEEE" becomes
                            // "AAAABBBBCCCCDDDDEEEE". A shorter key makes Substring throw, and
                            // that counts as failure.
                            hw_auth = Activation.CheckForAlvoTixRuntime(string.Concat(serial_key.Substring(0, 4),
                                                                serial_key.Substring(5, 4),
                                                                serial_key.Substring(10, 4),
                                                                serial_key.Substring(15, 4),
                                                                serial_key.Substring(20, 4)));
                        }
                        catch
                        {
                            hw_auth = false;
                        }
                    }
                }

                if (hw_auth)
                {
                    license_info.AuthorizationType = "HW Serial key";
                    // The reported number keeps its separators.
                    license_info.LicenseNumber = serial_key;
                    license_info.Comment = "Successfull HW authorization.";
                }


                if(!hw_auth)
                {
                    try
                    {
                        var license = GetActivation();
                        // The activation is rejected if it is missing, has expired against the
                        // current UTC time, does not cover the runtime, or does not match the MAC.
                        // The short-circuit || means a null license never reaches the later
                        // checks.
                        if (license == null
                        || license.EndOfValidity < DateTime.UtcNow
                        || !license.CheckForAlvoTixRuntime()
                        || !license.MACFits())
                        {
                            // Runs only on Unix. Both the cpuinfo text and the network driver
                            // directory must match before board is set.
                            if (Environment.OSVersion.Platform == PlatformID.Unix)
                            {
                                var board = false;
                                using (TextReader cores = File.OpenText("/proc/cpuinfo"))
                                {
                                    var data = cores.ReadToEnd();
                                    cores.Close();
                                    if (data.IndexOf(": fsl,shark") >= 0 && Directory.Exists("/sys/class/net/eth0/device/driver/f0003000.ethernet"))
                                    {
                                        board = true;
                                    }
                                }
                                if (board)
                                {
                                    hw_auth = true;
                                    // SharkPLC
                                    license_info.AuthorizationType = "SharkPLC license activation";
                                    license_info.LicenseNumber = "1111-2222-3333-2222-1111";
                                    license_info.Comment = "Successfull SharkPLC authorization.\r\n";
                                }
                            }
                        }
                        else
                        {
                            hw_auth = true;
                            license_info.AuthorizationType = "SW license activation";
                            license_info.LicenseNumber = license.LicenseNumber;
                            // The expiry date is formatted with the invariant culture, so the
                            // comment text does not depend on machine locale.
                            license_info.Comment = "Successfull SW authorization.\r\n"
                                                 + "Expiration date [UTC]: " + license.EndOfValidity.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                    catch
                    {
                        // Fields already written to license_info are kept, but Authorized ends up
                        // false.
                        hw_auth = false;
                    }
                }
                license_info.Authorized = hw_auth;

                bool bad_params = false;
                // The static log is set up before the device is created and before the
                // WriteLogLine calls below.
                AlvoTixDevice.EventLog = new EventLogger("alvotix.log", 200);
                try
                {
                    // m_alvotix_device is assigned only if the constructor returns. If it throws,
                    // the message is logged and the field stays null.
                    m_alvotix_device = new AlvoTixDevice( license_info,
                                                            true,
                                                            false,
                                                            HostType.Service,
                                                            out bad_params);
                }
                catch (Exception ex)
                {
                    AlvoTixDevice.WriteLogLine("Device creation failed: " + ex.Message, true);
                }

                if(m_alvotix_device != null)
                {
                    AlvoTixDevice.WriteLogLine("Device created", true);
                }

                try
                {
                    // The configuration starts only when a device exists and its RunAfterStartup
                    // flag is set. It always passes DeviceRunMode.Trial.
                    if (m_alvotix_device != null && m_alvotix_device.RunAfterStartup)
                    {
                        m_alvotix_device.AlvoTixDeviceConfiguration.Run(true, DeviceRunMode.Trial);
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Stops the configuration before closing the device. If StartDevice never created a
        /// device, the null access throws, and the catch turns this into a no-op.
        /// </summary>
        public void StopDevice()
        {
            try
            {
                m_alvotix_device.AlvoTixDeviceConfiguration.Stop(null, true);
                m_alvotix_device.Close();
            }
            catch { }
        }

        /// <summary>
        /// Service start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            StartDevice();
        }

        /// <summary>
        /// Service stop.
        /// </summary>
        protected override void OnStop()
        {
            StopDevice();
        }
    }
}
