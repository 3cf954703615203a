/*
 * Declares the controller menu entries as static MenuPartDefinition fields, each tagged with a
 * Menu attribute naming the menu type it belongs to. Context items sit under the PLC setup folder,
 * the HW tools folder or the PLC operation section, and most are gated by
 * MenuPredicates.AllController. One Help/About item goes into the main menu, and a ribbon group
 * holds five run-mode buttons. Paths come from HwToolsMenuPaths and BaseMenuPaths, and each last
 * path segment carries a numeric prefix before its name.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    internal static class MainMenu
    {

        /// <summary>
        /// Folder node at the controller setup path, declared compound and not expanded. The
        /// configuration, factory reset and time setup items below are created under this same
        /// path.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_PlcSetup_MenuFolder = MenuPart.Define(
        HwToolsMenuPaths.CM_Specific_ControllerSetup,
        GT._("PLC Setup"),
        string.Empty,
        null,
        compound: true,
        expanded: false,
        MenuPredicates.AllController );

        /// <summary>
        /// Sits directly under CM_Specific beside the "01 AttachTerminal" and "01 TimeSetup"
        /// entries from ContextMenu, and uses the "attachPLC" icon.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_AssignRealPlc_MenuItem = MenuPart.Define(
        MenuPath.Create( BaseMenuPaths.CM_Specific, "01 AttachController" ),
        null,
        ControllerCommands.AttachController,
        GT._("Attach PLC"),
        GT._("Attach PLC controller to AlvoTix IDE."),
        "attachPLC",
        MenuPredicates.AllController );



        /// <summary>
        /// Download means reading from the PLC: this item runs GetParameters, while the upload item
        /// below runs SetParameters.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_GetParameters_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerSetup, "02 DownloadConfiguration" ),
        null,
        ControllerCommands.GetParameters,
        GT._("Download configuration"),
        GT._("Download configuration parameters from connected PLC."),
        "downloadConfiguration",
        MenuPredicates.AllController );

        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_SetParameters_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerSetup, "03 UploadConfiguration" ),
        null,
        ControllerCommands.SetParameters,
        GT._("Upload configuration"),
        GT._("Upload configuration parameters to connected PLC."),
        "uploadConfiguration",
        MenuPredicates.AllController );

        /// <summary>
        /// This shorter overload takes no command parameter, hint or icon name.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_ResetToFacDef_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerSetup, "04 ResetToFactoryDefaults" ),
        ControllerCommands.ResetToFactoryDefaults,
        GT._("Reset to factory defaults"),
        MenuPredicates.AllController );

        /// <summary>
        /// Runs the same command as the TimeSetup entry in ContextMenu, but at a different path and
        /// gated by AllController instead of AnyStateModel.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_TimeSetup_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerSetup, "07 TimeSetup" ),
        ControllerCommands.TimeSetup,
        GT._("Time setup"),
        MenuPredicates.AllController );

        /// <summary>
        /// Decides per context whether certificate management applies. It reads the controller's
        /// configuration, then its runtime property, and checks the runtime TypeId for "ssl"
        /// ignoring case. For example, a TypeId of "RT-SSL" lowers to "rt-ssl" and yields true,
        /// while "RT" yields false.
        /// </summary>
        static System.Func<object, bool> m_SupportsSslPredicate = x => 
        {
            var conf = ControllerProperties_Configuration.Configuration.Get( x );
            if (conf != null)
            {
                var rt = ControllerConfigurationProperties.RuntimeProperty.Get( conf );
                if (rt != null)
                {
                    return rt.TypeId.ToLowerInvariant().Contains( "ssl" );
                }
            }
            // When either the configuration or the runtime is missing, the context counts as
            // supporting SSL, so the item stays visible.
            return true;
        };

        /// <summary>
        /// Folder for the HW tools items below, declared compound and expanded, with no predicate
        /// argument.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_Specific_PlcOperation_HwTools_MenuFolder = MenuPart.Define(
        HwToolsMenuPaths.CM_Specific_ControllerOperation_HwTools,
        GT._("HW Tools"),
        string.Empty,
        null,
        compound: true,
        expanded: true );

        /// <summary>
        /// Same command, name, hint and icon as the Full Run ribbon button further down.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_StartPlcApplication_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerOperation_HwTools, "015 StartPLC" ),
        null,
        ControllerCommands.StartPlcApplicationFullRun,
        GT._("Full Run"),
        GT._("Run PLC application in Full mode (Evaluation and communication)."),
        "start",
        MenuPredicates.AllController );

        /// <summary>
        /// Same command as the Commissioning Mode ribbon button; its segment "016" follows the Full
        /// Run item's "015".
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_CommissioningMode_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerOperation_HwTools, "016 Commissioning Mode" ),
        null,
        ControllerCommands.StartPlcCommissiongMode,
        GT._("Commissioning Mode"),
        GT._("Direct access to I/O modules, used for configuration and go-live."),
        "commissioningMode",
        MenuPredicates.AllController );

        /// <summary>
        /// Same command and icon as the ribbon Stop button.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_StopPlcApplication_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerOperation_HwTools, "02 StopPLC" ),
        null,
        ControllerCommands.StopPlcApplication,
        GT._("Stop"),
        GT._("Stop running PLC application."),
        "stop",
        MenuPredicates.AllController );

        /// <summary>
        /// Like the items down to the alarm log entry, this uses the short overload with no
        /// parameter, hint or icon.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_RebootPlc_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerOperation_HwTools, "03 RebootPLC" ),
        ControllerCommands.RebootPlc,
        GT._("Reboot PLC"),
        MenuPredicates.AllController );

        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_UploadRt_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerOperation_HwTools, "04 UploadRuntime" ),
        ControllerCommands.UploadRt,
        GT._("Upload RT"),
        MenuPredicates.AllController );

        /// <summary>
        /// The path segment "06 SaveToFlash" differs from the command and label, CreateBootProject
        /// and "Create boot project".
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_CreateBootProject_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerOperation_HwTools, "06 SaveToFlash" ),
        ControllerCommands.CreateBootProject,
        GT._("Create boot project"),
        MenuPredicates.AllController );

        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_DownoadSystemLog_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerOperation_HwTools, "08 DownloadSystemLog" ),
        ControllerCommands.DownloadSystemLog,
        GT._("Download system log"),
        MenuPredicates.AllController );

        /// <summary>
        /// Its path segment text matches the system log item's and differs only in the "09" prefix,
        /// which is what keeps the two paths apart.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_DownoadAlarmLog_MenuItem = MenuPart.Define(
        MenuPath.Create( HwToolsMenuPaths.CM_Specific_ControllerOperation_HwTools, "09 DownloadSystemLog" ),
        ControllerCommands.DownloadAlarmLog,
        GT._("Download alarm log"),
        MenuPredicates.AllController );

        /// <summary>
        /// Placed in the PLC operation section instead of under HW tools, with an empty icon name.
        /// Visible only when AllController holds and every context passes m_SupportsSslPredicate.
        /// That field is declared above, so its static initializer has already run when this one
        /// does.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_ManageCertificatesMenuItem = MenuPart.Define(
        MenuPath.Create( BaseMenuPaths.CM_Specific_PlcOperation, "0111 ManageCertificates" ),
        null,
        ControllerCommands.ManageCertificates,
        GT._("Manage Certificates"),
        GT._("Manage Certificates for PLC."),
        "",
        MenuPredicates.AllController & PredicateSources.Contexts.All( m_SupportsSslPredicate ) );

        /// <summary>
        /// Goes into the main menu under Help/About instead of a context menu, and passes no
        /// visibility predicate.
        /// </summary>
        [Menu( MenuType = MenuType.Main )]
        static readonly MenuPartDefinition m_Context_ShowCompiledRtVersionsMenuItem = MenuPart.Define(
        MenuPath.Create( BaseMenuPaths.Help_About, "1 ShowCompiledRtVersions" ),
        null,
        ControllerCommands.ShowCompiledRtVersions,
        GT._("Show Compiled RT Versions"),
        GT._("Show Compiled RT Versions"),
        "");



        #region Application Ribbon

        /// <summary>
        /// Ribbon group for the five buttons below, not compound and gated by
        /// MenuPredicates.AnyController; the buttons themselves pass no predicate argument.
        /// </summary>
        [Menu(MenuType = MenuType.Application)]
        static readonly MenuPartDefinition m_Ribbon_HwTools_MenuGroup = MenuPart.Define(
            path: BaseMenuPaths.RM_HwTools,
            name: GT._("PLC Control"),
            hint: string.Empty,
            icon: null,
            compound: false,
            expanded: false,
            MenuPredicates.AnyController );

        /// <summary>
        /// Ribbon buttons are numbered 1 to 5 in their path segments; Full Run, Commissioning Mode
        /// and Stop reuse the commands of the HW tools context items.
        /// </summary>
        [Menu(MenuType = MenuType.Application)]
        static readonly MenuPartDefinition m_Ribbon_HwTools_FullRun_MenuItem = MenuPart.Define(
            path: MenuPath.Create( BaseMenuPaths.RM_HwTools, "1 Full Run" ),
            parameter: null,
            command: ControllerCommands.StartPlcApplicationFullRun,
            name: GT._("Full Run"),
            hint: GT._("Run PLC application in Full mode (Evaluation and communication)."),
            iconName: "start" );

        /// <summary>
        /// Evaluation Only and Communication Only appear only in the ribbon within this file, each
        /// with its own start command.
        /// </summary>
        [Menu(MenuType = MenuType.Application)]
        static readonly MenuPartDefinition m_Ribbon_HwTools_EvaluationOnly_MenuItem = MenuPart.Define(
            path: MenuPath.Create( BaseMenuPaths.RM_HwTools, "2 Evaluation Only" ),
            parameter: null,
            command: ControllerCommands.StartPlcApplicationEvaluationOnly,
            name: GT._("Evaluation Only"),
            hint:  GT._("Run the project, communication is not active."),
            iconName: "evaluationOnly" );

        [Menu(MenuType = MenuType.Application)]
        static readonly MenuPartDefinition m_Ribbon_HwTools_CommunicationOnly_MenuItem = MenuPart.Define(
            path: MenuPath.Create( BaseMenuPaths.RM_HwTools, "3 Communication Only" ),
            parameter: null,
            command: ControllerCommands.StartPlcApplicationCommunicationOnly,
            name: GT._("Communication Only"),
            hint: GT._("Run only communication with I/Os."),
            iconName: "communicationOnly" );

        [Menu(MenuType = MenuType.Application)]
        static readonly MenuPartDefinition m_Ribbon_HwTools_CommissioningMode_MenuItem = MenuPart.Define(
            path: MenuPath.Create( BaseMenuPaths.RM_HwTools, "4 Commissioning Mode" ),
            parameter: null,
            command: ControllerCommands.StartPlcCommissiongMode,
            name: GT._("Commissioning Mode"),
            hint: GT._("Direct access to I/O modules, used for configuration and go-live."),
            iconName: "commissioningMode" );

        /// <summary>
        /// Last ribbon button, at segment "5 Stop", sharing StopPlcApplication and the "stop" icon
        /// with the context menu item.
        /// </summary>
        [Menu(MenuType = MenuType.Application)]
        static readonly MenuPartDefinition m_Ribbon_HwTools_Stop_MenuItem = MenuPart.Define(
            path: MenuPath.Create( BaseMenuPaths.RM_HwTools, "5 Stop" ),
            parameter: null,
            command: ControllerCommands.StopPlcApplication,
            name: GT._("Stop"),
            hint: GT._("Stop running PLC application."),
            iconName: "stop" );

        #endregion
    }
}
