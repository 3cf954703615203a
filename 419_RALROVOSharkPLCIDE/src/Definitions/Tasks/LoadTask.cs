using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Threading;
using System.Diagnostics;

using RALROVO.Core.Logging;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.Definitions.Commands;

using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class LoadTask
    {
        #region Tasks

        /// <summary>
        /// The <see cref="StartTask"/> that loads persisted <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s from files.
        /// </summary>
        public const String LoadTaskTask = "RALROVO.SharkPLC.IDE.Definitions.LoadTask";

        #endregion



        #region Task Bundles

        /// <summary>
        /// Loads the <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s held by several files.
        /// </summary>
        /// <param name="ct">The <see cref="CancellationToken"/> to use.</param>
        /// <param name="itemtype">The <see cref="Type"/> of the <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s to load from the given <paramref name="paths"/>.</param>
        /// <param name="keyGenerator">Produces the root key to read for a given file.</param>
        /// <param name="nmspc">The XML namespace to use when unserializing the <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s.</param>
        /// <param name="paths">An array of paths to the files containing the <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s.</param>
        /// <returns>The <see cref="TaskBundle"/> representing the load operation invocation.</returns>
        /// <remarks>The order of <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s returned is the same as the <paramref name="paths"/> given.</remarks>
        public static TaskBundle<TaskBundleParameters, Object[]> InvokeLoadMany(CancellationToken ct, Type itemtype, Func<FileInfo, string> keyGenerator, string nmspc, params string[] paths)
        {
            // A new TaskBundleParameters carries the token; results come back in the same order as
            // paths.
            return Bundle.Invoke(new TaskBundleParameters(ct), itemtype, keyGenerator, nmspc, paths);
        }

        #region Load Implementation

        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Task(global::RALROVO.SharkPLC.IDE.Definitions.Tasks.LoadTask.LoadTaskTask, 60)]
        private static object[] LoadBody(Type itemtype, Func<FileInfo, string> keyGenerator, string nmspc, string[] paths)
        {
            TaskInstance.Current.OperationStatus = GT._("Loading");

            var objs = paths.Select((streamPath, i) =>
            {
                MemoryStream? fileData = null;

                try
                {
                    var infoPath = new FileInfo(streamPath);

                    // yeah... it's all about making our stuff thread-safe!!! :D
                    Exception? ex = null;
                    FileAccessLock.PerformActionSafe(infoPath, (fs) =>
                    {
                        if (fs != null)
                        {
                            fileData = new MemoryStream((int)fs.Length);
                            fs.CopyTo(fileData);

                            // CopyTo leaves the position at the end, so it is rewound for the
                            // serializer to read from the start.
                            fileData.Position = 0;
                        }
                    }, FileMode.Open,
                       FileAccess.Read,
                       FileShare.Read,
                       null,
                       (op, ea) =>
                       {
                           // Only the Rethrow option records the exception. It is kept for the
                           // trace message rather than thrown, so one bad file does not abort the
                           // whole batch.
                           if (op == ExceptionHandlingOption.Throw)
                           {
                               ex = ea;
                           }
                       }
                    );

                    // Deserialization runs inside a transaction context on the global lookup.
                    using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
                    {
                        object? o = null;
                        if (fileData != null)
                        {
                            var serializer = new RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer(fileData);
                            // ReadRoot<T>(String, String, Object[])
                            var readRootMethod = typeof(RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer).GetMethod("ReadRoot", BindingFlags.Public | BindingFlags.Instance);
                            // ReadRoot<T> is generic over the item type, which is only known at
                            // run time, so a Func<String, String, Object[], T> delegate is bound
                            // to this serializer instance. DynamicInvoke wraps anything ReadRoot
                            // throws in a TargetInvocationException, which is why that exception
                            // is caught below.
                            o = Delegate.CreateDelegate(typeof(Func<,,,>).MakeGenericType(typeof(String), typeof(String), typeof(Object[]), itemtype),
                                                        serializer, readRootMethod.MakeGenericMethod(itemtype)).DynamicInvoke(nmspc, keyGenerator(infoPath), new Object[0]);
                        }
                        else
                        {
                            // A null buffer means the lock gave no stream. An exception the lock
                            // handler recorded takes precedence over this generic one.
                            ex = ex ?? new FileNotFoundException(String.Empty, streamPath);
                        }

                        if (o != null)
                        {
                            (ItemProperties.DefinitionStreamPathProperty as PropertyDefinitionBase<string>).Set(o, infoPath.FullName);
                        }
                        else
                        {
                            ex = ex ?? new ApplicationException("error during load");
                            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("{0} failed to load:\n{1}"), streamPath, ex.ToString());

                            // A placeholder is returned instead of failing, so the result array
                            // stays index-aligned with paths. Every failure path below returns the
                            // same placeholder.
                            return Factory.Current.Create("Missing", ItemProperties.NameProperty, "(missing part " + streamPath + ")");
                        }

                        // Per-file progress covers 0 to 90, leaving the last 10 for completion;
                        // with 3 paths it steps 30, 60, 90.
                        TaskInstance.Current.CompletionStatus = 90.0 * (i + 1) / paths.Length;
                        CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("{0} successfully loaded"), streamPath);
                        return o;
                    }
                }
                catch (XmlException ex)
                {
                    CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("{0} failed to load:\n{1}"), streamPath, ex.ToString());
                    return Factory.Current.Create("Missing", ItemProperties.NameProperty, "(missing part " + streamPath + ")");
                }
                catch (IOException ex)
                {
                    CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("{0} failed to load:\n{1}"), streamPath, ex.ToString());
                    return Factory.Current.Create("Missing", ItemProperties.NameProperty, "(missing part " + streamPath + ")");
                }
                catch (TargetInvocationException ex)
                {
                    CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("{0} failed to load:\n{1}"), streamPath, ex.ToString());
                    return Factory.Current.Create("Missing", ItemProperties.NameProperty, "(missing part " + streamPath + ")");
                }
                catch (ApplicationException ex)
                {
                    CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("{0} failed to load:\n{1}"), streamPath, ex.ToString());
                    return Factory.Current.Create("Missing", ItemProperties.NameProperty, "(missing part " + streamPath + ")");
                }
                finally
                {
                    // Runs for success and every caught failure, so each file buffer is released
                    // before the next path is read.
                    if (fileData != null) { fileData.Dispose(); fileData = null; }
                }
            }).ToArray();

            // Set after all paths are processed, even if some produced placeholders, so the bundle
            // reports Success whenever this body returns.
            TaskInstance.Current.CompletionStatus = 100.0;
            TaskInstance.Current.OperationResult = TaskOperationResult.Success;
            return objs;
        }

        #endregion

        /// <summary>
        /// Initializes the <see cref="TaskBundleDefinition{TInParam, TOutResult, TRequirements}"/> bundling the load operation (<see cref="LoadBody"/>).
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, Object[], Tuple<Type, Func<FileInfo, String>, String, String[]>> Bundle
            = new TaskBundleDefinition<TaskBundleParameters, Object[], Tuple<Type, Func<FileInfo, String>, String, String[]>>(LoadTaskTask, LoadTaskTask);

        #endregion
    }

    /// <summary>
    /// From metadata file:
    /// Contains metadata for the above mentioned <see cref="TaskBundle"/>.
    /// </summary>
    internal static class LoadTaskMetadata
    {
        /// <summary>
        /// Metadata definition for the <see cref="TaskBundle"/> for load operations.
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(Type))]
        private static readonly MetadataDefinition m_TaskBundleMetadata = MetadataDefinition.Create(typeof(TaskBundle),
            MetadataProperties.ResultStringGenerator,
            new TaskResultTranslations
            {
                {LoadTask.LoadTaskTask, TaskOperationResult.Cancelled, GT._("Load failed (cancelled by user)")},
                {LoadTask.LoadTaskTask, TaskOperationResult.Error, GT._("Load failed")},
                {LoadTask.LoadTaskTask, TaskOperationResult.Success, GT._("Load succeeded")},
            }
        );
    }
}

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class SaveTask
    {
        #region Tasks

        /// <summary>
        /// The <see cref="StartTask"/> that saves <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s to files.
        /// </summary>
        public const String SaveTaskTask = "RALROVO.SharkPLC.IDE.Definitions.SaveTask";

        /// <summary>
        /// The <see cref="StartTask"/> that saves the standalone parts of <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s to files.
        /// </summary>
        public const String SaveStandalonePartsTask = "RALROVO.SharkPLC.IDE.Definitions.SaveStandaloneParts";

        #endregion



        #region Task Bundles

        /// <summary>
        /// Saves several <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s, guaranteeing all are saved when the returned <see cref="TaskBundle"/> terminates.
        /// </summary>
        /// <param name="param">The <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s to save.</param>
        /// <returns>The <see cref="TaskBundle"/> representing the save operation invocation.</returns>
        public static TaskBundle InvokeSaveMany(params global::RALROVO.ApplicationModel.Infrastructure.Document.Item[] param)
        {
            // Without a token the bundle runs with default TaskBundleParameters.
            return Bundle.Invoke(new TaskBundleParameters(), param);
        }

        /// <summary>
        /// Saves several <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s, guaranteeing all are saved when the returned <see cref="TaskBundle"/> terminates.
        /// </summary>
        /// <param name="ct">The <see cref="CancellationToken"/> to use.</param>
        /// <param name="param">The <see cref="RALROVO.ApplicationModel.Infrastructure.Document.Item"/>s to save.</param>
        /// <returns>The <see cref="TaskBundle"/> representing the save operation invocation.</returns>
        public static TaskBundle InvokeSaveMany(CancellationToken ct, params global::RALROVO.ApplicationModel.Infrastructure.Document.Item[] param)
        {
            return Bundle.Invoke(new TaskBundleParameters(ct), param);
        }



        #region Save Implementation

        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Task(global::RALROVO.SharkPLC.IDE.Definitions.Tasks.SaveTask.SaveTaskTask, 84)]
        private static RALROVO.ApplicationModel.Infrastructure.Document.Item[] SaveTaskBody(RALROVO.ApplicationModel.Infrastructure.Document.Item[] param)
        {
            var w = Stopwatch.StartNew();

            System.Threading.Tasks.Task? previouswritetask = null;
            foreach (var item in param)
            {
                #region meta data
                if (ItemProperties.DefinitionStreamPathProperty.IsDefinedFor(item))
                {
                    TaskInstance.Current.OperationStatus = SH.Format(GT._("Saving {0}"), item.GetName());

                    FileAccessLock.CreateDirectory(new DirectoryInfo(SaveCommandContract.GetDefinitionStreamDirectory(item)), null);

                    MemoryStream? dataStream = null;
                    var outputPath = SaveCommandContract.GetDefinitionStreamPath(item);
                    try
                    {
                        // Serialize in memory first instead of directly writing to the output stream
                        // to avoid end up with a broken file if something wrong happens during the serialization
                        dataStream = new MemoryStream();

                        new RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer(dataStream).WriteRoot("http://dev.jalmedor.eu/shark-ide-2", item.TypeId, item);

                        // WriteFileImpl first waits for the previous write, so at most one write
                        // is in flight. Serializing the next item overlaps with the running write,
                        // and files are written in item order.
                        previouswritetask = WriteFileImpl(previouswritetask, dataStream, outputPath);
                    }
                    catch (Exception ex)
                    {
                        // The buffer is disposed here only on failure. On success its ownership
                        // passes to WriteFileImpl/WriteFile, which dispose it after writing.
                        if (dataStream != null) { dataStream.Dispose(); dataStream = null; }

                        // We can't communicate the exception since we are in a background worker
                        CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Save"), GT._("{0} failed to save: {2} {1}"), outputPath.ToString(), ex.ToString(), Environment.NewLine);
                    }


                }
                #endregion
                #region document
                var doc = ItemProperties.DocumentProperty.Get(item) as IPersistentDocument;
                if (ItemProperties.DocumentStreamPathProperty.IsDefinedFor(item) && doc != null)
                {
                    TaskInstance.Current.OperationStatus = SH.Format(GT._("Saving document {0}"), item.GetName());

                    var path = new DirectoryInfo(SaveCommandContract.GetNearestDefinitionStreamDirectory(item))
                        .GetFileInfo((ItemProperties.DocumentStreamPathProperty as PropertyDefinitionBase<string>).Get(item));

                    MemoryStream? dataStream2 = null;
                    try
                    {
                        var ver = doc as IVersionable;
                        // no point to saving if unchanged but it exists
                        if (!path.Exists || ver == null || ver.Version != ver.SavedVersion
                            || CommandContext.Current != null
                            /*must be explicitly saved from save as command*/
                            && CommandContext.CurrentInnermost.Command == BaseCommands.SaveAs)
                        {
                            dataStream2 = new MemoryStream();

                            doc.StoreTo(dataStream2);

                            previouswritetask = WriteFileImpl(previouswritetask
                                                , dataStream2
                                                , path.FullName);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (dataStream2 != null) { dataStream2.Dispose(); dataStream2 = null; }

                        // We can't communicate the exception since we are in a background worker
                        CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Save"), GT._("{0} failed to save: {2} {1}"), path.ToString(), ex.ToString(), Environment.NewLine);
                    }
                }
                #endregion


                // Each item adds 1/param.Length, e.g. 0.25 per item for 4 items, so progress ends
                // at 1.0 on this scale.
                TaskInstance.Current.CompletionStatus += 1.0 / param.Length;
            }

            // The last write may still be running; waiting here means all files are on disk when
            // the task body returns.
            if (previouswritetask != null && previouswritetask.IsCompleted == false)
            {
                // it is the responsibility of this task body to wait for the output to become available
                // so we can safely let it go
                try { previouswritetask.Wait(); } catch (AggregateException) { }
            }

            TaskInstance.Current.OperationResult = previouswritetask != null && previouswritetask.IsFaulted
                ? TaskOperationResult.Error
                : TaskOperationResult.Success;
            w.Stop();
            return param;
        }

        /// <summary>
        /// Writes the given data stream to a file.
        /// </summary>
        /// <param name="writeTask">The previous writing task.</param>
        /// <param name="stream">The stream contanining the data.</param>
        /// <param name="streamPath">The path to the new file.</param>
        /// <param name="alt">Whether the file is written synchronously on the calling thread.</param>
        /// <returns>The task writing the file, or null if it was written synchronously.</returns>
        private static System.Threading.Tasks.Task? WriteFileImpl(System.Threading.Tasks.Task? writeTask, MemoryStream stream, String streamPath, Boolean alt = false)
        {
            // This wait keeps writes sequential, so two writes never target files at the same
            // time.
            if (writeTask != null && writeTask.IsCompleted == false)
            {
                // wait for the previous write to complete before starting the next one
                try { writeTask.Wait(); } catch (AggregateException) { }
            }

            if (alt)
            {
                WriteFile(stream, streamPath);
                return null;
            }
            else
            {
                // The write runs on the thread pool. The caller must keep the returned task and
                // wait on it before finishing.
                // A failed earlier write stays visible as a fault of the returned task.
                var current = System.Threading.Tasks.Task.Run(() => WriteFile(stream, streamPath));
                return writeTask == null ? current : System.Threading.Tasks.Task.WhenAll(writeTask, current);
            }
        }

        private static void WriteFile(Stream dataStream, String outputPath)
        {
            try
            {
                // The using disposes the memory buffer whether or not the write succeeds; this
                // method owns the stream it is given.
                using (dataStream)
                {

                    FileAccessLock.PerformActionSafe(new FileInfo(outputPath), (fs) =>
                    {
                        if (fs != null)
                        {
                            // The serializer or StoreTo left the position at the end of the data,
                            // so it is rewound before copying.
                            dataStream.Position = 0;
                            dataStream.CopyTo(fs);
                            fs.Flush();
                            fs.Close();

                            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Save"), outputPath);
                        }
                    }, FileMode.Create,
                       FileAccess.ReadWrite,
                       FileShare.None,
                       null,
                       (op, ex) =>
                       {
                           if (op == ExceptionHandlingOption.Throw)
                           {
                               // The exception is rethrown with its stack preserved so the catch
                               // below traces it and rethrows it, so the write task faults.
                               ex.ThrowPreserved();
                           }
                       }
                    );
                }
            }
            catch (Exception ex2)
            {
                // The exception is traced and passed on through the write task
                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Save"), GT._("{0} failed to save: {2} {1}"), outputPath.ToString(), ex2.ToString(), Environment.NewLine);
                throw;
            }
        }

        /// <summary>
        /// This task is registered under the standalone-parts id and also names the save task id.
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Task(global::RALROVO.SharkPLC.IDE.Definitions.Tasks.SaveTask.SaveStandalonePartsTask, global::RALROVO.SharkPLC.IDE.Definitions.Tasks.SaveTask.SaveTaskTask, 232)]
        private static void SaveStandaloneParts(RALROVO.ApplicationModel.Infrastructure.Document.Item[] items)
        {
            var w = Stopwatch.StartNew();

            System.Threading.Tasks.Task? previouswritetask = null;
            TaskInstance.Current.CompletionStatus = 0.0;

            foreach (Item item in items)
            {
                #region meta data
                StandalonePartMetadata[] standaloneParts = MetadataProperties.StandaloneParts.Get(item);
                if (standaloneParts.Length > 0)
                {
                    string strAppPath = SaveCommandContract.GetNearestDefinitionStreamDirectory(item);

                    foreach (StandalonePartMetadata standalonePart in standaloneParts)
                    {
                        string strFileName = SolutionRules.DetermineDocumentName(item, standalonePart);
                        IPersistentDocument docStandalonePart = standalonePart.GetPartDocument(item);
                        string strPath = standalonePart.GetRelativePath(item);

                        // This throw is outside the try below, so it ends the whole task body
                        // rather than skipping just this part.
                        if (docStandalonePart == null) throw new ApplicationException();

                        DirectoryInfo dinfo = new System.IO.DirectoryInfo(System.IO.Path.Combine(strAppPath, strPath));
                        if (dinfo.Exists == false)
                        {
                            FileAccessLock.CreateDirectory(dinfo, null);
                        }

                        var outfile = dinfo.GetFileInfo(strFileName);
                        // An existing file is kept when the part may not be overwritten; no write
                        // task is started for it.
                        if (standalonePart.CanOverwriteDocument == false && outfile.Exists)
                        {
                            continue;
                        }

                        MemoryStream? dataStream = null;
                        try
                        {
                            dataStream = new MemoryStream();
                            docStandalonePart.StoreTo(dataStream);

                            previouswritetask = WriteFileImpl(previouswritetask, dataStream, outfile.FullName);
                        }
                        catch (Exception ex)
                        {
                            // Part errors go through EmitError rather than the trace, and the loop
                            // continues with the next part.
                            CommonTaskHelpers.EmitError(GT._("Save"), GT._("{0} failed to save: {2} {1}"), strFileName, ex.Message, Environment.NewLine);
                        }
                    }

                    // Progress advances only for items that have standalone parts, so it reaches
                    // 1.0 only when every item has some.
                    TaskInstance.Current.CompletionStatus += 1.0 / items.Length;
                }
                #endregion
            }

            // Waits for the last pending write so all part files are complete when this body
            // returns.
            if (previouswritetask != null && previouswritetask.IsCompleted == false)
            {
                // it is the responsibility of this task body to wait for the output to become available
                // so we can safely let it go
                try { previouswritetask.Wait(); } catch (AggregateException) { }
            }

            if (previouswritetask != null && previouswritetask.IsFaulted)
                TaskInstance.Current.OperationResult = TaskOperationResult.Error;
            w.Stop();
        }

        #endregion

        /// <summary>
        /// Initializes the definition for the save operation's <see cref="TaskBundle"/>.
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, Tuple<Item[]>> Bundle
            = new TaskBundleDefinition<TaskBundleParameters, Tuple<Item[]>>(SaveTaskTask);

        #endregion
    }

    /// <summary>
    /// From metadata file:
    /// Contains metadata for the above mentioned <see cref="TaskBundle"/>.
    /// </summary>
    internal static class SaveTaskMetadata
    {
        /// <summary>
        /// Metadata definition for the <see cref="TaskBundle"/> for save operations.
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(Type))]
        private static readonly MetadataDefinition m_TaskBundleMetadata = MetadataDefinition.Create(typeof(TaskBundle),
            MetadataProperties.ResultStringGenerator,
            new TaskResultTranslations
            {
                {SaveTask.SaveTaskTask, TaskOperationResult.Cancelled, GT._("Save failed (cancelled by user)")},
                {SaveTask.SaveTaskTask, TaskOperationResult.Error, GT._("Save failed")},
                {SaveTask.SaveTaskTask, TaskOperationResult.Success, GT._("Save succeeded")},
            }
        );
    }
}


namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// A collection of translations between (bundle start task IDs, <see cref="TaskOperationResult"/> values) and their textual representation.
    /// </summary>
    /// <remarks>This class is meant to be a parameter to <see cref="MetadataDefinition.Create"/>.</remarks>
    public class TaskResultTranslations : List<KeyValuePair<Tuple<String /* bundle start task id */, TaskOperationResult>, String>>
    {
        /// <summary>
        /// Adds the given translation to the collection.
        /// </summary>
        /// <param name="taskid">The bundle start task ID.</param>
        /// <param name="result">The <see cref="TaskOperationResult"/> value.</param>
        /// <param name="translation">The textual representation of the translation.</param>
        public void Add(String taskid, TaskOperationResult result, String translation)
        {
            this.Add(new KeyValuePair<Tuple<String, TaskOperationResult>, String>(
                new Tuple<String, TaskOperationResult>(taskid, result), translation));
        }

        public TaskResultTranslations()
        {
            // The lookup dictionary is built from the list on first lookup. Entries added after
            // that are not seen by TryGetTranslation, and a duplicate (task id, result) pair makes
            // ToDictionary throw at that first lookup.
            this.m_Translations = new Lazy<Dictionary<Tuple<String, TaskOperationResult>, String>>(() => this.ToDictionary(x => x.Key, x => x.Value), true);
        }

        /// <summary>
        /// Combines the given multiple <see cref="TaskResultTranslations"/> instances into one.
        /// </summary>
        /// <param name="parts">The <see cref="TaskResultTranslations"/> instances to combine.</param>
        /// <returns>The combined <see cref="TaskResultTranslations"/>.</returns>
        public static TaskResultTranslations Combine(IEnumerable<TaskResultTranslations> parts)
        {
            var all = new TaskResultTranslations();
            // Entries are concatenated in part order; duplicates across parts surface only at the
            // first lookup.
            all.AddRange(parts.SelectMany(p => p));
            return all;
        }

        /// <summary>
        /// Tries to get the translation for the given bundle start task and result.
        /// </summary>
        /// <param name="bundleStartTask">The bundle start task ID.</param>
        /// <param name="bundleResult">The <see cref="TaskOperationResult"/> value.</param>
        /// <returns>The translation or null if there is none.</returns>
        public String? TryGetTranslation(String bundleStartTask, TaskOperationResult bundleResult)
        {
            // Overwritten by TryGetValue; null, not this initial value, is returned when there is
            // no translation.
            String translatedResult = String.Empty;
            if (this.m_Translations.Value.TryGetValue(new Tuple<String, TaskOperationResult>(bundleStartTask, bundleResult), out translatedResult))
            {
                return translatedResult;
            }

            return null;
        }

        private Lazy<Dictionary<Tuple<String, TaskOperationResult>, String>> m_Translations;
    }
}

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// A collection of <see cref="ValidationError"/>s keyed by identifier.
    /// </summary>
    public class ValidationCollectionResult : IEnumerable
    {
        #region properties

        public Boolean IsError
        {
            get
            {
                if (this.m_Problems != null)
                {
                    // True when at least one identifier maps to something other than NoError; an
                    // empty collection is not an error.
                    return this.m_Problems.Any(kvp => kvp.Value != ValidationError.NoError);
                }

                return false;
            }
        }

        /// <summary>
        /// An identifier with no entry reads as NoError, so callers need no existence check.
        /// </summary>
        public ValidationError this[IIdentifier fullName]
        {
            get
            {
                lock (this.m_Lock)
                {
                    if (this.m_Problems != null && this.m_Problems.ContainsKey(fullName))
                    {
                        return this.m_Problems[fullName];
                    }
                }

                return ValidationError.NoError;
            }
        }

        #endregion

        /// <summary>
        /// A second Add for the same identifier replaces the earlier error, so the last one wins.
        /// </summary>
        public void Add(IIdentifier fullName, ValidationError error)
        {
            lock (this.m_Lock)
            {
                if (this.m_Problems != null)
                {
                    if (this.m_Problems.ContainsKey(fullName))
                    {
                        this.m_Problems[fullName] = error;
                    }
                    else
                    {
                        this.m_Problems.Add(fullName, error);
                    }
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates KeyValuePair<IIdentifier, ValidationError> entries, without taking the
            // lock.
            return this.m_Problems.GetEnumerator();
        }

        private Object m_Lock = new Object();
        private Dictionary<IIdentifier, ValidationError> m_Problems = new Dictionary<IIdentifier, ValidationError>();
    }
}
