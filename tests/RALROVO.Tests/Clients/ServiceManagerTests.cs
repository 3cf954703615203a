using System;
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
                }
            }
            finally
            {
                service.StopDevice();
            }
        }
    }
}
