/*
 * Builds undo and redo items for property edits made in variable tree views, and finds the
 * document context those items belong to. Targets are never captured directly. ToWeak turns each
 * one into a deferred reference (model items, library elements, metadata) or a plain
 * WeakReference, and each undo or redo resolves it again and does nothing if it is gone. The
 * context comes from an override pushed through the activity context, or else from the active
 * VariableTreeViewUndoDocument.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.UndoRedo;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.Diagnostics;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    public static partial class VariableBrowserUndoHelpers
    {
        static VariableBrowserUndoHelpers()
        {
        }

        private static object ToWeak<TTarget>(TTarget target)
            where TTarget : class
        {
            if (target == null)
                ThrowNullTarget();

            // The first matching case wins, so a target that matches more than one type gets the
            // reference kind of the earlier case.
            switch (target)
            {
                case VariableModel variableModel:
                    return variableModel.GetRef();
                case LibraryElement libEl:
                    return libEl.GetRef();
                case Item item:
                    return item.GetRef();
                case Metadata metadata:
                    // Metadata is referenced through its Target, not through the metadata object
                    // itself.
                    return MetadataReference.Create(metadata.Target);
                default:
                    // A plain weak reference does not keep the target alive; once it is collected,
                    // the undo and redo actions return without doing anything.
                    return new WeakReference<TTarget>(target);
            }
        }

        private static void ThrowNullTarget()
        {
            throw new ArgumentNullException();
        }

        public static VariableTreeViewUndoDocument GetActiveVariableBrowserDocument()
        {
            // Takes the first entry registered as "ActiveDocument" in the UI context lookup. The
            // result is null when there is none or when it is not a VariableTreeViewUndoDocument.
            return GlobalContext.LookupManager.UIContextLookup["ActiveDocument"].FirstOrDefault() as VariableTreeViewUndoDocument;
        }

        public static IDocumentContext GetActiveVariableBrowserContext()
        {
            var currCtx = VariableBrowserDocumentContextOverrideContext.Current;

            // An override set up through OverrideVariableBrowserContext takes precedence over the
            // active document.
            if ((currCtx?.DocumentContext) != null)
                return currCtx.DocumentContext;

            var activeDocument = GetActiveVariableBrowserDocument();

            // The result is null when there is no active document or when its context is not a
            // VariableTreeViewUndoContext.
            return (activeDocument?.Context) as VariableTreeViewUndoContext;
        }

        public static IDisposable OverrideVariableBrowserContext(IDocumentContext documentContext, bool reuseExisting = true)
        {
            var currCtx = VariableBrowserDocumentContextOverrideContext.Current;
            
            // With reuseExisting false, a nested override is refused instead of silently reusing
            // the outer one.
            if (!reuseExisting && currCtx != null)
                throw new ApplicationException("Another context is already present");

            // If an override is already current, it is returned as is and the documentContext
            // argument is ignored; otherwise a new override is created for the caller to dispose.
            return currCtx ?? new VariableBrowserDocumentContextOverrideContext(documentContext);
        }

        public static void SetPropertyWithUndoRedoAction(PropertyDefinitionBase prop, object obj, object value, IDocumentContext context, bool useTransactionTreatment = true)
        {
            var targets = SimplePropertyGrid.UnwrapTarget(obj);
            // A null or empty unwrap result means there is no target, so neither undo items nor
            // values are written.
            if (targets == null || targets.Length == 0)
                return;

            // Without a context or an undo manager the value is still set, but nothing is recorded
            // for undo.
            if (context != null)
            {
                var undoManager = context.UndoManager;

                if (undoManager != null)
                {
                    // Transaction treatment runs once, before any undo item is added, and only
                    // when the caller asks for it and the context supports it.
                    if (useTransactionTreatment && context is IUndoTransactionDocumentContext documentContext)
                        documentContext.TransactionTreatment();

                    // Undo items must be created before the values are set below, because
                    // CreateWeakUndoItem reads the old value with prop.Get. Setting first would
                    // record the new value as the old one.
                    foreach (var target in targets)
                        undoManager.AddUndoItem(CreateWeakUndoItem(prop, target, value));
                }
            }

            // Each unwrapped target receives the same value and has its own undo item.
            foreach (var target in targets)
                prop.Set(target, value);
        }

        public static DelegatedUndoItem CreateWeakUndoItem<TTarget>(TTarget target, Action<TTarget> undo, Action<TTarget> redo)
            where TTarget : class
        {
            object weakTargetRef = ToWeak(target);

            // The default case of ToWeak returns WeakReference<TTarget> with this same TTarget, so
            // that is what this check matches. Every other result is cast to IDeferredReference.
            if (weakTargetRef is WeakReference<TTarget> wRef)
                return CreateDeferredUndoItemActionInternal(wRef, undo, redo);
            else
                return CreateDeferredUndoItemActionInternal((IDeferredReference)weakTargetRef, undo, redo);
        }

        public static DelegatedUndoItem CreateWeakUndoItem(PropertyDefinitionBase prop, object target, object value)
        {
            // We need to record the old value to allow the undo item to work properly.
            object oldValue = prop.Get(target);

            // The closures capture oldValue and value. For example, when changing 5 to 10, undo
            // sets 5 and redo sets 10 on whatever target the reference resolves to.
            Action<object> doUndo = x => prop.Set(x, oldValue);
            Action<object> doRedo = x => prop.Set(x, value);

            return CreateWeakUndoItem<object>(target, doUndo, doRedo);
        }

        // Undo item is created only if the new property value differs from the current one.
        public static bool TryCreateWeakUndoItem(PropertyDefinitionBase prop, object target, object value, out DelegatedUndoItem undoItem)
        {
            undoItem = null;

            // We need to record the old value to allow the undo item to work properly.
            object oldValue = prop.Get(target);

            // object.Equals also covers null and boxed values; for instance, a boxed 3 against a
            // boxed 3 yields no undo item and false.
            if (object.Equals(oldValue, value))
                return false;

            Action<object> doUndo = x => prop.Set(x, oldValue);
            Action<object> doRedo = x => prop.Set(x, value);

            undoItem = CreateWeakUndoItem<object>(target, doUndo, doRedo);
            return true;
        }

        /// <summary>
        /// Builds an undo item over a deferred reference; each action resolves the target at the
        /// moment it runs.
        /// </summary>
        private static DelegatedUndoItem CreateDeferredUndoItemActionInternal<TTarget>(IDeferredReference targetRef, Action<TTarget> doUndo, Action<TTarget> doRedo)
            where TTarget : class
        {
            if (targetRef == null)
                throw new ArgumentNullException(nameof(targetRef));

            Action undoAction = () =>
            {
                TTarget target;
                // An unresolvable or wrongly typed target makes undo return quietly instead of
                // throwing.
                if (!TryGetDeferredTarget(targetRef, out target))
                    return;

                doUndo(target);
            };

            Action redoAction = () =>
            {
                TTarget target;
                if (!TryGetDeferredTarget(targetRef, out target))
                    return;

                doRedo(target);
            };

            return new DelegatedUndoItem(undoAction, redoAction);
        }

        /// <summary>
        /// Same as the overload above, but resolves through a plain WeakReference, which succeeds
        /// only while the target has not been collected.
        /// </summary>
        private static DelegatedUndoItem CreateDeferredUndoItemActionInternal<TTarget>(WeakReference<TTarget> targetRef, Action<TTarget> doUndo, Action<TTarget> doRedo)
            where TTarget : class
        {
            if (targetRef == null)
                throw new ArgumentNullException(nameof(targetRef));

            Action undoAction = () =>
            {
                TTarget target;
                if (!targetRef.TryGetTarget(out target))
                    return;

                doUndo(target);
            };

            Action redoAction = () =>
            {
                TTarget target;
                if (!targetRef.TryGetTarget(out target))
                    return;

                doRedo(target);
            };

            return new DelegatedUndoItem(undoAction, redoAction);
        }

        /// <summary>
        /// Weak deferred references are tried with TryGetTarget; any other kind must already be
        /// resolved before its Element is read.
        /// </summary>
        private static bool TryGetDeferredTarget<TTarget>(IDeferredReference targetReference, out TTarget target)
            where TTarget : class
        {
            target = default(TTarget);
            object rawTarget = null;
            if (targetReference is IDeferredReferenceWeak wRef)
            {
                if (!wRef.TryGetTarget(out rawTarget))
                    return false;
            }
            else
            {
                if (!targetReference.IsResolved)
                    return false;
                rawTarget = targetReference.Element;
            }

            // The as-cast makes a target of the wrong type count as unavailable, the same as a
            // missing one.
            target = rawTarget as TTarget;
            return target != null;
        }


        /// <summary>
        /// An activity context that carries a document context, so that code running inside it uses
        /// that context instead of the active document's.
        /// </summary>
        private class VariableBrowserDocumentContextOverrideContext : ActivityContextBase
        {
            private IDocumentContext m_DocumentContext;
            public IDocumentContext DocumentContext
            {
                get
                {
                    return m_DocumentContext;
                }
            }

            public override bool ExtendsLifetime
            {
                get
                {
                    // Returns false, so this override does not extend the lifetime that
                    // ExtendsLifetime governs.
                    return false;
                }
            }

            public VariableBrowserDocumentContextOverrideContext(IDocumentContext documentContext)
            {
                m_DocumentContext = documentContext;
            }

            /// <summary>
            /// Nothing of its own to release; the document context it holds is not disposed here.
            /// </summary>
            protected override void DisposeCore()
            {
            }

            public static VariableBrowserDocumentContextOverrideContext Current
            {
                get
                {
                    // Gets the current override of this exact type from the activity context, or
                    // null when none is active.
                    return RALROVO.ApplicationModel.ActivityContext.GetCurrent<VariableBrowserDocumentContextOverrideContext>();
                }
            }
        }
    }
}
