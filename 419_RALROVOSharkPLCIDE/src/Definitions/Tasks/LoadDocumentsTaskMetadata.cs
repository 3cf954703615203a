/*
 * Supplies the result messages for the document load tasks: metadata on the TaskBundle type sets
 * ResultStringGenerator to a table that maps LoadPersistentDocumentTaskKey and each outcome to a
 * gettext-translated string.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	internal static class LoadDocumentsTaskMetadata
	{
		#region Task metadata
		
		/// <summary>
		/// The main-document and standalone-parts load tasks both use this one key, so they share
		/// these three messages; the cancelled outcome is still worded as a failed load.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_TaskBundleMetadata = MetadataDefinition.Create(
			typeof (TaskBundle),
			MetadataProperties.ResultStringGenerator, new TaskResultTranslations
			{
				{ LoadDocumentsTask.LoadPersistentDocumentTaskKey, TaskOperationResult.Cancelled, GT._("Load failed (cancelled by user)") },
				{ LoadDocumentsTask.LoadPersistentDocumentTaskKey, TaskOperationResult.Failure, GT._("Load failed") },
				{ LoadDocumentsTask.LoadPersistentDocumentTaskKey, TaskOperationResult.Success, GT._("Load succeeded") },
			});

		#endregion
	}
}
