/*
 * Builds the HMI web template export for a terminal device as a set of named tasks that all work
 * on one shared BuildHmiGraphicTemplateBundleParameters object. Each method is bound by a Task
 * attribute to one of the name constants, followed by the names of the tasks it is declared to
 * come after. The Bundle field is rooted at the start task. From there the chain runs through
 * registering features, pages, connections and variables, then building the web config and page
 * export models, writing and zipping the files, and finally validating the exported files. Only
 * the start task and the web config task hold their own logic; the rest forward to
 * PlcWebTemplateExporter, or to TerminalDisplayTemplateExporter for connections and final file
 * validation. State passes between tasks through work items in parameters.Workspace, each guarded
 * by its own lock object.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Core.Service;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel.WebPanel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.HmiData;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkTerminal.IDE.Definitions.Tasks
{
  public static class TerminalWebTemplateExporter
  {
    /// <summary>
    /// Task identifiers: each one names its own task in a Task attribute and is also how the
    /// attributes of later tasks refer back to it, so the ordering below is expressed entirely
    /// through these constants.
    /// </summary>
    public const string CreateTerminalWebTemplateStartTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.CreateTerminalWebTemplateStart";
    public const string InitExportDirectoryTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.InitExportDirectory";
    public const string RegisterTerminalWebFeaturesTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.RegisterTerminalWebFeatures";
    public const string RegisterTerminalWebPagesTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.RegisterTerminalWebPages";
    public const string ValidateDataModelTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.ValidateDataModel";
    public const string RegisterConnectionsTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.TerminalWebTemplateExporter.RegisterConnections";
    public const string RegisterPageVariablesTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.RegisterPageVariables";
    public const string RegisterPageResourcesTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.RegisterPageResources";
    public const string ClosePageVariablesStorageTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.ClosePageVariablesStorage";
    public const string CreateWebConfigTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.CreateWebConfig";
    public const string WriteVariablesToWebConfigTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.WriteVariablesToWebConfig";
    public const string CreatePageExportModelsTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.CreatePageExportModels";
    public const string WriteUsersToWebConfigTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.WriteWebConfigUsers";
    public const string WriteAlarmPointsToWebConfigTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.TerminalWebTemplateExporter.WriteAlarmPointsToWebConfig";
    public const string ExportWebConfigTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.ExportWebConfig";
    public const string UpdateResourcePathsTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.UpdateResourcePaths";
    public const string ValidateExportModelTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.ValidateExportModel";
    public const string ExportHmiSettingsTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.ExportHmiSettings";
    public const string ExportTemplatePagesTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.ExportTemplatePages";
    public const string ZipWorkingDirectoryTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.CreateZippedExport";
    public const string ValidateExportFilesTask = "RALROVO.SharkTerminal.IDE.Definitions.Tasks.TerminalWebTemplateExporter.ValidateExportFiles";

    /// <summary>
    /// Create terminal web template
    /// </summary>
    [Task(CreateTerminalWebTemplateStartTask)]
    public static void CreatePlcWebTemplateStartImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // Device-level lookups are done once up front; the hardware capabilities and the
      // web-platform caps key are used only by the culture lookup below.
      var TargetDevice = parameters.TargetDevice;
      var hwCapabilities = TerminalProperties.HwCapabilities.Get(TargetDevice);
      string capsKey = parameters.GetCapsKey(DeployPlatformsWebEditor.WebPlatform);
      string deployPlatform = parameters.DeployPlatform.Platform.Key;

      // Set before anything below emits a validation result.
      parameters.LogCategory = "HMI Web Template Export";

      // defaultUser becomes the name of the first user flagged IsDefault, in list order, so with
      // two flagged users the earlier one wins; if GetUsers returns null or no user is flagged, it
      // stays null.
      List<UserRightsParameters> users = UserRightsExporter.GetUsers(TargetDevice);
      string defaultUser = null;
      if (users != null)
      {
        UserRightsParameters user = users.FirstOrDefault(u => u.IsDefault);
        if (user != null)
          defaultUser = user.Name;
      }

      // A missing default user is reported as an error but does not stop this task: the settings
      // below are still written, with DefaultUser left null.
      if (defaultUser == null)
        parameters.EmitValidationResult(ValidationResult.CreateError(GT._("No default user defined")));

      ValidationResult res;
      // On a failed lookup the result is emitted against the SelectedLanguageWeb property and the
      // export still goes on; a culture the lookup did hand back is kept, so a failure that still
      // yields "de" keeps "de", and only a null culture becomes "en".
      if (!HmiTemplateValidationHelpers.TryGetExportPlatformCulture(TargetDevice, hwCapabilities, capsKey, TerminalProperties.SelectedLanguageWeb, out var culture, out res))
      {
        parameters.EmitValidationResult(res, null, -1, -1, TerminalProperties.SelectedLanguageWeb);
        // continue with default locale
        culture = culture ?? "en";
      }

      // The same culture value is stored on the parameters here and in HmiSettings below, so both
      // carry the fallback when one was applied.
      parameters.ExportCulture = culture;

      // Fetches the shared HmiSettings work item, creating an empty one if none exists yet; every
      // write to it is done under the lock object returned with it, because the item lives in the
      // workspace shared by all tasks.
      var settings = parameters.Workspace.GetCreateWorkItem(WebTemplateExportWorkspaceKeys.HmiSettingsKey, () => new HmiSettings(), out object lockObj);
      lock (lockObj)
      {
        settings.Culture = culture;
        settings.DefaultUser = defaultUser;
        // Capabilities and handlers do not depend on device or user here: log, alarm and chart
        // views and the schemas and variables handlers are switched on every time, replacing
        // whatever the settings held before.
        settings.Capabilities = new HmiCapabilities
        {
          LogView = true,
          AlarmView = true,
          ChartView = true,
        };
        settings.Handlers = new HmiHandlers
        {
          Schemas = true,
          Variables = true
        };
      }
    }

    /// <summary>
    /// Create target directory.
    /// </summary>
    [Task(InitExportDirectoryTask, CreateTerminalWebTemplateStartTask)]
    public static void InitExportDirectoryImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      PlcWebTemplateExporter.InitExportDirectoryImpl(parameters);
    }


    /// <summary>
    /// Create web features
    /// </summary>
    [Task(RegisterTerminalWebFeaturesTask, CreateTerminalWebTemplateStartTask)]
    static void RegisterPlcWebFeaturesImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      PlcWebTemplateExporter.RegisterPlcWebFeaturesImpl(parameters);
    }


    /// <summary>
    ///  Create web pages
    /// </summary>
    [Task(RegisterTerminalWebPagesTask, CreateTerminalWebTemplateStartTask)]
    static void RegisterPlcWebPagesImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      PlcWebTemplateExporter.RegisterPlcWebPagesImpl(parameters);
    }


    /// <summary>
    /// Validate data model
    /// </summary>
    [Task(ValidateDataModelTask, RegisterTerminalWebPagesTask)]
    static void ValidateDataModelImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      PlcWebTemplateExporter.ValidateDataModelImpl(parameters);
    }


    /// <summary>
    /// Register connections
    /// </summary>
    [Task(RegisterConnectionsTask, RegisterTerminalWebPagesTask)]
    public static void RegisterConnectionsImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // Connections are registered by the terminal display exporter, not the PLC web exporter;
      // CreateWebConfigImpl is declared after this task and walks the registered connections
      // through GetRegisteredConnections.
      TerminalDisplayTemplateExporter.RegisterConnectionsImpl(parameters);
    }


    /// <summary>
    /// Register page variables
    /// </summary>
    [Task(RegisterPageVariablesTask, RegisterConnectionsTask)]
    static void ProcessPageVariablesImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      PlcWebTemplateExporter.RegisterPageVariablesImpl(parameters);
    }

    /// <summary>
    /// Handle page resources
    /// </summary>
    [Task(RegisterPageResourcesTask, RegisterTerminalWebPagesTask, InitExportDirectoryTask)]
    static void RegisterPageResourcesImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // Declared after both page registration and InitExportDirectoryTask, so it runs only once
      // the export directory step has completed.
      PlcWebTemplateExporter.RegisterPageResourcesImpl(parameters);
    }


    /// <summary>
    /// Close storage that contains variables tables
    /// </summary>
    [Task(ClosePageVariablesStorageTask, RegisterPageVariablesTask)]
    static void ClosePageVariablesStorageImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      PlcWebTemplateExporter.ClosePageVariablesStorageImpl(parameters);
    }


    /// <summary>
    /// Create web.config file
    /// </summary>
    [Task(CreateWebConfigTask, RegisterConnectionsTask, RegisterTerminalWebPagesTask, RegisterTerminalWebFeaturesTask)]
    static void CreateWebConfigImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // The base web config is built first; the loop below then adds the terminal's connections to
      // the WebConfigKey work item, creating that item if the base call did not.
      PlcWebTemplateExporter.CreateWebConfigImpl(parameters);

      // add connections
      var webConfig = parameters.Workspace.GetCreateWorkItem(WebTemplateExportWorkspaceKeys.WebConfigKey, () => new HmiWebConfig(), out var lockObj);
      // Each registered connection name is resolved through TryGetConnection; a name that does not
      // resolve is skipped without any validation result being emitted.
      var connections = parameters.GetRegisteredConnections();
      for (int i = 0; i < connections.Length; i++)
      {
        if (parameters.TryGetConnection(connections[i], out var connection))
        {
          // The web config and its lock object are passed together, so the connection is added
          // under the same lock that guards this work item elsewhere.
          PlcWebTemplateExporter.EnsureWebConfigConnection(webConfig, lockObj, connection);
        }
      }
    }


    /// <summary>
    /// Write alarm point properties to web config
    /// </summary>
    [Task(WriteAlarmPointsToWebConfigTask, CreateWebConfigTask, RegisterConnectionsTask)]
    static void WriteAlarmPointsToWebConfigImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      PlcWebTemplateExporter.WriteAlarmPointsToWebConfigImpl(parameters);
    }


    /// <summary>
    /// Create template, schemas and variables tables export model
    /// </summary>
    [Task(CreatePageExportModelsTask, ValidateDataModelTask, ClosePageVariablesStorageTask, RegisterTerminalWebFeaturesTask)]
    static void CreatePageExportModelsImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // Declared after the data model check, the closing of the variables storage and feature
      // registration, so the page export models are built only once all three have run.
      PlcWebTemplateExporter.CreatePageExportModelsImpl(parameters);
    }


    /// <summary>
    /// Update resource file paths
    /// </summary>
    [Task(UpdateResourcePathsTask, CreatePageExportModelsTask, RegisterPageResourcesTask)]
    static void UpdateResourcePathsImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // Declared after both the export models and the resource registration, since it works on the
      // output of each.
      PlcWebTemplateExporter.UpdateResourcePathsImpl(parameters);
    }


    /// <summary>
    /// Write variables collected from all templates to web config
    /// </summary>
    [Task(WriteVariablesToWebConfigTask, ClosePageVariablesStorageTask, CreateWebConfigTask)]
    static void WriteVariablesToWebConfigImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      PlcWebTemplateExporter.WriteVariablesToWebConfigImpl(parameters);
    }


    /// <summary>
    /// Write users to web config
    /// </summary>
    [Task(WriteUsersToWebConfigTask, WriteVariablesToWebConfigTask)]
    static void WriteUsersToWebConfigImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // Users are written after the variables; both ValidateExportModelTask and
      // ExportWebConfigTask are declared after this step.
      PlcWebTemplateExporter.WriteUsersToWebConfigImpl(parameters);
    }


    /// <summary>
    /// Validate export model
    /// </summary>
    [Task(ValidateExportModelTask, WriteUsersToWebConfigTask, CreatePageExportModelsTask, UpdateResourcePathsTask)]
    public static void ValidateExportModelImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      PlcWebTemplateExporter.ValidateExportModelImpl(parameters);
    }


    /// <summary>
    /// Write web.config to target directory
    /// </summary>
    [Task(ExportWebConfigTask, WriteAlarmPointsToWebConfigTask, WriteVariablesToWebConfigTask, WriteUsersToWebConfigTask, InitExportDirectoryTask, CreatePageExportModelsTask)]
    static void ExportWebConfigImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // Declared after every task that adds to the web config (alarm points, variables and users)
      // and after the export directory step, so the file is written only once those additions are
      // in place.
      PlcWebTemplateExporter.ExportWebConfigImpl(parameters);
    }


    /// <summary>
    /// Export template xml's
    /// </summary>
    [Task(ExportTemplatePagesTask, UpdateResourcePathsTask, CreatePageExportModelsTask)]
    public static void ExportTemplatePagesImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      PlcWebTemplateExporter.ExportTemplatePagesImpl(parameters);
    }


    /// <summary>
    /// Export HMI settings
    /// </summary>
    [Task(ExportHmiSettingsTask, ExportTemplatePagesTask, ExportWebConfigTask)]
    public static void ExportHmiSettingsImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // Declared after both the template pages and the web config are exported, making settings
      // the last file written before zipping.
      PlcWebTemplateExporter.ExportHmiSettingsImpl(parameters);
    }


    /// <summary>
    /// Zip all, compress web template
    /// </summary>
    [Task(ZipWorkingDirectoryTask, ValidateExportModelTask, ExportHmiSettingsTask, ExportTemplatePagesTask, ExportWebConfigTask)]
    public static void ZipWorkingDirectoryImpl(
      BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // Declared after the export model check and the settings, pages and web config export steps,
      // so zipping starts only when all of them have finished.
      PlcWebTemplateExporter.ZipWorkingDirectoryImpl(parameters);
    }


    /// <summary>
    /// Validate exported files
    /// </summary>
    [Task(ValidateExportFilesTask, ZipWorkingDirectoryTask)]
    public static void ValidateExportFilesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
    {
      // Final check over the exported files, handled by the terminal display exporter and declared
      // after the zip step.
      TerminalDisplayTemplateExporter.ValidateExportFilesImpl(parameters);
    }


    /// <summary>
    /// Task bundle definition
    /// </summary>
    [TaskBundle]
    public static readonly TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> Bundle =
      new TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters>(CreateTerminalWebTemplateStartTask);
  }
}
