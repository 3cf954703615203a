/*
 * Tracks which document context each object belongs to and hooks objects into that context's undo
 * manager. Adapt records the object in a shared map first, then walks its reference-typed
 * properties recursively. It subscribes to property and collection change events so that later
 * edits add undo items, and values that arrive later are adapted the same way. Build and the
 * extension overloads first resolve a context from a view or create an instance, then pass it to
 * Adapt.
 */
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.UndoRedo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Threading;

namespace RALROVO.ApplicationModel.Data
{
    public static class DataModelFactory
    {
        /// <summary>
        /// Shared by all threads and changed only through Interlocked, so every call to GetChangeId
        /// gets a distinct value.
        /// </summary>
        private static long m_ChangeId;
        public static long GetChangeId()
        {
            // Atomic increment: the first call returns 1, then 2, 3 and so on, with no repeats
            // even under concurrent callers.
            return Interlocked.Increment(ref DataModelFactory.m_ChangeId);
        }
        public static IDocumentContext GetAssociatedContext(object target)
        {
            WeakReferenceKey<IDocumentContext> weakReferenceKey;
            // The map stores the context wrapped in a WeakReferenceKey, so the result is that
            // key's Target, or null when the object was never adapted.
            if (DataModelFactory.m_ContextsMap.TryGetValue(target, out weakReferenceKey))
            {
                return weakReferenceKey.Target;
            }
            return null;
        }
        public static bool HasAssociatedContext(object target)
        {
            return DataModelFactory.GetAssociatedContext(target) != null;
        }
        public static T Build<T>(this IDocumentContextAware view, params object[] parameters)
        {
            return DataModelFactory.Build<T>(view.Context, parameters);
        }
        public static T Build<T>(this IDocumentContext context, params object[] parameters)
        {
            // Activator picks the constructor of T whose signature matches the parameters, so a
            // mismatch throws before any adapting is done.
            T t = (T)((object)Activator.CreateInstance(typeof(T), parameters));
            return (T)((object)DataModelFactory.Adapt(context, t));
        }
        public static T Adapt<T>(this IDocumentContextAware view, T target)
        {
            return (T)((object)DataModelFactory.Adapt(view.Context, target));
        }
        public static object Adapt(IDocumentContext context, object target)
        {
            // Value types are rejected because a boxed copy would be the map key, not the caller's
            // value.
            if (target.GetType().IsValueType)
            {
                throw new ArgumentException();
            }
            if (context == null)
            {
                throw new ArgumentException();
            }
            IDocumentContext associatedContext = DataModelFactory.GetAssociatedContext(target);
            // Adapting twice with the same context is a no-op, which keeps the recursive walks
            // from looping or adding handlers a second time.
            if (associatedContext != null && associatedContext == context)
            {
                return target;
            }
            // An object can belong to only one context, so adapting it under a different one
            // throws instead of re-binding it.
            if (associatedContext != null)
            {
                throw new InvalidOperationException();
            }
            if (context != null)
            {
                // The object is recorded in the map before handlers are attached, so a child that
                // refers back to this object during the property walk finds it already adapted.
                DataModelFactory.m_ContextsMap.AsDictionary.Add(target, new WeakReferenceKey<IDocumentContext>(context));
                DataModelFactory.AdaptProperties(context, target);
                DataModelFactory.AdaptCollection(context, target);
            }
            return target;
        }
        private static void AdaptProperties(IDocumentContext context, object target)
        {
            // Only objects that IsUndoable accepts get their properties walked and their change
            // handlers attached.
            if (!target.IsUndoable())
            {
                return;
            }
            PropertyInfo[] properties = target.GetType().GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo propertyInfo = properties[i];
                // Indexed properties are skipped because they cannot be read without arguments,
                // and value-typed properties have nothing to adapt.
                if (propertyInfo.GetIndexParameters().Length == 0 && !propertyInfo.PropertyType.IsValueType)
                {
                    object value = propertyInfo.GetValue(target, null);
                    // A string is a reference type but holds no properties to track, so it is
                    // excluded from the recursion.
                    if (value != null && !(value is string))
                    {
                        DataModelFactory.Adapt(context, value);
                    }
                }
            }
            // Undo recording needs both events: Changing captures the old value and Changed reads
            // the new one.
            if (!(target is INotifyPropertyChanged) || !(target is INotifyPropertyChanging))
            {
                return;
            }
            // These three captured locals are shared by both handlers of this one object, so each
            // PropertyChanging must be followed by its own PropertyChanged before the next change
            // starts.
            object value2 = null;
            bool undoRedo = false;
            PropertyInfo pi = null;
            ((INotifyPropertyChanging)target).PropertyChanging += delegate (object x, PropertyChangingEventArgs args)
            {
                PropertyInfo property = x.GetType().GetProperty(args.PropertyName);
                // The decision is taken once on Changing and reused on Changed, so a property that
                // fails the check records nothing for that edit.
                undoRedo = DataModelFactory.CheckCanStoreUndoInfo(context, x, property);
                if (undoRedo)
                {
                    pi = property;
                    value2 = pi.GetValue(x, null);
                }
            };
            ((INotifyPropertyChanged)target).PropertyChanged += delegate (object x, PropertyChangedEventArgs args)
            {
                if (!undoRedo)
                {
                    return;
                }
                PropertyInfo _pi = pi;
                object _value = value2;
                object _newValue = pi.GetValue(x, null);
                // Example: Name goes from "a" to "b", so undo sets "a" and redo sets "b"; if the
                // old and new values are equal, no undo item is added.
                if (!object.Equals(_value, _newValue))
                {
                    context.UndoManager.AddUndoItem(new DelegatedUndoItem(delegate
                    {
                        _pi.SetValue(x, _value, null);
                    }, delegate
                    {
                        _pi.SetValue(x, _newValue, null);
                    }));
                    // A newly assigned object is adapted into the same context, so its own later
                    // edits are recorded as well.
                    if (_pi.PropertyType.IsClass && _newValue != null)
                    {
                        DataModelFactory.Adapt(context, _newValue);
                    }
                }
            };
        }
        private static void AdaptCollection(IDocumentContext context, object target)
        {
            if (!target.IsUndoable())
            {
                return;
            }
            // IList is required because the undo and redo delegates insert and remove items by
            // index.
            if (!(target is INotifyCollectionChanged) || !(target is IList))
            {
                return;
            }
            INotifyCollectionChanged notifier = (INotifyCollectionChanged)target;
            // The cast requires the collection to implement IList, which the guard above ensures.
            IList list = (IList)target;
            bool undoRedo = false;
            notifier.CollectionChanged += delegate (object x, NotifyCollectionChangedEventArgs args)
            {
                // Each change event checks the context again, so changes made while undo/redo is
                // not possible add no undo item.
                undoRedo = UndoHelpers.IsUndoRedoPossible(context);
                if (!undoRedo)
                {
                    return;
                }
                if (args.NewItems != null)
                {
                    foreach (object item in args.NewItems)
                    {
                        // Added class instances join the context before the undo item is stored,
                        // so edits made inside them are also undoable.
                        if (item != null && item.GetType().IsClass)
                        {
                            DataModelFactory.Adapt(context, item);
                        }
                    }
                }
                context.UndoManager.AddUndoItem(new DelegatedUndoItem(delegate
                {
                    switch (args.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            // Each RemoveAt shifts the next added item into the same index.
                            // Example: two items added at index 3 are undone by removing index 3
                            // twice.
                            for (int j = 0; j < args.NewItems.Count; j++)
                            {
                                list.RemoveAt(args.NewStartingIndex);
                            }
                            return;
                        case NotifyCollectionChangedAction.Remove:
                            for (int j = 0; j < args.OldItems.Count; j++)
                            {
                                // Removed items are put back in their original order, starting at
                                // the old index.
                                list.Insert(args.OldStartingIndex + j, args.OldItems[j]);
                            }
                            break;
                        // For Replace, Move and Reset, an undo item is still added, but both of
                        // its delegates do nothing.
                        default:
                            return;
                    }
                }, delegate
                {
                    switch (args.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            for (int j = 0; j < args.NewItems.Count; j++)
                            {
                                list.Insert(args.NewStartingIndex + j, args.NewItems[j]);
                            }
                            return;
                        case NotifyCollectionChangedAction.Remove:
                            for (int j = 0; j < args.OldItems.Count; j++)
                            {
                                list.RemoveAt(args.OldStartingIndex);
                            }
                            break;
                        default:
                            return;
                    }
                }));
            };
        }
        private static bool CheckCanStoreUndoInfo(IDocumentContext context, object target, PropertyInfo pi)
        {
            return UndoHelpers.IsUndoRedoPossible(context) && pi.IsUndoable() && target.IsUndoable();
        }
        /// <summary>
        /// Keys are the adapted objects themselves, so whether an object counts as adapted depends
        /// on what this map finds for that key.
        /// </summary>
        private static WeakDictionary<object, WeakReferenceKey<IDocumentContext>> m_ContextsMap = new WeakDictionary<object, WeakReferenceKey<IDocumentContext>>();
    }
}
