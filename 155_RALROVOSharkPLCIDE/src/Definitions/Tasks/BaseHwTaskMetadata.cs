/*
 * Registers result-message metadata for TaskBundle. It maps each SmaNet task identifier and
 * operation outcome to a translated message. Three tasks are covered: setting a device address,
 * processing a device and searching for devices. Each task gets a Cancelled, a Failed and a
 * Succeeded entry, nine entries in all. The table lives only in a static readonly field that
 * carries the ItemDefinition and Definition attributes; nothing in the class reads it.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.DeviceTasks;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;

using IDE = RALROVO.SharkPLC.IDE.Definitions;

using pt = RALROVO.SharkPLC.IDE.Definitions.ProjectTree;
using tt = RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.Core.Gettext;

    static class BaseHwTaskMetadata
	{
		#region Fields

		/// <summary>
		/// Each row is keyed by a task identifier string plus a TaskOperationResult, and its third
		/// value is the message for that pair. The identifiers are plain strings, so the compiler
		/// does not check them. They have to match exactly the identifiers the tasks run under, or
		/// that task's outcome gets no message from this table.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition ControlController = MetadataDefinition.Create(typeof(TaskBundle),
			
			MetadataProperties.ResultStringGenerator, new TaskResultTranslations()	{
			{ "RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.SetDeviceAddress",  TaskOperationResult.Cancelled, GT._("Set device address cancelled (cancelled by user)") },
			{ "RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.SetDeviceAddress",  TaskOperationResult.Failed,    GT._("Set device address failed") },
			{ "RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.SetDeviceAddress",  TaskOperationResult.Succeeded, GT._("Set device address was successfull") },

			{ "RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.ProcessDevice",     TaskOperationResult.Cancelled, GT._("Process device cancelled (cancelled by user)") },
			{ "RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.ProcessDevice",     TaskOperationResult.Failed,    GT._("Process device failed") },
			{ "RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.ProcessDevice",     TaskOperationResult.Succeeded, GT._("Process device succeeded") },

			{ "RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.SearchForDevices",  TaskOperationResult.Cancelled, GT._("Search for devices cancelled (cancelled by user)") },
			{ "RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.SearchForDevices",  TaskOperationResult.Failed,    GT._("Search for devices failed") },
			{ "RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.SearchForDevices",  TaskOperationResult.Succeeded, GT._("Search for devices succeeded") }
			}
		);
		#endregion
	}
}
