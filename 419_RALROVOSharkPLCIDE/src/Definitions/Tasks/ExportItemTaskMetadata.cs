/*
 * Supplies the result messages for the item export task: metadata on the TaskBundle type sets
 * ResultStringGenerator to a table that maps the task key and each outcome to a gettext-translated
 * string.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	internal static class ExportItemTaskMetadata
	{
		#region Task metadata

		/// <summary>
		/// The key is a literal string rather than a shared constant, so renaming the export task
		/// means editing all three entries to match.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_TaskBundleMetadata = MetadataDefinition.Create(
			typeof (TaskBundle),
			MetadataProperties.ResultStringGenerator, new TaskResultTranslations
			{
				{ "RALROVO.SharkPLC.IDE.Definitions.Tasks.ExportItemTask", TaskOperationResult.Cancelled, GT._("Export of Item failed (cancelled by user)") },
				{ "RALROVO.SharkPLC.IDE.Definitions.Tasks.ExportItemTask", TaskOperationResult.Failure, GT._("Export of Item failed") },
				{ "RALROVO.SharkPLC.IDE.Definitions.Tasks.ExportItemTask", TaskOperationResult.Success, GT._("Export of Item succeeded") },
			});

		#endregion
	}
}
