/*
 * Imports IEC 60870-5-104 data points for a hardware device from a delimited text file, running as
 * a background task that blocks and waits whenever it needs the UI thread. LoadPrototypes finds
 * the column separator, splits each line with GetColumns and turns it into a prototype through
 * TryImportLine. TryImportLine uses two thread-static lookup tables that exist only while the file
 * is being read. A dialog then lets the user pick or create variables: requested new globals are
 * created by a refactor into a code unit, and the chosen mappings are written back into the
 * prototypes by line number. PrepareChanges pairs prototypes with existing data points according
 * to the import mode, and ApplyChanges writes them on the UI thread, logging per-line warnings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Text;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class ImportIec104DeviceTask
    {
        /// <summary>
        /// Category attached to every trace entry produced by EmitWarning and EmitError, so all
        /// messages from one import are grouped together in the log.
        /// </summary>
        public static readonly string LogCategory = GT._("IEC104 Import");

        /// <summary>
        /// A cell holding exactly this text counts as deliberately empty. Variable references,
        /// group, threshold and note treat it as "no value" instead of reporting an unsupported
        /// value.
        /// </summary>
        private const string MissingValue = "-";

        /// <summary>
        /// Registers the task under ImportIec104DeviceTaskKey, the same string the Task attribute
        /// on the implementation uses; that shared key is what ties the bundle to the method.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, Iec104DeviceImportParameters> Bundle =
            new TaskBundleDefinition<TaskBundleParameters, Iec104DeviceImportParameters>(ImportIec104DeviceTaskKey);

        public const string ImportIec104DeviceTaskKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ImportIec104DeviceTask";
        
        /// <summary>
        /// Table from type-column text to ASDU type, filled at the start of LoadPrototypes and
        /// cleared in its finally block, so it is valid only while a file is being parsed. Being
        /// thread-static, imports on different threads each see their own table.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, Iec104ASDUType> m_TypeMappings;

        /// <summary>
        /// Same lifetime and per-thread scope as m_TypeMappings, used for the default interval
        /// column.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, Iec104IntervalType> m_DefaultIntervalMappings;

        /// <summary>
        /// Runs on the task thread and drives the whole import: load the file, ask the user, create
        /// variables, then update or create data points. It marks the task Failed and returns early
        /// if the default module is unknown or the file cannot be loaded. A cancelled dialog ends
        /// it without any result.
        /// </summary>
        [Task(ImportIec104DeviceTaskKey)]
        private static void ImportIec104DeviceImplementation(TaskBundleParameters param,
            Iec104DeviceImportParameters args)
        {
            var device = args.Device;
            TaskInstance.Current.CompletionStatus = 0;
            // Progress is reported as 0 at the start, 10 once the file is located, and 100 only
            // when the import completes.
            TaskInstance.Current.OperationStatus = SH.Format(GT._("Importing IEC104 device {0}"), device.GetName());
            ExportItemDialog.TryGetFileInfo(args.Path, out var outputFile);
            TaskInstance.Current.CompletionStatus = 10;
            
            // The default module must resolve to a live element. It is the target project for
            // newly created global variables and the root searched for the "imported" code unit.
            if (!TypeManager.Current.ModuleItemOriginsDictionary.TryGetValue(args.DefaultModule, out var defaultModuleRef) ||
                defaultModuleRef.Element is not { } defaultModule)
            {
                EmitError(GT._("Cannot find module"), device, -1);
                TaskInstance.Current.OperationResult =
                    TaskOperationResult.Failed;
                return;
            }
            // LoadPrototypes reports its own problems, either as a trace error or a notification
            // dialog, so only the task result is set here.
            if (!LoadPrototypes(device, outputFile, out var prototypes))
            {
                TaskInstance.Current.OperationResult =
                    TaskOperationResult.Failed;
                return;
            }

            // A file with no importable lines skips the dialog and all model changes but still
            // ends as Success.
            if (prototypes.Length != 0)
            {
                ImportIec104VariablesDialogResult dialogResult = null;
                
                // Show the import dialog
                {
                    // The dialog is shown from a callback on the UI context, and this event lets
                    // the task thread wait for its outcome. The confirm callback, the close
                    // callback and the exception handler all set it, so the task thread resumes on
                    // any of those paths.
                    using var mre = new ManualResetEventSlim(false);
                    ImportIec104VariablesDialog dialog = null;
                    try
                    {
                        GlobalContext.UIContext.SendInContext(_ =>
                        {
                            try
                            {
                                var dialogTitle =
                                    SH.Format(GT._("Import datapoints - {0}"), args.ImportMode.GetLocalized());
                                // The dialog is created inside the UI callback but disposed in the
                                // finally block below on the task thread, after the wait has
                                // returned.
                                dialog =
                                    new ImportIec104VariablesDialog(prototypes, args.DefaultModule);
                                DialogLogicExtension.Show<ImportIec104VariablesDialogResult>(dialog, dialogTitle,
                                    (res) =>
                                    {
                                        dialogResult = res;
                                        mre.Set();
                                    }, () => mre.Set());
                            }
                            catch (Exception)
                            {
                                mre.Set();
                            }
                        });

                        // Blocks the task thread, not the UI, until one of the dialog callbacks
                        // sets the event.
                        mre.Wait();
                    }
                    finally
                    {
                        ((IDisposable)dialog)?.Dispose();
                    }
                }

                // Only the confirm callback assigns dialogResult. A closed dialog or one that
                // threw while opening leaves it null and ends the task here, without setting
                // OperationResult or the final progress.
                if (dialogResult is null)
                {
                    return;
                }
                
                // Refactors
                List<RefactorChunk> chunks = new List<RefactorChunk>();
                // Each NewVariables entry becomes a variable declaration keyed by its full name.
                // Retain selects persistent storage; otherwise the variable is non-retained.
                if (dialogResult.NewVariables.Count > 0)
                {
                    foreach (var kvp in dialogResult.NewVariables)
                    {
                        chunks.Add(new VariableRefactorChunk()
                        {
                            FullName = kvp.Key,
                            Type = kvp.Value.TypeRef,
                            Persistency = kvp.Value.Retain ? Variable.Persistency.Persistent : Variable.Persistency.NonRetain
                        });
                    }
                    
                    // Before the refactor runs, the device's undo stack receives an item whose
                    // undo and redo both request an immediate recompile of every item in the
                    // "codeproj" lookup, so stepping past this import in history rebuilds code.
                    // TransactionTreatment is called first on contexts that support it.
                    if (device.GetContext() is { } context && context.UndoManager is { } undoManager)
                    {
                        if (context is IUndoTransactionDocumentContext treatment)
                        {
                            treatment.TransactionTreatment();
                        }

                        undoManager.AddUndoItem(new DelegatedUndoItem(
                            () => RecompilationManager.Current.IssueRecompile(GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Item>(), TimeSpan.FromMilliseconds(0)),
                            () => RecompilationManager.Current.IssueRecompile(GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Item>(), TimeSpan.FromMilliseconds(0))));
                    }

                    // Keeps the "imported" code unit's undo handling tied to this import while the
                    // refactor runs. If the code unit already exists it is treated immediately.
                    // Otherwise the subscription watches for it being added and is disposed when
                    // this block ends.
                    using (LinkToCodeUnitUndoRedo(defaultModule))
                    {
                        // Captures the current activity contexts so the refactor delegate runs
                        // under them later. Once the delegate starts, it owns these contexts: it
                        // disposes them itself and clears clearContext. If it never runs, the
                        // finally block disposes them instead.
                        var contexts = ActivityContext.CaptureSupporting(ActivityContext.Current);
                        var clearContext = true;

                        try
                        {
                            using var mre = new ManualResetEventSlim(false);
                    
                            Func<IEnumerable<RefactorChunk>> refactorTask = () =>
                            {
                                using (ActivityContext.MakeCurrent(contexts))
                                using (contexts.ToDisposable())
                                {
                                    clearContext = false;
                                    // All new variables go into one mixed-kind ST code unit named
                                    // "Globals/imported" under the default module's project chunk;
                                    // "create.global" is the id given to that chunk.
                                    var projectChunk = new ProjectRefactorChunk() { Original = defaultModuleRef };
                                    projectChunk.Children.Add(new CodeUnitRefactorChunk()
                                    {
                                        Id = "create.global",
                                        FullName = "Globals/imported",
                                        Kind = CodeUnitKind.Mixed,
                                        ImplementationLanguage = "st",
                                        Children = chunks
                                    });
                                    return new RefactorChunk[] { projectChunk };
                                }
                            };

                            // The refactor is queued from the UI context. The event is set after
                            // the await completes or throws, so the task thread proceeds only once
                            // the refactor has finished or failed. A thrown exception is swallowed
                            // and the import carries on with the mappings.
                            GlobalContext.UIContext.SendInContext(async _ =>
                            {
                                try
                                {
                                    await RefactorManager.AddRefactorTaskAsync(new RefactorManagerData(refactorTask));
                                    mre.Set();
                                }
                                catch (Exception)
                                {
                                    mre.Set();
                                }
                            });
                            mre.Wait();
                        }
                        finally
                        {
                            if (clearContext)
                            {
                                contexts.ToDisposable().Dispose();
                            }
                        }
                    }
                }
                
                // Assign new variables
                foreach (var mapping in dialogResult.Mappings)
                {
                    // Mappings refer to source lines, so each is matched to the prototype whose
                    // Line equals it. A mapping for a line that produced no prototype is ignored.
                    // The search is linear for every mapping.
                    int protoIndex = Array.FindIndex(prototypes, p => p.Line == mapping.Line);
                    if (protoIndex != -1)
                    {
                        switch (mapping.Property)
                        {
                            case Iec104VariableProperty.Mapped:
                                // Replaces the whole variable slot, so only the dialog's reference
                                // survives. The raw text, type string and retain flag parsed from
                                // the file for this slot are discarded.
                                prototypes[protoIndex].MappedVariable =
                                    new VariablePrototype() { Reference = mapping.VariableModelReference };
                                break;
                            case Iec104VariableProperty.Timestamp:
                                prototypes[protoIndex].TimestampVariable =
                                    new VariablePrototype() { Reference = mapping.VariableModelReference };
                                break;
                            case Iec104VariableProperty.CommError:
                                prototypes[protoIndex].CommErrorVariable =
                                    new VariablePrototype() { Reference = mapping.VariableModelReference };
                                break;
                            case Iec104VariableProperty.Flags:
                                prototypes[protoIndex].FlagsVariable =
                                    new VariablePrototype() { Reference = mapping.VariableModelReference };
                                break;
                        }
                    }
                }
                // PrepareChanges only decides pairings and creates detached items; nothing touches
                // the device until ApplyChanges commits both the updates and the additions in one
                // UI pass.
                PrepareChanges(args, prototypes, out var newDataPoints, out var newPrototypes, out var newDataPointNames,
                    out var updatedDataPoints, out var updatedPrototypes);
                
                ApplyChanges(device, newDataPoints, newPrototypes, newDataPointNames, updatedDataPoints, updatedPrototypes);
            }
            
            TaskInstance.Current.OperationResult = TaskOperationResult.Success;
            TaskInstance.Current.CompletionStatus = 100;
        }

        /// <summary>
        /// updatedDataPoints and updatedPrototypes are parallel arrays, as are newDataPoints,
        /// newPrototypes and newDataPointNames; index i in one must belong to index i in the
        /// others. All writes run inside a single callback on the UI context.
        /// </summary>
        private static void ApplyChanges(Item device, Item[] newDataPoints, Iec104Prototype[] newPrototypes, string[] newDataPointNames, Item[] updatedDataPoints, Iec104Prototype[] updatedPrototypes)
        {
            GlobalContext.UIContext.SendInContext(_ =>
            {                
                // Update existing data points
                for (int i = 0; i < updatedDataPoints.Length; i++)
                {
                    // Existing points are overwritten in place, outside the lookup transaction
                    // used for new points.
                    SetImportedParameters(updatedDataPoints[i], updatedPrototypes[i]);
                }
                
                // Create new data points
                using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
                {
                    // Each new item is named before it is added to the device and receives its
                    // parameters only afterwards, so that SetImportedParameters can use the
                    // point's Parent as the device when logging warnings.
                    for (int i = 0; i < newPrototypes.Length; i++)
                    {
                        ItemProperties.NameProperty.Set(newDataPoints[i], newDataPointNames[i]);
                        device.Children.Add(newDataPoints[i]);
                        SetImportedParameters(newDataPoints[i], newPrototypes[i]);
                    }
                }
            });
        }

        /// <summary>
        /// Copies every imported field onto the data point's parameter object. If the point has no
        /// parameter object, nothing is written, but the prototype's warnings are still logged.
        /// </summary>
        private static void SetImportedParameters(Item dataPoint, Iec104Prototype prototype)
        {
            if (DataPointProperties.DataPointParameters.Get(dataPoint) is { } parameters)
            {
                Iec608705104DataPointParameters.AddressProperty.Set(parameters, prototype.Address);
                // Slots that TryImportLine skipped for this type, such as the timestamp variable
                // of a non-time type, still hold default values. Those defaults are written too,
                // which replaces any earlier setting on an updated point.
                Iec608705104DataPointParameters.MappedVariableProperty.Set(parameters, prototype.MappedVariable.Reference);
                Iec608705104DataPointParameters.TypeProperty.Set(parameters, prototype.Type);
                Iec608705104DataPointParameters.GroupProperty.Set(parameters, prototype.Group);
                Iec608705104DataPointParameters.SpontaneousProperty.Set(parameters, prototype.IsSpontatenous);
                Iec608705104DataPointParameters.TimestampVariableProperty.Set(parameters, prototype.TimestampVariable.Reference);
                Iec608705104DataPointParameters.CommErrorVariableProperty.Set(parameters, prototype.CommErrorVariable.Reference);
                Iec608705104DataPointParameters.FlagsVariableProperty.Set(parameters, prototype.FlagsVariable.Reference);
                Iec608705104DataPointParameters.ThresholdProperty.Set(parameters, prototype.Threshold);
                Iec608705104DataPointParameters.DefaultIntervalProperty.Set(parameters, prototype.DefaultInterval);
                ItemProperties.NoteProperty.Set(parameters, prototype.Note);
            }

            // Each warning is logged against the point's parent and the point itself, and
            // EmitWarning also sets the point's warning flag.
            for (int j = 0; j < prototype.Warnings.Count; j++)
            {
                EmitWarning(prototype.Warnings[j], (Item)dataPoint.Parent, dataPoint);
            }
        }

        /// <summary>
        /// Splits prototypes into updates of existing data points and new data points. The merge
        /// modes index the device's children by a key, and each prototype consumes the first
        /// still-unused point with the same key, in child order.
        /// </summary>
        private static void PrepareChanges(Iec104DeviceImportParameters args, Iec104Prototype[] prototypes,
            out Item[] newDataPoints, out Iec104Prototype[] newPrototypes, out string[] newDataPointNames,
            out Item[] updatedDataPoints, out Iec104Prototype[] updatedPrototypes)
        {
            switch (args.ImportMode)
            {
                // Example: the device has two children with address 100 and type T, and the file
                // has three lines with address 100 and type T. The first two lines update those
                // children in order and the third creates a new point. Address 100 with any other
                // type never matches.
                case Iec104DeviceImportMode.MergeAddress:
					Dictionary<(uint, Iec104ASDUType), Queue<Item>> addressMapping = new Dictionary<(uint, Iec104ASDUType), Queue<Item>>();
                    for (int i = 0; i < args.Device.Children.Count; i++)
                    {
                        // Children without data point parameters are never indexed, so they can
                        // never be updated by a merge.
                        if (args.Device.Children[i] is Item dataPoint &&
                            DataPointProperties.DataPointParameters.Get(dataPoint) is { } parameters)
                        {
                            var address = Iec608705104DataPointParameters.AddressProperty.Get(parameters);
                            var type = Iec608705104DataPointParameters.TypeProperty.Get(parameters);
                            addressMapping.GetCreate((address, type), () => new Queue<Item>())
                                .Enqueue(dataPoint);
                        }
                    }

                    // Map prototypes to existing data points
                    List<Iec104Prototype> localNewPrototypes = new List<Iec104Prototype>();
                    List<Iec104Prototype> localUpdatedPrototypes = new List<Iec104Prototype>();
                    List<Item> localUpdatedDataPoints = new List<Item>();
                    for (int i = 0; i < prototypes.Length; i++)
                    {
                        if (addressMapping.TryGetValue((prototypes[i].Address, prototypes[i].Type), out var queue) &&
                            queue.Count > 0)
                        {
                            localUpdatedDataPoints.Add(queue.Dequeue());
                            localUpdatedPrototypes.Add(prototypes[i]);
                        }
                        else
                        {
                            localNewPrototypes.Add(prototypes[i]);
                        }
                    }

                    newPrototypes = localNewPrototypes.ToArray();
                    newDataPoints = new Item[newPrototypes.Length];
                    updatedDataPoints = localUpdatedDataPoints.ToArray();
                    updatedPrototypes = localUpdatedPrototypes.ToArray();
                    break;
                // Same queue-based pairing as MergeAddress, but keyed by the mapped variable
                // reference, which at this point already includes the dialog's choices, together
                // with the type.
                case Iec104DeviceImportMode.MergeVariable:
                    Dictionary<(VariableModelReference, Iec104ASDUType), Queue<Item>> variableMapping = new();
                    for (int i = 0; i < args.Device.Children.Count; i++)
                    {
                        if (args.Device.Children[i] is Item dataPoint &&
                            DataPointProperties.DataPointParameters.Get(dataPoint) is { } parameters)
                        {
                            var variable = Iec608705104DataPointParameters.MappedVariableProperty.Get(parameters);
                            var type = Iec608705104DataPointParameters.TypeProperty.Get(parameters);
                            variableMapping.GetCreate((variable, type), () => new Queue<Item>())
                                .Enqueue(dataPoint);
                        }
                    }
                    
                    List<Iec104Prototype> newPrototypesByVariable = new List<Iec104Prototype>();
                    List<Iec104Prototype> updatedPrototypesByVariable = new List<Iec104Prototype>();
                    List<Item> updatedDataPointsByVariable = new List<Item>();
                    for (int i = 0; i < prototypes.Length; i++)
                    {
                        if (variableMapping.TryGetValue((prototypes[i].MappedVariable.Reference, prototypes[i].Type), out var queue) &&
                            queue.Count > 0)
                        {
                            updatedDataPointsByVariable.Add(queue.Dequeue());
                            updatedPrototypesByVariable.Add(prototypes[i]);
                        }
                        else
                        {
                            newPrototypesByVariable.Add(prototypes[i]);
                        }
                    }

                    newPrototypes = newPrototypesByVariable.ToArray();
                    newDataPoints = new Item[newPrototypes.Length];
                    updatedDataPoints = updatedDataPointsByVariable.ToArray();
                    updatedPrototypes = updatedPrototypesByVariable.ToArray();
                    break;
                // Any other mode turns every prototype into a new data point and updates nothing.
                default:
                    newDataPoints = new Item[prototypes.Length];
                    newPrototypes = prototypes;
                    updatedDataPoints = Array.Empty<Item>();
                    updatedPrototypes = Array.Empty<Iec104Prototype>();
                    break;
            }

            // New items are created through the factory with type id "hw.server.datapoint" and
            // stay unattached until ApplyChanges.
            for (int i = 0; i < newDataPoints.Length; i++)
            {
                newDataPoints[i] =
                    (Item)Factory.Current.Create("hw.server.datapoint", Array.Empty<object>());
            }

            // Names are chosen against the device's existing children with "Element" as the base,
            // producing one name per entry of newDataPoints in the same order.
            newDataPointNames = SolutionRules.DetermineNonCollidingSequencedNewNames(newDataPoints, args.Device, "Element");
        }
        
        /// <summary>
        /// Applies transaction treatment to the code unit named "imported" below the default
        /// module. An existing one is treated at once. Otherwise every matching item added while
        /// the returned subscription is alive is treated. The caller must dispose the result once
        /// the refactor is done.
        /// </summary>
        private static IDisposable LinkToCodeUnitUndoRedo(Item defaultModule)
        {
            // Check if there already is the imported codeunit
            if (defaultModule.Descendants()
                    .FirstOrDefault(i => i is Item item && item.TypeId == "codeunit" && item.GetName() == "imported") is
                Item codeUnit)
            {
                TransactionTreatment(codeUnit);
                // Nothing needs to be unsubscribed when the code unit already exists.
                return DefaultDisposable.Instance;
            }

            return SolutionEvents.ItemAddedEvent.Subscribe(item =>
            {
                if (item.TypeId == "codeunit" && item.GetName() == "imported")
                {
                    TransactionTreatment(item);
                }
            });
            
            // For a document-backed code unit, closes the current transaction where supported and
            // pushes an entry with no action onto the document's undo stack. It then also applies
            // transaction treatment to the item's own context.
            static void TransactionTreatment(Item codeUnit)
            {
                if (codeUnit.GetDocument() is IDocumentContextAware {Context: { } context} documentContextAware)
                {
                    var undoManager = context.UndoManager;

                    if (context is IUndoTransactionDocumentContext treatment)
                    {
                        treatment.TransactionTreatment();
                    }
                    
                    undoManager.AddUndoItem(new EmptyUndoItem());
                }

                if (codeUnit.GetContext() is { } docContext)
                {
                    var undoManager = docContext.UndoManager;
                    
                    if (docContext is IUndoTransactionDocumentContext treatment)
                    {
                        treatment.TransactionTreatment();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the file under a shared read lock and collects every line that parses into a
        /// prototype. It returns false only when the file cannot be opened or read, or no column
        /// separator is found. Malformed individual lines produce warnings and are otherwise
        /// skipped.
        /// </summary>
        private static bool LoadPrototypes(Item device, FileInfo outputFile, out Iec104Prototype[] prototypes)
        {
            List<Iec104Prototype> buffer = new List<Iec104Prototype>();
            Dictionary<IIdentifier, LibraryElement> namespaceMap = CreateNamespaceMap();
            prototypes = Array.Empty<Iec104Prototype>();
            // TryImportLine reads these tables, so they must be built before any line is parsed.
            // They are cleared in the finally block whether or not loading succeeds.
            m_TypeMappings = CreateTypeMappings();
            m_DefaultIntervalMappings = CreateDefaultIntervalMappings();
            bool failed = false;
            
            try
            {
                // The callback receives the opened stream. A null stream means the file could not
                // be opened and is turned into an exception handled by the outer catch.
                FileAccessLock.PerformActionSafe(outputFile, fs =>
                {
                    if (fs is null)
                    {
                        throw new FileNotFoundException(string.Empty, FilePathHelpers.GetUserFriendlyPath(outputFile));
                    }
                    
                    // Buffers
                    List<string> columns = new List<string>();
                    // The column list and builder are reused for every line; GetColumns clears
                    // them before filling them.
                    StringBuilder stringBuffer = new StringBuilder(256);
                    
                    // Determine separator
                    List<string> earlySamples = new List<string>();
                    using var reader = new StreamReader(fs);
                    // Separator detection consumes up to five lines from the reader. They are kept
                    // in earlySamples and parsed first, so no line is lost.
                    if (!TryDetermineColumnSeparator(reader, earlySamples, out var columnSeparator))
                    {
                        // The line reported is the number of sample lines inspected before giving
                        // up.
                        EmitError(GT._("Unable to determine column separator, import file is malformed"), device,
                            earlySamples.Count);

                        failed = true;
                        return;
                    }

                    var wasThereFormatIssue = false;
                    int lineCounter = 0;
                    for (; lineCounter < earlySamples.Count; lineCounter++)
                    {
                        if (wasThereFormatIssue && lineCounter > 1)
                        {
                            EmitWarning(
                                $"{GT._("Failed to import line")} {FilePathHelpers.GetUserFriendlyPath(outputFile)}@{lineCounter}",
                                device, null);
                        }
                        wasThereFormatIssue = false;
                        // Line indexes are zero-based; warnings and the dialog's mappings both
                        // refer to them.
                        if (TryImportLine(earlySamples[lineCounter].AsSpan(), columnSeparator, outputFile, lineCounter, columns, stringBuffer, namespaceMap, out var prototype))
                        {
                            buffer.Add(prototype);
                        }
                        else
                        {
                            wasThereFormatIssue = true;
                        }
                    }
                    
                    // Read lines
                    while (!reader.EndOfStream)
                    {
                        if (wasThereFormatIssue && lineCounter > 1)
                        {
                            EmitWarning(
                                $"{GT._("Failed to import line")} {FilePathHelpers.GetUserFriendlyPath(outputFile)}@{lineCounter}",
                                device, null);
                        }
                        wasThereFormatIssue = false;
                        if (TryImportLine(reader.ReadLine().AsSpan(), columnSeparator, outputFile, lineCounter, columns, stringBuffer, namespaceMap, out var prototype))
                        {
                            buffer.Add(prototype);
                        }
                        else
                        {
                            wasThereFormatIssue = true;
                        }
                        // The counter advances after each parse, so the sample lines and the
                        // streamed lines share one continuous numbering.
                        lineCounter++;
                    }
                },
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    GT._("Error during import of IEC104 device"),
                    (option, e) =>
                    {
                        // Exceptions from the file action are rethrown only when the handler is
                        // asked to throw. They then reach the catch below, which posts a
                        // notification and marks the load as failed.
                        if (option == ExceptionHandlingOption.Throw)
                        {
                            e.ThrowPreserved();
                        }
                    });
            }
            catch (Exception exc)
            {
                // The notification is posted rather than sent, so the task thread does not wait
                // for the user to dismiss it.
                GlobalContext.UIContext.Post(_ =>
                {
                    DialogLogicExtension.Show(new NotificationDialog(exc.Message, null, null), GT._("Import of IEC 104 device from file failed"), null, null);
                }, null);
                
                failed = true;
            }
            finally
            {
                m_TypeMappings = null;
                m_DefaultIntervalMappings = null;
            }

            if (failed)
            {
                return false;
            }
            
            prototypes = buffer.ToArray();
            return true;
        }

        /// <summary>
        /// Accepts both the enum identifier and its localized text for each ASDU type. Assigning
        /// through the indexer means a localized text equal to an existing key overwrites it
        /// instead of throwing.
        /// </summary>
        private static Dictionary<string, Iec104ASDUType> CreateTypeMappings()
        {
            var mappings = new Dictionary<string, Iec104ASDUType>();
            foreach (Iec104ASDUType type in Enum.GetValues(typeof(Iec104ASDUType)))
            {
                mappings[type.ToString()] = type;
                mappings[type.GetLocalized()] = type;
            }

            return mappings;
        }

        /// <summary>
        /// Same two-key scheme, for the default interval column.
        /// </summary>
        private static Dictionary<string, Iec104IntervalType> CreateDefaultIntervalMappings()
        {
            var mappings = new Dictionary<string, Iec104IntervalType>();
            foreach (Iec104IntervalType type in Enum.GetValues(typeof(Iec104IntervalType)))
            {
                mappings[type.ToString()] = type;
                mappings[type.GetLocalized()] = type;
            }

            return mappings;
        }

        /// <summary>
        /// Needs at least 19 columns and a first cell that parses as an unsigned address; otherwise
        /// it returns false. Column order: address, type, mapped variable name/type/retain, group,
        /// spontaneous, timestamp variable trio, comm-error variable trio, flags variable trio,
        /// threshold, default interval, note. Bad values inside an accepted line become warnings.
        /// </summary>
        private static bool TryImportLine(ReadOnlySpan<char> line, char columnSeparator, FileInfo file, int lineIndex, List<string> columns, StringBuilder stringBuffer, Dictionary<IIdentifier, LibraryElement> namespaceMap, out Iec104Prototype prototype)
        {
            prototype = default;
            GetColumns(line, columnSeparator, columns, stringBuffer);

            if (columns.Count > 18)
            {
                prototype.Warnings = new List<string>();
                prototype.Line = lineIndex;
                if (uint.TryParse(columns[0], out var address))
                {
                    prototype.Address = address;
                    // An unknown type falls back to Undefined, and every later type-dependent
                    // column is judged against that fallback.
                    if (!m_TypeMappings.TryGetValue(columns[1], out var type))
                    {
                        type = Iec104ASDUType.Undefined;
                        prototype.Warnings.Add(WarnInvalidValue(columns[1], file, lineIndex, Iec608705104DataPointParameters.TypeProperty));
                    }
                    prototype.Type = type;

                    if (!TryParseVariableReference(columns[2], columns[3], stringBuffer, namespaceMap, 
                            out prototype.MappedVariable))
                    {
                        prototype.Warnings.Add(WarnInvalidValue(columns[2], file, lineIndex, Iec608705104DataPointParameters.MappedVariableProperty));
                    }
                    // Only text that bool.TryParse accepts as true, such as "True" in any letter
                    // case, sets retain; anything else, including "-", gives false.
                    prototype.MappedVariable.Retain = bool.TryParse(columns[4], out var retainFlag) && retainFlag;

                    // ReadState is kept only for a "-" cell. A failed Enum.TryParse resets group
                    // to the enum's default value, which is then passed on to ResolveGroupType.
                    var group = Iec104ASDUReason.ReadState;
                    if (columns[5] != MissingValue && !Enum.TryParse(columns[5], out group))
                    {
                        prototype.Warnings.Add(WarnInvalidValue(columns[5], file, lineIndex, Iec608705104DataPointParameters.GroupProperty));
                    }
                    // ResolveGroupType may replace the group with one suited to the type. Any
                    // change is logged as a truncation showing the original cell and the resulting
                    // group.
                    prototype.Group = Iec104Helpers.ResolveGroupType(type, group);
                    if (prototype.Group != group)
                    {
                        prototype.Warnings.Add(FormatMessage(SH.Format(GT._("truncated '{0}' -> '{1}'"), columns[5], prototype.Group.GetLocalized()), file, lineIndex, Iec608705104DataPointParameters.GroupProperty));
                    }

                    // The spontaneous flag is honoured only for types that support it; for all
                    // other types it stays false regardless of the cell.
                    prototype.IsSpontatenous = Iec104Helpers.IsSpontaneousType(type) &&
                                               (bool.TryParse(columns[6], out var isSpontaneousFlag) && isSpontaneousFlag);

                    // Each optional variable trio is read only when the type uses that variable.
                    // Otherwise the slot keeps its default and those cells are ignored.
                    if (Iec104Helpers.IsTimeType(type))
                    {
                        if (!TryParseVariableReference(columns[7], columns[8], stringBuffer, namespaceMap, out prototype.TimestampVariable))
                        {
                            prototype.Warnings.Add(WarnInvalidValue(columns[7], file, lineIndex, Iec608705104DataPointParameters.TimestampVariableProperty));
                        }
                        
                        prototype.TimestampVariable.Retain = bool.TryParse(columns[9], out retainFlag) &&
                                                             retainFlag;
                    }

                    if (Iec104Helpers.IsCommErrorType(type))
                    {
                        if (!TryParseVariableReference(columns[10], columns[11], stringBuffer, namespaceMap, out prototype.CommErrorVariable))
                        {
                            prototype.Warnings.Add(WarnInvalidValue(columns[10], file, lineIndex, Iec608705104DataPointParameters.CommErrorVariableProperty));
                        }
                        
                        prototype.CommErrorVariable.Retain = bool.TryParse(columns[12], out retainFlag) &&
                                                             retainFlag;
                    }

                    if (Iec104Helpers.IsFlagsVariableType(type))
                    {
                        if (!TryParseVariableReference(columns[13], columns[14], stringBuffer, namespaceMap, out prototype.FlagsVariable))
                        {
                            prototype.Warnings.Add(WarnInvalidValue(columns[13], file, lineIndex, Iec608705104DataPointParameters.FlagsVariableProperty));
                        }

                        prototype.FlagsVariable.Retain = bool.TryParse(columns[15], out retainFlag) &&
                                                         retainFlag;
                    }

                    // Example: "1,5" becomes 1.5, because commas are turned into dots and the text
                    // is parsed with the invariant culture. If TruncateThreshold changes the value
                    // for this type, a truncation warning records both values. "-" yields 0 with
                    // no warning; empty or unparsable text warns and leaves the threshold unset.
                    if (Iec104Helpers.IsThresholdType(type))
                    {
                        if (TryParseThresholdString(columns[16], type, out var safeValue, out var rawValue))
                        {
                            if (safeValue != rawValue)
                            {
                                prototype.Warnings.Add(FormatMessage(
                                    SH.Format(GT._("truncated '{0}' -> '{1}'"), columns[16], safeValue.ToString()), file,
                                    lineIndex,
                                    Iec608705104DataPointParameters.ThresholdProperty));
                            }
                            prototype.Threshold = safeValue;
                        }
                        else
                        {
                            prototype.Warnings.Add(WarnInvalidValue(columns[16], file, lineIndex, Iec608705104DataPointParameters.ThresholdProperty));
                        }
                    }

                    if (Iec104Helpers.IsIntervalType(type))
                    {
                        // An unknown interval name falls back to Undefined and adds a warning.
                        if (!m_DefaultIntervalMappings.TryGetValue(columns[17], out var interval))
                        {
                            interval = Iec104IntervalType.Undefined;
                            prototype.Warnings.Add(WarnInvalidValue(columns[17], file, lineIndex,
                                Iec608705104DataPointParameters.DefaultIntervalProperty));
                        }

                        prototype.DefaultInterval = interval;
                    }

                    // Empty or "-" leaves the note unset.
                    if (!string.IsNullOrEmpty(columns[18]) && columns[18] != MissingValue)
                    {
                        prototype.Note = columns[18];
                    }

                    return true;
                }
            }
            return false;
        }

        private static string WarnInvalidValue(string value, FileInfo file, int lineCounter,
            PropertyDefinitionBase property)
        {
            return FormatMessage(SH.Format(GT._("unsupported value '{0}'"), value), file, lineCounter, property);
        }

        private static string FormatMessage(string message, FileInfo file, int lineCounter,
            PropertyDefinitionBase property)
        {
            return $"{property.GetMetadataDisplayName()}: {message} {FilePathHelpers.GetUserFriendlyPath(file)}@{lineCounter}";
        }

        /// <summary>
        /// With a data point, the entry lists both device and point and sets the point's warning
        /// flag; without one, it lists only the device. Line and column are 0 because the file
        /// position, when known, is already part of the message text.
        /// </summary>
        private static void EmitWarning(string text, Item device, Item datapoint)
        {
            var entryContent = new CommonTraceEntryContent()
            {
                Category = LogCategory,
                Item = device
            };
            if (datapoint is not null)
            {
                DataPointProperties.HasWarningProperty.Set(datapoint, true);
                entryContent.SubItems = new[] { device, datapoint };
            }
            else
            {
                entryContent.SubItems = new[] { device };
            }
            entryContent.Message = text;
            entryContent.Line = 0;
            entryContent.Column = 0;
            CommonTaskHelpers.EmitWarning(entryContent, SharkIdeInfTraceTags.ValidationEngine);
        }
        
        /// <summary>
        /// The line is stored as given. Callers pass -1 when no file line applies, and the sample
        /// count when separator detection fails.
        /// </summary>
        private static void EmitError(string text, Item device, int line)
        {
            var entryContent = new CommonTraceEntryContent()
            {
                Category = LogCategory,
                Item = device,
                SubItems = new[] { device }
            };
            entryContent.Message = text;
            entryContent.Line = line;
            entryContent.Column = 0;
            CommonTaskHelpers.EmitError(entryContent, SharkIdeInfTraceTags.ValidationEngine);
        }

        /// <summary>
        /// Reads up to five lines into earlySamples. From the first line that starts with a digit,
        /// it takes the first non-digit character as the separator; for example, "1024;..." gives
        /// ';'. Lines not starting with a digit, or made only of digits, are skipped. The default
        /// char doubles as "not found", so the result is false when no candidate appears.
        /// </summary>
        public static bool TryDetermineColumnSeparator(StreamReader reader, List<string> earlySamples,
            out char columnSeparator)
        {
            columnSeparator = default;
            while (earlySamples.Count < 5 && !reader.EndOfStream)
            {
                var sample = reader.ReadLine();
                earlySamples.Add(sample);
                
                if (!string.IsNullOrEmpty(sample) && sample[0] >= '0' && sample[0] <= '9')
                {
                    int i = 1;
                    for (; i < sample.Length; i++)
                    {
                        if (sample[i] is < '0' or > '9')
                        {
                            break;
                        }
                    }

                    if (i < sample.Length)
                    {
                        columnSeparator = sample[i];
                        break;
                    }
                }
            }

            return columnSeparator != default;
        }

        public static void GetColumns(ReadOnlySpan<char> line, char separator, List<string> columns, StringBuilder columnBuffer)
        {
            columns.Clear();
            if (line.IsEmpty)
            {
                return;
            }
            columnBuffer.Clear();
            for (int i = 0; i < line.Length; )
            {
                bool isInQuot = false;
                // Only a quote at the very start of a cell turns quoting on.
                if (line[i] == '\"')
                {
                    i++;
                    isInQuot = true;
                }
                while (i < line.Length)
                {
                    // Inside quoting, a quote ends the quoted part unless it is immediately
                    // followed by another quote, which is kept as text. A quote outside quoting is
                    // dropped.
                    if (line[i] == '\"')
                    {
                        i++;
                        if (isInQuot)
                        {
                            isInQuot = i < line.Length && line[i] == '\"';
                        }
                        if (isInQuot)
                        {
                            columnBuffer.Append(line[i++]);
                        }
                    }
                    else if (line[i] == separator && !isInQuot)
                    {
                        i++;
                        break; // This means end of the column
                    }
                    else
                    {
                        columnBuffer.Append(line[i++]);
                    }
                }
                columns.Add(columnBuffer.ToString());
                columnBuffer.Clear();
            }

            // The loop ends after consuming a trailing separator without starting a new cell, so
            // the empty last column is added here to keep column positions intact.
            if (line[line.Length - 1] == separator)
            {
                columns.Add(string.Empty);
            }
        }

        /// <summary>
        /// rawValue is the parsed number and safeValue its type-limited form. "-" succeeds with
        /// both set to 0, while empty or unparsable text fails.
        /// </summary>
        private static bool TryParseThresholdString(string value, Iec104ASDUType type, out float safeValue,
            out float rawValue)
        {
            if (string.IsNullOrEmpty(value) || value == MissingValue ||
                !float.TryParse(value.Replace(',', '.'), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out rawValue))
            {
                rawValue = safeValue = default;
                return value == MissingValue;
            }
            
            safeValue = Iec104Helpers.TruncateThreshold(type, rawValue);

            return true;
        }

        /// <summary>
        /// Empty or "-" yields a default variable slot and success. Otherwise the raw name and type
        /// column are recorded, and Reference is set only if the name resolves to a variable model;
        /// a name that does not resolve still counts as success here.
        /// </summary>
        private static bool TryParseVariableReference(string fullName, string type, StringBuilder buffer,
            Dictionary<IIdentifier, LibraryElement> namespaceMap, out VariablePrototype prototype)
        {
            prototype = default;
            
            // Handle empty or missing variable reference
            if (string.IsNullOrEmpty(fullName) || fullName == MissingValue)
            {
                return true;
            }

            prototype.TypeString = type;
            prototype.RawInput = fullName;

            // Try to resolve the variable model
            if (TryResolveVariableModel(fullName, namespaceMap, buffer, out var fullPath, out var model))
            {
                prototype.Reference = model.GetRef();
            }

            return true;
        }

        /// <summary>
        /// Maps full-name identifiers to every namespace and program reachable from each module's
        /// default namespace. TryResolveVariableModel uses this map to recognise qualified
        /// prefixes.
        /// </summary>
        public static Dictionary<IIdentifier, LibraryElement> CreateNamespaceMap()
        {
            var namespaces = new Dictionary<IIdentifier, LibraryElement>();
            foreach (Library library in TypeManager.Current.Modules)
            {
                RegisterNamespaces(namespaces, library.DefaultNamespace);
            }

            return namespaces;
        }

        /// <summary>
        /// Breadth-first walk that descends only into Namespace and Program children. The default
        /// namespace itself is not registered, but its children are. When two elements share a full
        /// name, the first one reached keeps the entry.
        /// </summary>
        private static void RegisterNamespaces(Dictionary<IIdentifier, LibraryElement> namespaces, Namespace root)
        {
            var processingQueue = new Queue<LibraryElement>();
            processingQueue.Enqueue(root);

            while (processingQueue.Count > 0)
            {
                var current = processingQueue.Dequeue();

                // Default namespace is just a fancy container that shouldn't add more to the namespace
                if (current is not Namespace { IsDefault: true })
                {
                    if (!namespaces.ContainsKey(current.FullNameIdentifier))
                    {
                        namespaces.Add(current.FullNameIdentifier, current);
                    }
                }

                for (int i = 0; i < current.Children.Count; i++)
                {
                    if (current.Children[i] is Namespace or Program)
                    {
                        processingQueue.Enqueue(current.Children[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Tries the whole name as a global first. For a compound name it then tries, in order: a
        /// namespace-qualified global with the rest as a field path, the first identifier as a
        /// global with a field path, and the first two segments as a global with a field path. It
        /// returns false if the text does not parse or nothing matches.
        /// </summary>
        public static bool TryResolveVariableModel(string fullName,
            Dictionary<IIdentifier, LibraryElement> namespaceMap, StringBuilder buffer,
            out IIdentifier fullPathIdentifier,
            out VariableModel result)
        {
            result = null;
            
            // Try parsing the identifier from string
            if (!IdentifierHelpers.TryParse(fullName, out fullPathIdentifier))
            {
                return false;
            }
            
            // Try parsing the identifier as global and/or field reference
            result = VariableManager.Current.Get((Item)null, fullPathIdentifier);
            if (result is not null)
            {
                return true;
            }
            
            if (fullPathIdentifier is ICompoundIdentifier assumedCompound && assumedCompound.Compounds.Length > 1)
            {
                var compounds = assumedCompound.Compounds;
                // A compound name must start with an identifier followed by an operator; anything
                // else is rejected.
                if (!(compounds[0] is IIdentifier && compounds[1] is ICompoundOperator))
                {
                    return false;
                }

                LibraryElement currentIdentifierScope = null;
                int identifierTarget = 0;
                
                // Try searching for namespace
                var identifierBuffer = ((IIdentifier)compounds[identifierTarget]).AsCompound();
                // Trace for NS.Var.Field, whose compounds are [NS, ., Var, ., Field]. NS is in the
                // map, so the buffer grows to NS.Var and identifierTarget becomes 3. If NS.Var is
                // not itself a namespace, the loop ends; NS.Var is then looked up as a global and
                // the compounds from index 3 are searched as a field.
                while (namespaceMap.TryGetValue(identifierBuffer, out var identifierScope))
                {
                    currentIdentifierScope = identifierScope;
                    // Growing the prefix requires an operator and an identifier next, plus at
                    // least one more compound after them. Otherwise the buffer is cleared, so the
                    // namespace step is skipped and the fallbacks below decide.
                    if (compounds.Length <= identifierTarget + 3 ||
                        !(compounds[identifierTarget + 1] is PointCompoundOperator &&
                          compounds[identifierTarget + 2] is IIdentifier))
                    {
                        identifierBuffer = null;
                        break;
                    }

                    // Grab namespace and try extend
                    identifierBuffer = CasePreservingCompoundIdentifier.Create(compounds.Take(identifierTarget + 3));
                    identifierTarget += 3;
                }

                IdentifierHelpers.Tokenizer tokens = default;
                // Runs only when at least one prefix was found in the map and the loop stopped on
                // a candidate global name.
                if (identifierBuffer is not null && currentIdentifierScope is not null)
                {
                    // Try to find global
                    result = VariableManager.Current.Get((Item)null, identifierBuffer);
                    if (result is not null)
                    {
                        tokens.Reset(IdentifierHelpers.Peek(compounds.AsSpan(identifierTarget), IdentifierRenderType.Value, false), true);
                        
                        // Check if this is a referenced field of the global variable
                        result = VariableManager.Current.SearchForField(ref tokens, result);
                        if (result is not null)
                        {
                            return true;
                        }
                    }
                }

                // Try resolving this as a field reference
                result = VariableManager.Current.Get((Item)null, (IIdentifier)compounds[0]);
                // Fallback for a global followed directly by a field path, such as Var.Field where
                // Var is a global.
                if (result is not null)
                {
                    tokens.Reset(IdentifierHelpers.Peek(compounds.AsSpan(1), IdentifierRenderType.Value, false), true);
                    
                    // Check if this is a referenced field of the global variable
                    result = VariableManager.Current.SearchForField(ref tokens, result);
                    if (result is not null)
                    {
                        return true;
                    }
                }
                
                // Final fallback treats the first two segments as the global's name, regardless of
                // the namespace map, and the rest as a field path.
                if (compounds.Length >= 3 && compounds[1] is PointCompoundOperator && compounds[2] is IIdentifier)
                {
                    // Try to find global
                    var badFull = CasePreservingCompoundIdentifier.Create(compounds.Take(3));
                    result = VariableManager.Current.Get((Item)null, badFull);
                    if (result is not null)
                    {
                        tokens.Reset(IdentifierHelpers.Peek(compounds.AsSpan(3), IdentifierRenderType.Value, false), true);

                        // Check if this is a referenced field of the global variable
                        result = VariableManager.Current.SearchForField(ref tokens, result);
                        if (result is not null)
                        {
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }
    }
}
