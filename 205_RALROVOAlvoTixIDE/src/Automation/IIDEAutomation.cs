using System.Windows.Forms;
using RALROVO.AlvoTix.IDE.HWAccess;
using RALROVO.AlvoTix.IDE.DialogsForms;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.IDE.Automation
{
    /// <summary>
    /// The IDE's programming access (implemented by IDEAutomation): the plug-in managers, the
    /// current solution and the main window, as the forms and editors use them.
    /// </summary>
    public interface IIDEAutomation
    {
        BoxPluginsManipulation BoxPlugins { get; }
        BoxEditorManipulation BoxEditorPlugins { get; }
        DriversManager HWDrivers { get; }
        ChannelsManager HWChannels { get; }
        ChannelEditorsManager ChannelEditors { get; }
        DriverEditorsManager DriverEditors { get; }
        ChannelToolsManipulation ChannelTools { get; }
        DeviceToolsManipulation DeviceTools { get; }
        PlatformManipulation PlatformsPlugins { get; }
        PLCProjectSolution Solution { get; set; }
        UserSettings UserSettings { get; }
        Form MainForm { get; }
    }
}
