/*
 * Declares the user-facing messages reported when the SCADA deploy operation or the
 * graphical-schema export operation ends, and a plain holder for TPG setup values. Each message is
 * keyed by an operation identifier string plus a TaskOperationResult, so each of the two
 * operations gets its own cancel, error and success text. GT._ marks each text for gettext
 * translation. The holder type has no behaviour; whatever code fills it decides what its fields
 * mean.
 */
using System;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Asynchronous;
using RALROVO.ApplicationModel.Definitions.ContentTypes;
using RALROVO.ApplicationModel.Definitions.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Task;
using RALROVO.Core.Diagnostics;
using RALROVO.Core.Gettext;
using RALROVO.Core.IO;
using RALROVO.SCADA.Data.BasicDPCores;
using RALROVO.SCADA.Data.CommunicationDPPropertiesRT2;
using RALROVO.SCADA.Data.AlvoTixDPCores;
using RALROVO.SCADA.Modules.Schemas.ControlSystemModel;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Builds;
using RALROVO.SharkPLC.IDE.Configuration;
using RALROVO.SharkPLC.IDE.Configuration.Providers;
using RALROVO.SharkPLC.IDE.Definitions.AddOnModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.Model;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Project;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Data;
using RALROVO.SharkPLC.IDE.Definitions.HmiScripts;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Model;
using RALROVO.SharkPLC.IDE.Definitions.Services;
using RALROVO.SharkPLC.IDE.Domains;
using RALROVO.SharkPLC.IDE.Domains.Configuration.Termination;
using RALROVO.SharkPLC.IDE.Domains.DataStore;
using RALROVO.SharkPLC.IDE.Domains.Hw.Net;
using RALROVO.SharkPLC.IDE.Domains.Hw.Net.Iec61850;
using RALROVO.SharkPLC.IDE.Domains.Hw.Termination;
using RALROVO.SharkPLC.IDE.ExportImport.Scada;
using RALROVO.SharkPLC.IDE.External;
using RALROVO.SharkPLC.IDE.ImageParser.Exceptions;
using RALROVO.SharkPLC.IDE.ImageParser.Utilities.Export;
using RALROVO.SharkPLC.IDE.Notifications;
using RALROVO.SharkPLC.IDE.Notifications.Data;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Runtime.Hmi.Import;
using RALROVO.SharkPLC.IDE.Runtime.Hmi.Project;
using RALROVO.SharkPLC.IDE.Runtime.Registration;
using RALROVO.SharkPLC.IDE.Runtime.SourceCode;
using RALROVO.SharkPLC.IDE.Runtime.Targets;
using RALROVO.SharkPLC.IDE.Runtime.Task.Maintenance;
using RALROVO.SharkPLC.IDE.Runtime.Task.Scada;
using RALROVO.SharkPLC.IDE.Runtime.Tools;
using RALROVO.SharkPLC.IDE.Runtime.VisualizationManager;
using RALROVO.SharkPLC.IDE.ScadaAccess.Services;
using RALROVO.SharkPLC.IDE.ScadaAccess.Services.Features.Archiving;
using RALROVO.SharkPLC.IDE.ScadaAccess.Services.Features.Configuration;
using RALROVO.SharkPLC.IDE.Services;
using RALROVO.SharkPLC.IDE.Solution.Model;
using RALROVO.SharkPLC.IDE.Solution.Model.Primitives;
using RALROVO.SharkPLC.IDE.Solution.Services;
using RALROVO.SharkPLC.IDE.Solution.Services.Pou;
using RALROVO.SharkPLC.IDE.TypeManager;
using RALROVO.SharkPLC.IDE.TypeManager.Preview;
using RALROVO.SharkPLC.IDE.TypeManager.Resolvers;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.IDE.Variables;
using RALROVO.SharkPLC.IDE.WpfControls.TextPreview.Data;
using CommunicationProtocolManager.Exceptions;
using RALROVO.SCADA.Server.Shared.Exceptions;
using CommunicationProtocolManager.Services;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SCADA.Data.HistoryProperties.BasicPack;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
	/// <summary>
	/// Static, so it is never instantiated; it only hosts the attribute-marked metadata field
	/// below.
	/// </summary>
	static class ScadaExportTaskMetadata
	{
		/// <summary>
		/// Nothing in this class reads this private field; it carries the ItemDefinition and
		/// Definition attributes and is built by the static initializer. The table pairs each of
		/// two operation identifier strings with Cancel, Error and Success, six entries in all, and
		/// each pair maps to one gettext-marked message. The identifier strings must be matched
		/// character for character wherever these results are looked up.
		/// </summary>
		[ItemDefinition, Definition(typeof(System.Type))]
		static readonly ApplicationModel.Infrastructure.Document.MetadataDefinition ConfigurationMeta =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(typeof(TaskBundle),
				MetadataProperties.ResultStringGenerator,
				new Tasks.TaskResultTranslations
				{
					{
						"RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.ExportScadaStart", TaskOperationResult.Cancel,
						GT._("Deploy of SCADA project has been cancelled")
					},
					{
						"RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.ExportScadaStart", TaskOperationResult.Error,
						GT._("Deploy of SCADA project failed")
					},
					{
						"RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.ExportScadaStart", TaskOperationResult.Success,
						GT._("Deploy of SCADA project succeeded")
					},
					{
						"RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.StartTask",
						TaskOperationResult.Cancel,
						GT._("Export of Graphical Schemas for SCADA project has been cancelled")
					},
					{
						"RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.StartTask", TaskOperationResult.Error,
						GT._("Export of Graphical Schemas for SCADA project failed")
					},
					{
						"RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.StartTask",
						TaskOperationResult.Success,
						GT._("Export of Graphical Schemas for SCADA project succeeded")
					},
				});
    }

	/// <summary>
	/// Mutable bag of public fields with no constructor or checks, so unset fields keep their
	/// defaults: zero for counts, offsets and the enum, false for HasDefaultValue and null for
	/// DefaultValueProperty.
	/// </summary>
	class TemporaryTpgSetupData
	{
		/// <summary>
		/// Signed counts; nothing in this type keeps them non-negative.
		/// </summary>
		public int MaxWeeklyItems;
		public int MaxExceptions;
		public bool HasDefaultValue;
		/// <summary>
		/// Offset and length are unsigned, so they can't be negative; nothing here ties them to
		/// each other or to HasDefaultValue.
		/// </summary>
		public uint DefaultValueOffset;
		public uint DefaultValueLength;
		/// <summary>
		/// Element type from the SscpNative driver enum; stays at the enum's zero value unless
		/// assigned.
		/// </summary>
		public JalmeDor.RT2Com.Drivers.BasicPack.SscpNative.ElementType ElementType;
		/// <summary>
		/// Stays null unless assigned, independently of HasDefaultValue.
		/// </summary>
		public Rt2CommunicationValueProperty DefaultValueProperty;
	}
}
