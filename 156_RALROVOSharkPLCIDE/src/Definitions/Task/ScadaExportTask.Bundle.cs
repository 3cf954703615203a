// The SCADA deploy bundle, written from its callers: DefaultScadaExporter builds ScadaExportTask.Bundle from
// the bundle parameters alone and waits for it; ScadaExportTaskMetadata names its start task ExportScadaStart; the
// graphical-schemas half (ScadaExportTaskGraphicalSchemas.RegisterScadaPartsImpl) runs after RegisterConnections and
// InitExportDirectory and reads what they set: the registered connections, the export working directory and the SCADA
// project the schemas and data points are written into.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Terminal;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
	public static class ScadaExportTask
	{
		public const string ExportScadaStartTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.ExportScadaStart";
		public const string RegisterConnectionsTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.RegisterConnections";
		public const string InitExportDirectoryTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.InitExportDirectory";
		public const string RegisterScadaPartsTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.RegisterScadaParts";
		public const string ValidateDataModelTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.ValidateDataModel";

		public const string DpTablesKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.DpTables";
		public const string PlcEnvironmentKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.PlcEnvironment";

		[TaskBundle]
		public static readonly TaskBundleDefinition<BuildScadaBundleParameters> Bundle = new TaskBundleDefinition<BuildScadaBundleParameters>(ExportScadaStartTask);

		/// <summary>
		/// Creates the SCADA project the terminal deploys (its id, name and time zone from the terminal's parameters)
		/// and adds the terminal's own data-point table to the tables the export validates and writes.
		/// </summary>
		[Task(ExportScadaStartTask)]
		private static void ExportScadaStartImpl(BuildScadaBundleParameters parameters)
		{
			TaskInstance.Current.CompletionStatus = 0;

			var terminal = parameters.TargetDevice;
			var terminalParameters = TerminalProperties.TerminalParameters.Get(terminal);
			parameters.Project = new Project(SCADATerminalParameters.ScadaProjectName.Get(terminalParameters),
				SCADATerminalParameters.ScadaProjectId.Get(terminalParameters),
				SCADATerminalParameters.ScadaProjectTimeZone.Get(terminalParameters))
			{
				Domain = SCADATerminalParameters.ScadaProjectDomain.Get(terminalParameters)
			};

			var dpTable = SCADATerminalProperties.DataPointTableProperty.Get(terminal)?.Template?.GetDocument() as DpTableTemplate;
			if (dpTable != null)
			{
				var dpTables = parameters.Workspace.GetCreateWorkItem(DpTablesKey, () => new HashSet<DpTableTemplate>(), out object dpTablesLock);
				lock (dpTablesLock)
				{
					dpTables.Add(dpTable);
				}
			}

			TaskInstance.Current.CompletionStatus = 100;
		}

		/// <summary>
		/// Registers one connection for each resolved device assigned to the terminal's channels; all share one
		/// controller environment cache.
		/// </summary>
		[Task(RegisterConnectionsTask, ExportScadaStartTask)]
		private static void RegisterConnectionsImpl(BuildScadaBundleParameters parameters)
		{
			var environment = parameters.Workspace.GetCreateWorkItem(PlcEnvironmentKey, () => new PlcEnvironment(), out object environmentLock);
			foreach (var terminalChannel in parameters.TargetDevice.Children.WhereIsItem<object>("terminalChannel").OfType<Item>())
			{
				foreach (var terminalAssignedDevice in terminalChannel.Children.WhereIsItem<object>("terminalAssignedDevice").OfType<Item>())
				{
					var deviceRef = TerminalAssignedDeviceProperties.DeviceReference.Get(terminalAssignedDevice);
					if (deviceRef == null || !deviceRef.IsResolved)
						continue;

					if (parameters.TryGetConnection(deviceRef) != null)
					{
						DeployTask.EmitError(parameters.TargetDevice, new[] { parameters.TargetDevice, deviceRef.Element },
							SH.Format(GT._("Can't assign device '{0}' more than once for one Terminal"), deviceRef.GetName()));
						parameters.ContainsError = true;
						continue;
					}

					parameters.RegisterConnection(deviceRef.Element, new HmiConnectionData(parameters.TargetDevice, terminalAssignedDevice), environment);
				}
			}
		}

		/// <summary>
		/// The export works in "&lt;terminal id&gt;_scada" beside the solution's definition files, emptied first.
		/// </summary>
		[Task(InitExportDirectoryTask, ExportScadaStartTask)]
		private static void InitExportDirectoryImpl(BuildScadaBundleParameters parameters)
		{
			var terminal = parameters.TargetDevice;
			var workingDirectory = new DirectoryInfo(Path.Combine(terminal.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty),
				string.Format("{0}_scada", terminal.Get(ItemProperties.IdProperty))));

			FileAccessLock.DeleteDirectory(workingDirectory, GT._("Error during cleanup of export directory"));
			FileAccessLock.CreateDirectory(workingDirectory, GT._("Error during creation of export directory"));
			parameters.WorkingDirectory = workingDirectory;
		}

		/// <summary>
		/// Validates the gathered data-point tables (the terminal's and the one the schemas generate) with the
		/// platform's SCADA validator.
		/// </summary>
		[Task(ValidateDataModelTask, RegisterScadaPartsTask)]
		private static void ValidateDataModelImpl(BuildScadaBundleParameters parameters)
		{
			(parameters.DeployPlatform.Validator as IScadaValidator)?.ValidateDataModel(parameters);
		}
	}
}
