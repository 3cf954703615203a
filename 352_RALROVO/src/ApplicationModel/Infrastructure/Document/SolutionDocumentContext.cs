/*
 * Attaches undo and redo recording to a graph of document objects and groups the recorded items
 * into transactions. Adapt marks an object with this context, walks its reference-typed property
 * values, and hooks its property-change, collection-change and property-dictionary notifications,
 * so each later change adds a DelegatedUndoItem to the context's UndoManager. Before each item is
 * added, TransactionTreatment makes sure the current ChangeContext has pushed a transaction on
 * that manager and that its disposal pops them again. A linkage builder stored on the
 * ChangeContext collects the managers of the contexts touched within it. The static constructor
 * hooks the shared basic property repository once for all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;

using RALROVO.Core.Extensions;
using RALROVO.Core.Collections;
using RALROVO.ApplicationModel.Definitions.Meta.Model;
using static RALROVO.ApplicationModel.Definitions.BaseProperties;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Meta;
using RALROVO.ApplicationModel.Definitions.Meta.Types;
using UndoRedo = RALROVO.Core.UndoRedo;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// <para>
    /// Maintains undo\redo context for a physical document.
    /// </para>
    /// <para>
    /// Restriction: target object may not determine one document context and reside in another.
    /// If you must guard the target with an additional context you should create a wrapper.
    /// A possible quick solution could be using PropertyDictionary and storing it in another
    /// context.
    /// </para>
    /// </summary>
    public class SolutionDocumentContext : IDocumentContext, IUndoTransactionDocumentContext
    {
        public SolutionDocumentContext()
        {
        }

        /// <summary>
        /// Determines whether undo\redo is possible for this context.
        /// </summary>
        public bool AllowUndo
        {
            // Derived from the manager alone, so there is no separate flag to keep in sync.
            get { return m_Manager != null; }
            set
            {
                // Turning undo off throws away the whole undo history. Setting it to true creates
                // a manager only if none exists yet.
                if (AllowUndo && !value)
                {
                    // Clearing before dropping the manager discards every recorded item.
                    m_Manager.ClearUndoItems();
                    m_Manager = null;
                }
                else if (value && !AllowUndo)
                {
                    m_Manager = new UndoRedo.UndoManager();
                }
            }
        }

        /// <summary>
        /// Occurs whenever a specific property gets changed.
        /// </summary>
        public event Action<PropertyDefinitionBase, object, bool> ChangeOccured;

        /// <summary>
        /// Holds <see cref="UndoRedo.UndoManager"/> instance related to this context.
        /// </summary>
        public UndoRedo.UndoManager UndoManager
        {
            // Null while AllowUndo is false.
            get { return m_Manager; }
        }

        /// <summary>
        /// This context keeps no changelog.
        /// </summary>
        public IChangelog Changelog
        {
            get { return null; }
        }

        /// <summary>
        /// Adapt the target for being related to this context.
        /// </summary>
        public void AdaptDocumentPart(object part)
        {
            // Throws if part is a value type or already belongs to another context; adapting a
            // part that is already in this context does nothing.
            Adapt(this, part);
        }
        #region static methods
        /// <summary>
        /// Stored on a ChangeContext, it collects the undo managers of the contexts that pushed a
        /// transaction under it. It is disposed when a context's disposal handler empties that
        /// context's tracking list.
        /// </summary>
        private static readonly PropertyDefinitionBase<UndoRedo.UndoManager.Linkage.Builder> m_LinkageBuilderProperty =
            new SimplePropertyDefinition<UndoRedo.UndoManager.Linkage.Builder>("LinkageBuilderA18E049A-3008-4176-9984-E69D4A02604E", null, null, false, false, PropertyFlags.CategoryInternal);

        static SolutionDocumentContext()
        {
            // A type initializer runs once, so ItemChanged on the shared repository is subscribed
            // only once however many contexts exist.
            AdaptPropertyDictionary(PropertyDefinitionBase.BasicPropertyRepository);
        }

        /// <summary>
        /// Called after the context is set on the target and before its properties, collection and
        /// dictionary are adapted, so a subclass can install hooks on every adapted object.
        /// </summary>
        protected virtual void AdaptInstallCustomHooks(object target)
        {

        }

        protected void TransactionTreatment()
        {
            TransactionTreatment(this);
        }

        /// <summary>
        /// Explicit implementation forwarding to the protected method, which works on this
        /// instance.
        /// </summary>
        void IUndoTransactionDocumentContext.TransactionTreatment()
        {
            TransactionTreatment();
        }

        private static object Adapt(SolutionDocumentContext context, object target)
        {
            // A boxed value type would be a copy, so a context set on it would not reach the
            // caller's value. A null target fails here with NullReferenceException from GetType.
            if (target.GetType().IsValueType)
                throw new ArgumentException();
            if (context == null)
                throw new ArgumentException();

            // Returning early for this context makes adaptation idempotent; any other context
            // leads to InvalidOperationException.
            var lrt = DocumentContext.Get(target);
            if (lrt != null && lrt == context)
                return target;
            else if (lrt != null)
                throw new InvalidOperationException();

            // The context is set on the target before child property values are adapted, so a
            // cycle that leads back to the target stops at the check above.
            DocumentContext.Set(target, context);
            context.AdaptInstallCustomHooks(target);
            AdaptProperties(context, target);
            AdaptCollection(context, target);
            AdaptPropertyDictionary(context, target);
            return target;
        }

        private static void AdaptPropertyDictionary(PropertyDictionary dictionary)
        {
            // Fires for every property-dictionary change in the repository; read-only properties
            // are skipped before any context lookup.
            dictionary.ItemChanged += (sender, args) =>
            {
                if (args.Key.Property.IsReadonly)
                    return;

                var context = DocumentContext.Get(args.Key.Target);

                // A change whose key equals SuppressUndoRedoContext.CurrentTargetEvent is reported
                // but not recorded.
                var undoRedo = context.IsUndoRedoPossible() &&
                               !Object.Equals(SuppressUndoRedoContext.CurrentTargetEvent, args.Key);
                if (context is SolutionDocumentContext)
                {
                    // ChangeOccured is raised for every writable change, recorded or not, and the
                    // flag tells subscribers which.
                    var handler = ((SolutionDocumentContext)context).ChangeOccured;
                    if (handler != null)
                        handler(args.Key.Property, args.Key.Target, undoRedo);
                }

                if (undoRedo)
                {
                    // Called before AddUndoItem so the item lands inside the transaction pushed
                    // for the current ChangeContext.
                    TransactionTreatment(context);
                    context.UndoManager.AddUndoItem(new UndoRedo.DelegatedUndoItem(args.Key,
                        () =>
                        {
                            // Without a previous value the property is reset to UnsetValue.
                            // Example: a first assignment of 5 undoes to UnsetValue and redoes to
                            // 5.
                            if (args.PreviousValue.HasValue)
                                args.Key.Property.Set(args.Key.Target, args.PreviousValue.Value);
                            else
                                args.Key.Property.Set(args.Key.Target, PropertyDefinitionBase.UnsetValue);
                        },
                        () =>
                        {
                            if (args.NewValue.HasValue)
                                args.Key.Property.Set(args.Key.Target, args.NewValue.Value);
                            else
                                args.Key.Property.Set(args.Key.Target, PropertyDefinitionBase.UnsetValue);
                        }));
                }
            };
        }

        private static void AdaptPropertyDictionary(IDocumentContext context, object target)
        {
            // Only targets with a configuration backstore have a dictionary to hook.
            if (ConfigurationBackstore.IsDefinedFor(target))
            {
                AdaptPropertyDictionary(ConfigurationBackstore.Get(target));
            }
        }

        private static void TransactionTreatment(IDocumentContext context)
        {
            // Only SolutionDocumentContext tracks transactions, and nothing is done outside a
            // ChangeContext.
            var scontext = context as SolutionDocumentContext;
            if (scontext == null)
                return;

            var ccontext = ChangeContext.Current;
            if (ccontext == null)
                return;

            // ChangeContexts that have pushed a transaction on this context's manager, oldest
            // first; access is locked on the list itself.
            List<ChangeContext> track = scontext.m_ContextTracking;

            // Fast path without the lock: when the current ChangeContext is already the newest
            // tracked one, its transaction exists.
            if (track.LastOrDefault() != ccontext)
            {
                lock (track)
                {
                    // The first ChangeContext tracked for this context adds its manager to the
                    // linkage builder stored on that ChangeContext, creating the builder if none
                    // is stored yet.
                    if (track.Count == 0)
                    {
                        UndoRedo.UndoManager.Linkage.Builder linkage = m_LinkageBuilderProperty.Get(ccontext) ?? UndoRedo.UndoManager.Linkage.NewBuilder;
                        linkage.AddManager(scontext.UndoManager);
                        m_LinkageBuilderProperty.Set(ccontext, linkage);
                    }

                    // Each ChangeContext pushes one transaction and registers one disposal
                    // handler.
                    if (!track.Contains(ccontext))
                    {
                        track.Add(ccontext);
                        scontext.UndoManager.PushTransaction();
                        ccontext.ContextDisposed += _ =>
                        {
                            List<ChangeContext> track_ = scontext.m_ContextTracking;
                            int idx = -1, idxTrue = 0;
                            ChangeContext last = null;

                            lock (track_)
                            {
                                // Walks from the newest entry and removes entries whose
                                // m_ActivationCount is zero, stopping at the first one still
                                // active. Example: for [c1, c2, c3] with c2 still active, only c3
                                // goes, one transaction is popped and last is cleared.
                                idx = track_.Count - 1;
                                while (idx >= 0)
                                {
                                    last = track_[idx];
                                    if (track_[idx].m_ActivationCount > 0)
                                    {
                                        last = null;
                                        break;
                                    }

                                    track_.RemoveAt(idx);

                                    idx--;
                                    idxTrue++;
                                }
                            }

                            // Pops happen outside the lock, one per removed entry.
                            for (int i = 0; i < idxTrue; ++i)
                                scontext.UndoManager.PopTransaction();

                            // last is non-null only when the walk emptied a non-empty list; it is
                            // then the oldest entry, and its builder is disposed.
                            if (last != null)
                                m_LinkageBuilderProperty.Get(last).Dispose();
                        };
                    }
                }
            }
        }

        private static void AdaptProperties(SolutionDocumentContext context, object target)
        {
            // Type.GetProperties returns public properties, and their getters run here. Indexers,
            // value types and strings are skipped, and a value is adapted only if
            // IsUndoableAsValueFrom accepts it.
            foreach (var prop in target.GetType().GetProperties())
            {
                if (prop.GetIndexParameters().Length == 0 &&
                    !prop.PropertyType.IsValueType &&
                    !(prop.PropertyType == typeof(string)))
                {
                    var propValue = prop.GetValue(target, null);
                    if (propValue != null && propValue.IsUndoableAsValueFrom(prop))
                        Adapt(context, propValue);
                }
            }

            // Recording needs the value both before and after a change, so the target must raise
            // both notifications.
            if (!(target is INotifyPropertyChanged) ||
                !(target is INotifyPropertyChanging))
                return;

            // Shared by the two handlers below: PropertyChanging stores the property and its old
            // value, and the matching PropertyChanged reads them. Each Changing is therefore
            // expected to be followed by its own Changed before the next one.
            object value = null;
            bool undoRedo = false;
            System.Reflection.PropertyInfo pi = null;
            ((INotifyPropertyChanging)target).PropertyChanging += (x, args) =>
            {
                var xpi = x.GetType().GetProperty(args.PropertyName);
                // The old value is read only when the change may be recorded.
                undoRedo = CheckCanStoreUndoInfo(context, x, xpi);
                if (undoRedo)
                {
                    pi = xpi;
                    value = pi.GetValue(x, null);
                }
            };
            ((INotifyPropertyChanged)target).PropertyChanged += (x, args) =>
            {
                if (undoRedo)
                {
                    // Resetting the flag means a PropertyChanged without a recordable
                    // PropertyChanging records nothing.
                    undoRedo = false;
                    TransactionTreatment(context);

                    // Copies into locals so the undo and redo delegates keep this change's values
                    // after the shared variables are overwritten by later changes.
                    var _pi = pi;
                    var _value = value;
                    var _newValue = pi.GetValue(x, null);

                    // Assignments that leave the value equal record nothing.
                    if (!object.Equals(_value, _newValue))
                    {
                        context.UndoManager.AddUndoItem(new UndoRedo.DelegatedUndoItem(_pi, () =>
                        {
                            _pi.SetValue(x, _value, null);
                        }, () =>
                        {
                            _pi.SetValue(x, _newValue, null);
                        }));

                        // A newly assigned reference value is adapted so its own changes get
                        // recorded; Adapt returns at once if the value already belongs to this
                        // context.
                        if (_pi.PropertyType.IsClass &&
                            _pi.PropertyType != typeof(string) &&
                            _newValue != null &&
                            _newValue.IsUndoableAsValueFrom(_pi))
                            Adapt(context, _newValue);
                    }
                }
            };
        }

        private static void AdaptCollection(SolutionDocumentContext context, object target)
        {
            // The target is cast to IList, so only collections that implement IList are adapted.
            if (!(target is INotifyCollectionChanged) ||
                !(target is IList))
                return;

            INotifyCollectionChanged collection = (INotifyCollectionChanged)target;
            IList list = (IList)target;

            // Recomputed for each event.
            bool undoRedo = false;

            collection.CollectionChanged += (x, args) =>
            {
                // Add, Remove, Replace and Move can be undone. Reset carries no old items, so it
                // records no undo item.
                undoRedo = context.IsUndoRedoPossible() &&
                           args.Action != NotifyCollectionChangedAction.Reset;

                if (undoRedo)
                {
                    TransactionTreatment(context);

                    // Undo and redo replay the event from its own indexes and item lists, so they
                    // require NewStartingIndex and OldStartingIndex to be set.
                    context.UndoManager.AddUndoItem(new UndoRedo.DelegatedUndoItem(() =>
                    {
                        switch (args.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                                // Each RemoveAt at the same index shifts the next added item into
                                // place. Example: adding two items at index 3 is undone by
                                // RemoveAt(3) twice and redone by inserting at 3 and 4.
                                for (int i = 0; i < args.NewItems.Count; ++i)
                                {
                                    list.RemoveAt(args.NewStartingIndex);
                                }
                                break;
                            case NotifyCollectionChangedAction.Remove:
                                for (int i = 0; i < args.OldItems.Count; ++i)
                                {
                                    // Items go back at consecutive indexes from OldStartingIndex,
                                    // restoring their original order.
                                    list.Insert(args.OldStartingIndex + i, args.OldItems[i]);
                                }
                                break;
                            case NotifyCollectionChangedAction.Replace:
                                for (int i = 0; i < args.OldItems.Count; ++i)
                                {
                                    list[args.OldStartingIndex + i] = args.OldItems[i];
                                }
                                break;
                            case NotifyCollectionChangedAction.Move:
                                // Example: moving one item from 1 to 4 is undone by RemoveAt(4)
                                // then Insert(1, item), and redone by RemoveAt(1) then Insert(4,
                                // item).
                                for (int i = 0; i < args.NewItems.Count; ++i)
                                {
                                    list.RemoveAt(args.NewStartingIndex);
                                }
                                for (int i = 0; i < args.OldItems.Count; ++i)
                                {
                                    list.Insert(args.OldStartingIndex + i, args.OldItems[i]);
                                }
                                break;
                        }
                    }, () =>
                    {
                        switch (args.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                                for (int i = 0; i < args.NewItems.Count; ++i)
                                {
                                    list.Insert(args.NewStartingIndex + i, args.NewItems[i]);
                                }
                                break;
                            case NotifyCollectionChangedAction.Remove:
                                for (int i = 0; i < args.OldItems.Count; ++i)
                                {
                                    list.RemoveAt(args.OldStartingIndex);
                                }
                                break;
                            case NotifyCollectionChangedAction.Replace:
                                for (int i = 0; i < args.NewItems.Count; ++i)
                                {
                                    list[args.NewStartingIndex + i] = args.NewItems[i];
                                }
                                break;
                            case NotifyCollectionChangedAction.Move:
                                for (int i = 0; i < args.OldItems.Count; ++i)
                                {
                                    list.RemoveAt(args.OldStartingIndex);
                                }
                                for (int i = 0; i < args.NewItems.Count; ++i)
                                {
                                    list.Insert(args.NewStartingIndex + i, args.NewItems[i]);
                                }
                                break;
                        }
                    }));
                }
            };

        }

        private static bool CheckCanStoreUndoInfo(IDocumentContext context, object target, System.Reflection.PropertyInfo pi)
        {
            // Recording needs all three: the context allows undo, the property is undoable and the
            // target object is undoable.
            return context.IsUndoRedoPossible() && pi.IsUndoable() && target.IsUndoable();
        }
        #endregion

        #region private fields
        /// <summary>
        /// Undo is on by default because every instance starts with a manager.
        /// </summary>
        private UndoRedo.UndoManager m_Manager = new UndoRedo.UndoManager();
        /// <summary>
        /// Guarded by locking the list itself.
        /// </summary>
        List<ChangeContext> m_ContextTracking = new List<ChangeContext>(100);
        #endregion
    }
}
