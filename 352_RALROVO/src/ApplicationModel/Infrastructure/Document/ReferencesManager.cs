/*
 * Keeps a process-wide registry of DeferredReference instances and runs per-definition updaters
 * over them on a background task. Equal references share one Registration: its Key is the first
 * instance seen, and its bag collects weak entries for instances registered through RegisterNew.
 * RegisterUpdater stores a state factory and an updater for each definition id. UpdateAsync and
 * UpdateSpecificAsync build fresh state for each id, then visit registrations in parallel and call
 * the matching updater with that state, the key and the bag. Only one pass runs at a time:
 * m_UpdateTask, guarded by m_UpdateTaskLock, is shared with any caller that arrives while a pass
 * is running, and it is cleared when the pass ends.
 */
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Helper class that simplifies DeferredReference updating across the whole application,
    /// treats cancelation respectfully
    /// </summary>
    public static partial class ReferencesManager
    {
        /// <summary>
        /// Groups equal references: Key is the instance stored by the first registration and Bag
        /// holds weak entries for the instances added by RegisterNew. Bag is a reference-type
        /// member, so copies of this struct taken from the map all share the same bag.
        /// </summary>
        private struct Registration
        {
            public object Key { get; private set; }
            public ConcurrentBag<WeakReferenceKey<object>> Bag { get; private set; }

            public static Registration CreateNew(object reference)
            {
                var ret = new Registration();
                ret.Key = reference;
                ret.Bag = new ConcurrentBag<WeakReferenceKey<object>>();
                return ret;
            }
        }

        /// <summary>
        /// Keyed by the reference itself with the dictionary's default comparer, so references that
        /// are equal by Equals and GetHashCode map to one Registration.
        /// </summary>
        private static ConcurrentDictionary<object, Registration> m_Map = new ConcurrentDictionary<object, Registration>();
        /// <summary>
        /// Per definition id: Item1 creates the state for one update pass and Item2 is the
        /// type-erased updater built by RegisterUpdater.
        /// </summary>
        private static ConcurrentDictionary<string, Tuple<Func<object>, Action<object,object,IEnumerable<WeakReferenceKey<object>>>>> m_Updaters = new ConcurrentDictionary<string, Tuple<Func<object>, Action<object, object, IEnumerable<WeakReferenceKey<object>>>>>();
        /// <summary>
        /// The pass currently running, or null; read and written only under m_UpdateTaskLock.
        /// </summary>
        private static Task m_UpdateTask;
        private static Object m_UpdateTaskLock = new object();

        /// <summary>
        /// Registers new intance of DeferredReference
        /// </summary>
        /// <param name="reference"></param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        public static void RegisterNew<T, U>(T reference) where T : DeferredReference<U>
        {
            // The first call for a reference stores it as the Key, and later calls with an equal
            // reference reuse that Registration. Every call adds one weak entry, so registering
            // the same instance twice yields two entries in the bag.
            var item = m_Map.GetOrAdd(reference, (x) => Registration.CreateNew(x));
            item.Bag.Add(new WeakReferenceKey<object>(reference));
        }

        /// <summary>
        /// Gets existing or registers a new value
        /// </summary>
        /// <param name="reference"></param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <returns></returns>
        public static T GetExistingOrRegisterNew<T, U>(T reference) where T : DeferredReference<U>
        {
            // Unlike RegisterNew this adds nothing to the bag. Example: registering a and then an
            // equal b both return a.
            var item = m_Map.GetOrAdd(reference, (x) => Registration.CreateNew(x));
            return (T)item.Key;
        }

        /// <summary>
        /// As GetExistingOrRegisterNew; isNew tells whether the reference was registered now (no
        /// equal one was), so the result is the argument itself (from the callers in 419).
        /// </summary>
        public static T GetExistingOrRegisterNew<T, U>(T reference, out bool isNew) where T : DeferredReference<U>
        {
            bool created = false;
            // GetOrAdd may run the factory on several racing threads and keep only one result, so
            // created alone does not prove that this call's registration was stored; comparing the
            // stored Key with the argument settles it.
            var item = m_Map.GetOrAdd(reference, (x) => { created = true; return Registration.CreateNew(x); });
            isNew = created && ReferenceEquals(item.Key, reference);
            return (T)item.Key;
        }

        /// <summary>
        /// Registers updater for a group of DeferredReference objects with same definition;
        /// </summary>
        /// <param name="tid">Definition id</param>
        /// <param name="updater">Updater delegate</param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        public static void RegisterUpdater<T, U, P>(string tid,
                                                    Func<P> updaterInit,
                                                    Action<P, T, IEnumerable<T>> updater) 
                                                    where T : DeferredReference<U> where P : class
        {
            // Assigning by index replaces any updater registered earlier under the same tid. The
            // wrapper casts the state back to P, the key to T and each bag entry's Target to T
            // before calling the typed updater.
            m_Updaters[tid] = Tuple.Create((Func<object>)updaterInit, (Action<object, object, IEnumerable<WeakReferenceKey<object>>>)
                                                        ((p, x, elm) => updater((P)p, (T)x, elm.Select(t => (T)t.Target))));
        }

        /// <summary>
        /// Suspends caller thread until updates all dependent objects
        /// </summary>
        public static void Update()
        {
            // Blocks until the pass ends, whether this call started it or joined one already
            // running.
            UpdateAsync().Wait();
        }

        /// <summary>
        /// Asynchronously updates all dependent objects
        /// </summary>
        /// <returns></returns>
        public static Task UpdateAsync()
        {
            Task task = null;
            lock (m_UpdateTaskLock)
            {
                // A running pass, full or specific, is returned as is, so a call that arrives
                // meanwhile starts no second pass and waits for that one instead.
                task = m_UpdateTask;
                if (task == null)
                {
                    // Each updater's state factory runs once per pass, here under the lock and
                    // before the task starts. That single state object is then handed to every
                    // parallel call for its id, so updaters must tolerate concurrent use of it.
                    var stateDict = m_Updaters.ToDictionary(u => u.Key, u => new { state = u.Value.Item1(), updater = u.Value.Item2 });

                    // When the current command has a cancelation source, its token is given to the
                    // factory; if it is cancelled before the task starts, the body and its finally
                    // block never run.
                    task = m_UpdateTask = ((CommandContext.Current != null && CommandContext.Current.CancelationSource != null) ?
                      new TaskFactory(CommandContext.Current.CancelationSource.Token) :
                      new TaskFactory()).StartNew(() =>
                        {
                            try
                            {
                                // ToArray takes a snapshot, so registrations added while the pass
                                // runs are not visited in it.
                                Parallel.ForEach(m_Map.ToArray(), (item, ls) =>
                                {
                                    // The cast requires every registered key to implement
                                    // IIdentification; its Id picks the updater stored under that
                                    // tid.
                                    var ident = (IIdentification)item.Key;

                                    // Registrations whose id has no updater are skipped.
                                    var updater = stateDict.ContainsKey(ident.Id) ? stateDict[ident.Id] : null;

                                    if (updater == null)
                                        return;

                                    if (CommandContext.Current != null)
                                    {
                                        // Break asks Parallel.ForEach to start no iterations
                                        // beyond the current ones once the command's token reports
                                        // cancellation.
                                        if (CommandContext.CurrentToken.IsCancellationRequested)
                                            ls.Break();
                                    }

                                    // The updater receives the pass state, the canonical key and
                                    // the bag of weak entries for that registration.
                                    updater.updater(updater.state, item.Key, item.Value.Bag);
                                });
                            }
                            finally
                            {
                                // Clearing under the lock lets the next call start a fresh pass.
                                // The finally block does this and publishes the updated event even
                                // when an updater throws.
                                lock (m_UpdateTaskLock)
                                {
                                    m_UpdateTask = null;
                                }

                                ApplicationEvents.ReferencesManagerUpdatedEvent.Publish(false);
                            }
                        });
                    // Covers the case where cancellation keeps the body from running, so its
                    // finally block never clears m_UpdateTask; comparing with t avoids clearing a
                    // newer pass.
                    task.ContinueWith(t =>
                    {
                        lock (m_UpdateTaskLock)
                        {
                            if (m_UpdateTask == t)
                                m_UpdateTask = null;
                        }
                    }, TaskContinuationOptions.OnlyOnCanceled);
                }
            }

            // The captured activity context is disposed when the pass ends in any state. The
            // returned task is this continuation, so faults or cancellation of the pass are not
            // passed on to it.
            var context = RALROVO.ApplicationModel.ActivityContext.CaptureSupporting(RALROVO.ApplicationModel.ActivityContext.Current, 1);
            return task.ContinueWith(_ =>
            {
                context.ToDisposable().Dispose();
            });
        }

        /// <summary>
        /// Suspends caller thread until all specific references updated
        /// </summary>
        /// <param name="references"></param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="E"></typeparam>
        public static void UpdateSpecific<T, E>(T[] references) where T : DeferredReference<E>
        {
            UpdateSpecificAsync<T, E>(references).Wait();
        }

        /// <summary>
        /// Asynchronously updates specific references
        /// </summary>
        /// <param name="references"></param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="E"></typeparam>
        /// <returns></returns>
        public static Task UpdateSpecificAsync<T, E>(T[] references) where T : DeferredReference<E>
        {
            Task task = null;
            lock (m_UpdateTaskLock)
            {
                task = m_UpdateTask;
                if (task == null)
                {
                    // References that do not implement IIdentification add no key; Distinct leaves
                    // one entry per definition id.
                    var keys = references.OfType<IIdentification>().Select(refer => refer.Id).Distinct().ToList();

                    // Only updaters for the requested ids get state, so the state factories of
                    // other definitions do not run.
                    var stateDict = m_Updaters.Where(updater => keys.Contains(updater.Key))
                                              .ToDictionary(u => u.Key, u => new { state = u.Value.Item1(), updater = u.Value.Item2 });

                    task = m_UpdateTask = ((CommandContext.Current != null && CommandContext.Current.CancelationSource != null) ?
                      new TaskFactory(CommandContext.Current.CancelationSource.Token) :
                      new TaskFactory()).StartNew(() =>
                        {
                            try
                            {
                                // Array.IndexOf compares with Equals, so a registration is visited
                                // when any passed reference equals its key; passed references that
                                // were never registered are ignored. Example: passing [b] where b
                                // equals the registered key a updates a with a's bag.
                                Parallel.ForEach(m_Map.Where(item => Array.IndexOf<object>(references, item.Key) != -1)
                                                      .ToArray(), (item, ls) =>
                                {
                                    var ident = (IIdentification)item.Key;

                                    var updater = stateDict.ContainsKey(ident.Id) ? stateDict[ident.Id] : null;
                                    if (updater == null)
                                        return;

                                    if (CommandContext.Current != null)
                                    {
                                        if (CommandContext.CurrentToken.IsCancellationRequested)
                                            ls.Break();
                                    }

                                    updater.updater(updater.state, item.Key, item.Value.Bag);
                                });
                            }
                            finally
                            {
                                // Same cleanup as the full pass: m_UpdateTask is cleared under the
                                // lock and the event is published even on failure.
                                lock (m_UpdateTaskLock)
                                {
                                    m_UpdateTask = null;
                                }

                                ApplicationEvents.ReferencesManagerUpdatedEvent.Publish(false);
                            }
                        });
                    task.ContinueWith(t =>
                    {
                        lock (m_UpdateTaskLock)
                        {
                            if (m_UpdateTask == t)
                                m_UpdateTask = null;
                        }
                    }, TaskContinuationOptions.OnlyOnCanceled);
                }
                // As in UpdateAsync, the returned continuation disposes the captured context and
                // does not carry the outcome of the pass.
                var context = RALROVO.ApplicationModel.ActivityContext.CaptureSupporting(RALROVO.ApplicationModel.ActivityContext.Current, 1);
                return task.ContinueWith(a => context.ToDisposable().Dispose());
            }
        }
    }
}
