#region Using Directives

using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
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
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Modbus.TableImportExport;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.Dialog.ImportModbusTable;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    ///     issue 27: the import's declaration of new global variables, through the refactor engine 283 (its
    ///     RefactorManager and chunks). 283 doesn't build yet (issue 31), so this file is left out of 424's build
    ///     (Compile Remove in the project) and the import reports new variables undeclared; with 283 built and
    ///     referenced it goes back in as it is (it needs AppCore's EmptyUndoItem too, which 332 also uses).
    /// </summary>
    public static partial class ImportModbusTableTask
    {
        static partial void DeclareNewVariables(ImportModbusTableArgs args, ImportModbusTableEditorResult dialogResult,
            ItemReference defaultModuleReference, ref bool declared)
        {
            var module = defaultModuleReference.Element;
            List<RefactorChunk>? chunks = new();

            if (dialogResult is {NewVariables.Count: > 0})
            {
                foreach (var newVariable in dialogResult.NewVariables)
                {
                    chunks.Add(new VariableRefactorChunk
                    {
                        FullName = newVariable.Key,
                        Type = (DeferredReference) newVariable.Value.TypeReference,
                        Persistency = newVariable.Value.Retain
                            ? Variable.Persistency.Retain
                            : Variable.Persistency.NonRetain
                    });
                }

                // The undo item asks for a full recompile on both undo and redo, so code that
                // depends on the new globals matches the restored state.
                var context = args.Device.GetContext();

                var undoManager = context.UndoManager;
                if (undoManager != null)
                {
                    if (context is IUndoTransactionDocumentContext undoTransactionDocumentContext)
                    {
                        undoTransactionDocumentContext.TransactionTreatment();
                    }

                    UndoItem item = new DelegatedUndoItem(DoUndoRedo, DoUndoRedo);
                    undoManager.AddUndoItem(item);

                    // recompile the project to resolve undo redo issues
                    void DoUndoRedo()
                    {
                        RecompilationManager.Current.IssueRecompile(
                            GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Item>(), TimeSpan.Zero);
                    }
                }

                // The undo link stays active only while the refactor runs. If the "imported" code
                // unit is created during this time, it is hooked when the item-added event
                // arrives.
                using (LinkToCodeUnitUndoRedo(module))
                {
                    // The captured contexts are owned by the refactor callback once it runs. If
                    // the callback never runs, clearContext stays true and they are released below
                    // instead.
                    var contexts = RALROVO.ApplicationModel.ActivityContext.CaptureSupporting(RALROVO.ApplicationModel.ActivityContext.Current);
                    bool clearContext = true;
                    using var mre = new ManualResetEventSlim();
                    // This is an async lambda, so SendInContext may return at the first await. mre
                    // waits until the refactor task has been queued or has failed.
                    GlobalContext.UIContext.SendInContext(async _ =>
                    {
                        try
                        {
                            await RefactorManager.AddRefactorTaskAsync(new RefactorManagerData(() =>
                            {
                                using (ActivityContext.MakeCurrent(contexts))
                                using (contexts.ToDisposable())
                                {
                                    clearContext = false;
                                    return new[]
                                    {
                                        new ProjectRefactorChunk
                                        {
                                            Original = defaultModuleReference,
                                            Children =
                                            {
                                                new CodeUnitRefactorChunk
                                                {
                                                    // The new variables go into a code unit named
                                                    // "Globals/imported" in the default module.
                                                    // LinkToCodeUnitUndoRedo looks for the name
                                                    // "imported", so these names must stay in step.
                                                    Id = "create.global",
                                                    FullName = "Globals/imported",
                                                    Kind = CodeUnitKind.Scl,
                                                    ImplementationLanguage = "st",
                                                    Children = chunks
                                                }
                                            }
                                        }
                                    };
                                }
                            }, null));

                            mre.Set();
                        }
                        // must handle exception as they will be otherwise lost
                        catch (Exception)
                        {
                            mre.Set();
                        }
                        // clear context only if it is needed indicated by @clearContext
                    });

                    mre.Wait();

                    if (clearContext)
                    {
                        // make sure to release any captured contexts.
                        contexts.ToDisposable().Dispose();
                    }
                }
                declared = true;
            }
        }

        /// <summary>
        ///     Registers the necessary undoredo events for generation, compilation and refactoring.
        /// </summary>
        /// <param name="defaultModule">The default module which is searched for dedicated code unit</param>
        /// <returns>Undoredo resource which keeps the linked events alive</returns>
        private static IDisposable LinkToCodeUnitUndoRedo(Item defaultModule)
        {
            // If the code unit already exists, it is linked now and nothing needs disposing.
            // Otherwise a subscription waits for it to be added, and disposing it ends the wait.
            var codeUnit = defaultModule.Descendants()
                .FirstOrDefault(i => i is Item item && item.TypeId == "codeunit" &&
                                     item.GetName() == "imported") as Item;

            if (codeUnit != null)
            {
                LinkUndoRedo(codeUnit);
                return DefaultDisposable.Instance;
            }

            return SolutionEvents.ItemAddedEvent.Subscribe(item =>
            {
                if (item.TypeId == "codeunit" && item.GetName() == "imported")
                {
                    LinkUndoRedo(item);
                }
            }, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.PublisherThread, null);
        }

        /// <summary>
        /// Each undo manager gets an empty undo step, so the refactor changes land in their own
        /// transaction in every affected document.
        /// </summary>
        private static void LinkUndoRedo(Item codeUnit)
        {
            var document = codeUnit.GetDocument();
            if (document is IDocumentContextAware documentContextAware)
            {
                IDocumentContext? context = documentContextAware.Context;
                if (context != null)
                {
                    var undoManager = context.UndoManager;
                    if (context is IUndoTransactionDocumentContext undoTransactionDocumentContext)
                    {
                        undoTransactionDocumentContext.TransactionTreatment();
                    }

                    undoManager.AddUndoItem(new EmptyUndoItem());
                }
            }

            var dataPointContext = codeUnit.GetContext();
            if (dataPointContext != null)
            {
                // The getter is read only for its effect. The value is not used.
                _ = dataPointContext.UndoManager;
                if (dataPointContext is IUndoTransactionDocumentContext undoTransactionDocumentContext)
                {
                    undoTransactionDocumentContext.TransactionTreatment();
                }
            }
        }
    }
}
