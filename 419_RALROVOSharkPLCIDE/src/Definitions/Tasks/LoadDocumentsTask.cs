using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// Task implementation which allows to load a main document or one or more standalone
	/// parts of document(s) from <see cref="Item"/> hierarchy.
	/// </summary>
	public static class LoadDocumentsTask
	{
		/// <summary>
		/// Task name constant.
		/// </summary>
		public const string LoadPersistentDocumentTaskKey = "RALROVO.SharkPLC.IDE.Definitions.LoadPersistentDocumentTask";

		/// <summary>
		/// Task bundle implementation which allows to load one or more standalone parts into their respective
		/// documents by duty to the particular document properties (<see cref="ItemProperties"/>). The Item has to provide
		/// particular pieces of metadata to inform this logic how to proceed.
		/// </summary>
		public static TaskBundle<TaskBundleParameters, IEnumerable<IPersistentDocument>> InvokeLoadStandaloneParts(CancellationToken ct, Item item) => 
																						Bundle.Invoke(new TaskBundleParameters(ct), item);

		/// <summary>
		/// Task bundle definition of the logic which allows to load one or more standalone parts into their respective
		/// documents by duty to the particular document properties (<see cref="ItemProperties"/>). The Item has to provide
		/// particular pieces of metadata to inform this logic how to proceed.
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, IEnumerable<IPersistentDocument>, Tuple<Item>> Bundle = 
									new TaskBundleDefinition<TaskBundleParameters, IEnumerable<IPersistentDocument>, Tuple<Item>>(LoadPersistentDocumentTaskKey, LoadPersistentDocumentTaskKey);

		/// <summary>
		/// Task implementation which loads one or more standalone parts into their respective
		/// documents by duty to the particular document properties (<see cref="ItemProperties"/>).
		/// </summary>
		[Task(LoadPersistentDocumentTaskKey)]
		private static IEnumerable<IPersistentDocument> LoadPersistentParts(Item item)
		{
			var taskInstance = TaskInstance.Current;
			taskInstance.OperationStatus = GT._("Loading documents");

			var standalonePartMetadatas = MetadataProperties.StandaloneParts.Get(item);

			var loadedParts = new List<IPersistentDocument>();

			// Every part file is resolved against this one directory, so parts are expected to sit
			// beside the item's definition stream.
			var definitionStreamDirInfo = new DirectoryInfo(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(item));

			for (int i = 0; i < standalonePartMetadatas.Length; i++)
			{
				var partSrcInfo = standalonePartMetadatas[i];
				// The file name is derived from the item and the part metadata, not stored, so a
				// renamed item looks for a file under its new name.
				string streamFileName = SolutionRules.DetermineDocumentName(item, partSrcInfo);

				IPersistentDocument partDoc = partSrcInfo.GetPartDocument(item);
				// Loading fills an existing document instance rather than creating one, so a
				// missing instance is a setup error, not a load failure.
				if (partDoc == null)
				{
					throw new ApplicationException("properties which hold persistent parts documents has to be initialized to an instance of empty document");
				}

				// A missing or unreadable file does not stop the loop; the error is recorded on
				// the part document and the task still reports success.
				TryDocumentLoad(partDoc, definitionStreamDirInfo.GetFileInfo(streamFileName));
				loadedParts.Add(partDoc);

				// With four parts this reports 25, 50, 75 and 100; floating division keeps it from
				// rounding to zero.
				taskInstance.CompletionStatus = (i + 1) * 100.00/standalonePartMetadatas.Length;
			}
			// Also covers zero parts, where the loop never sets the completion status.
			taskInstance.CompletionStatus = 100;
			taskInstance.OperationResult = TaskOperationResult.Success;

			return loadedParts;
		}

		/// <summary>
		/// Task implementation which loads item's main document and logically synchronizes file location/naming
		/// with item's metadata name (<see cref="ItemProperties.DocumentStreamPathProperty"/>).
		/// </summary>
		[Task(LoadPersistentDocumentTaskKey)]
		private static IEnumerable<IPersistentDocument> LoadMainDocument(Item x)
		{
			var taskInstance = TaskInstance.Current;
			taskInstance.OperationStatus = GT._("Loading documents");
			taskInstance.CompletionStatus = 10;

			// Items without a stream path have no main document; an empty result still lets the
			// bundle finish.
			if (!ItemProperties.DocumentStreamPathProperty.IsDefinedFor(x)) return new IPersistentDocument[0];

			string currentDocumentStreamName = ItemProperties.DocumentStreamPathProperty.Get(x);

			var documentItem = ItemProperties.DocumentProperty.Get(x) as IPersistentDocument;
			if (documentItem == null) return new IPersistentDocument[0];

			var loadedParts = new List<IPersistentDocument>();
			var definitionStreamDirInfo = new DirectoryInfo(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(x));
			// A null stream name skips loading but still reaches the rename below, so a new
			// document gets written under its calculated name.
			if (currentDocumentStreamName != null)
			{
				TryDocumentLoad(documentItem, definitionStreamDirInfo.GetFileInfo(currentDocumentStreamName));
			}
			loadedParts.Add(documentItem);

			//update target file info because document name can change during it's edit
			var calculatedDocumentName = SolutionRules.DetermineDocumentName(x);
			// When the name changed, the in-memory document is written to the new file and the
			// property is updated once the write succeeded; the old file is left in place.
			if (calculatedDocumentName != currentDocumentStreamName)
			{
				bool written = false;

				FileAccessLock.CreateDirectory(definitionStreamDirInfo, null, null);
				FileInfo targetFileInfo = definitionStreamDirInfo.GetFileInfo(calculatedDocumentName);

				// Buffering in memory first means a failing StoreTo leaves the target file
				// untouched.
				using (var targetMemoryStream = new MemoryStream())
				{
					documentItem.StoreTo(targetMemoryStream);
					// Rewinds the buffer, otherwise CopyTo would copy nothing.
					targetMemoryStream.Seek(0, SeekOrigin.Begin);

					FileAccessLock.PerformActionSafe(targetFileInfo,
						targetFs =>
						{
							// The target could not be opened; the write is skipped without an
							// error.
							if (targetFs == null) return;

							targetMemoryStream.CopyTo(targetFs);
							targetFs.Flush();
							written = true;
						},
						FileMode.Create, FileAccess.Write, FileShare.None);
				}

				if (written) ItemProperties.DocumentStreamPathProperty.Set(x, calculatedDocumentName);
			}
			taskInstance.CompletionStatus = 100;
			taskInstance.OperationResult = TaskOperationResult.Success;

			// Callers receive the main document in the returned sequence.
			return loadedParts;
		}

		/// <summary>
		/// Records load errors on the document under LoadExceptionProperty instead of throwing;
		/// only IO and access errors are caught, others propagate.
		/// </summary>
		private static void TryDocumentLoad(IPersistentDocument doc, FileInfo fi)
		{
			Exception saveError = null;
			try
			{
				FileAccessLock.PerformActionSafe(fi,
					fs =>
					{
						if (fs == null)
						{
							// A file that could not be opened is reported as not found with its
							// full path.
							saveError = new FileNotFoundException("", fi.FullName);
							return;
						}

						doc.LoadFrom(fs);
					},
					FileMode.Open, FileAccess.Read, FileShare.Read,
					null, (op, e) => { if (op == ExceptionHandlingOption.Throw) e.ThrowPreserved(); });
			}
			catch (IOException e)
			{
				saveError = e;
			}
			catch (UnauthorizedAccessException e)
			{
				saveError = e;
			}

			if (saveError == null) return;

			doc.Set(ItemProperties.LoadExceptionProperty, saveError);
		}

	}
}
