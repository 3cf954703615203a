using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.Host.WinService;
using RALROVO.AlvoTix.ServiceManager;
using Xunit;

namespace RALROVO.Tests.Clients
{
    /// <summary>210 against the runtime service's device, served on 12345 as alvotix.config says.</summary>
    [Collection("AlvoTix runtime on 12345")]
    public class ServiceManagerTests
    {
        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        static FieldInfo Field(string name)
        {
            return typeof(ServiceManagerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        [Fact]
        public void RuntimeStopsAndStartsOverTcp_ServiceStartReachesServiceManipulator()
        {
            AlvoTixService service = new AlvoTixService();
            service.StartDevice();
            try
            {
                using (ServiceManagerForm form = new ServiceManagerForm())
                {
                    // The refresh reads the service state first; Mono's ServiceController can't, so it
                    // shows the error and never reaches the runtime part, which runs only for a running service.
                    Call(form, "tmRefresh_Tick", null, EventArgs.Empty);
                    Assert.Equal(new NotImplementedException().Message, ((TextBox)Field("tbServiceStatus").GetValue(form)).Text);
                    Assert.Null(Field("m_connector").GetValue(form));

                    // What the refresh does once the service runs (Mono can't read its status):
                    // a connector from alvotix.config, connected and logged in.
                    DeviceConnector connector = new DeviceConnector();
                    connector.Reconnect();
                    Assert.True(connector.DeviceAccess.AlvoTixDeviceConfiguration.Login(LoginAlgorithm.Plain, connector.User, connector.Password).Success);
                    Field("m_connector").SetValue(form, connector);
                    TextBox status = (TextBox)Field("tbRuntimeStatus").GetValue(form);

                    Call(form, "btRuntimeStop_Click", null, EventArgs.Empty);
                    Assert.Equal(DeviceRunMode.StopMode.ToString(), status.Text);
                    Call(form, "btRuntimeStart_Click", null, EventArgs.Empty);
                    Assert.Equal(DeviceRunMode.RunMode.ToString(), status.Text);
                    connector.Close();

                    // The service is started through 359, which has no service control manager
                    // under Mono and exits 255: not a success.
                    Assert.False((bool)Call(form, "ControlService", "start"));
                    // Start service: 359 fails, the wait for the running state can't read it, and the
                    // failure is reported in a message box.
                    string report = null;
                    Timer timer = new Timer { Interval = 100 };
                    timer.Tick += (s, e) =>
                    {
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                        if (box == null) return;
                        timer.Stop();
                        report = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box); // Mono's message box
                        box.Close();
                    };
                    timer.Start();
                    Call(form, "btServiceStart_Click", null, EventArgs.Empty);
                    Assert.Equal("Cannot start the service. Check whether the service is installed on this computer.", report);
                }
            }
            finally
            {
                service.StopDevice();
            }
        }
    }
}
