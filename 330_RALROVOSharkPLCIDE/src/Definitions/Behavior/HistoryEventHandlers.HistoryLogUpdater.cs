/*
 * Keeps history log documents filled with live variable values while the IDE is in remote debug
 * mode. A static map holds one updater per history log item: item added and removed events change
 * it only in remote debug, and every debug mode change disposes all updaters, rebuilding them only
 * when debugging starts. Each updater watches its document's probe set and groups the probes by
 * the value node that owns their runtime info. One listener per node reacts to that node's
 * LastCommunicated change and writes each grouped probe's current value into the document under
 * that stamp. Updaters are created and stored under the lock, but Init runs only after the lock is
 * released.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;


namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    static class HistoryEventHandlersHistoryLogUpdater
    {
        /// <summary>
        /// Guards m_HistoryValueUpdaters; every read and write in the handlers below takes this
        /// lock.
        /// </summary>
        private static readonly object m_Locker = new object();
        /// <summary>
        /// Keyed by item reference, so each history log has at most one live updater.
        /// </summary>
        private static readonly Dictionary<SolutionModel.ItemReference, HistoryLogUpdater> m_HistoryValueUpdaters = new Dictionary<SolutionModel.ItemReference, HistoryLogUpdater>();



        [EventSubscription]
        private static readonly IDisposable m_SolutionLoaded_ClearDefaultChartLog = Events.SolutionEvents.SolutionLoadedEvent.Subscribe(
            x =>
            {
                // After a solution loads, each history log flagged as the default chart log has
                // its probes reset to unset.
                foreach (var ll in x.Descendants().OfType<Item>().WhereIsItem("historylog"))
                {
                    if (HistoryLogProperties.IsDefaultChartLog.Get(ll))
                    {
                        // The suppression context is scoped to this log's Probes property key and
                        // ends with the using block.
                        using (new SuppressUndoRedoContext(HistoryLogProperties.Probes.GetPropertyKey(ll)))
                        {
                            HistoryLogProperties.Probes.Set(ll, PropertyDefinitionBase.UnsetValue);
                        }
                    }
                }
            });

        [EventSubscription]
        private static readonly IDisposable m_HistoryLogRemovedSubscription = Events.SolutionEvents.ItemRemovedEvent.Subscribe(
            x =>
            {
                // Updaters exist only in remote debug, so outside that mode there is nothing to
                // remove.
                if (EditingModes.RemoteDebug.IsCurrent())
                {
                    var itemRef = x.GetRef();
                    lock (m_Locker)
                    {
                        // An item with no registered updater is ignored; a found one is taken out
                        // of the map and then disposed.
                        if (m_HistoryValueUpdaters.TryGetValue(itemRef, out HistoryLogUpdater updater))
                        {
                            m_HistoryValueUpdaters.Remove(itemRef);
                            updater.Dispose();
                        }
                    }
                }
            },
            filter: item => item.IsItem("historylog"));

        [EventSubscription]
        private static readonly IDisposable m_HistoryLogAddedSubscription = Events.SolutionEvents.ItemAddedEvent.Subscribe(
            x =>
            {
                if (EditingModes.RemoteDebug.IsCurrent())
                {
                    HistoryLogUpdater updater = null;
                    // The cast throws if the item's document is not a HistoryLogDocument.
                    var document = (HistoryLogDocument)x.GetDocument();
                    var itemRef = x.GetRef();
                    lock (m_Locker)
                    {
                        // A repeated add for the same item keeps the existing updater; updater
                        // stays null and Init below is skipped.
                        if (!m_HistoryValueUpdaters.ContainsKey(itemRef))
                        {
                            updater = new HistoryLogUpdater(document);
                            m_HistoryValueUpdaters.Add(itemRef, updater);
                        }
                    }

                    // Init registers existing probes and subscribes to changes, and runs outside
                    // the lock.
                    updater?.Init(document);
                }
            },
            filter: item => item.IsItem("historylog"));

        [EventSubscription]
        private static readonly IDisposable m_DebugStarted = Events.DebugEvents.DebugModeEvent.Subscribe(arg =>
        {
            // The solution items are read before the lock is taken.
            var logItems = GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>()
                .WhereIsItem("historylog")
                .ToArray();

            List<(HistoryLogUpdater updater, HistoryLogDocument document)> startupList = new List<(HistoryLogUpdater updater, HistoryLogDocument document)>();
            lock (m_Locker)
            {
                // Any debug mode change drops all updaters; only Start rebuilds them, so any other
                // mode leaves the map empty.
                foreach (var v in m_HistoryValueUpdaters)
                {
                    v.Value.Dispose();
                }
                m_HistoryValueUpdaters.Clear();

                if (arg.Item1 == Events.DebugMode.Start)
                {
                    for (int i = 0; i < logItems.Length; i++)
                    {
                        var document = (HistoryLogDocument)logItems[i].GetDocument();

                        var updater = new HistoryLogUpdater(document);
                        // Dictionary.Add throws if two log items yield the same reference.
                        m_HistoryValueUpdaters.Add(logItems[i].GetRef(), updater);

                        startupList.Add((updater, document));
                    }
                }
            }

            // Init is deferred until the lock is released, as in the item added handler.
            for (int i = 0; i < startupList.Count; i++)
                startupList[i].updater.Init(startupList[i].document);
        });


        /// <summary>
        /// Links one history log document to the value nodes of its probed variables and keeps that
        /// link current as probes are added, removed or replaced.
        /// </summary>
        private class HistoryLogUpdater : IDisposable
        {
            /// <summary>
            /// Listens to a single value node and writes the values of all probes registered for
            /// that node into the document.
            /// </summary>
            class HistoryVariableLogUpdater : IDisposable
            {
                private HistoryLogDocument m_Document;
                private IDisposable m_NodeSubscription;
                /// <summary>
                /// Pairs of runtime info and probe; Remove deletes the first equal pair.
                /// </summary>
                private List<(CodeModel.VariableRuntimeInfo info, VariableProbe probe)> m_Probes;



                public HistoryVariableLogUpdater(VariableValueNode node, HistoryLogDocument document)
                {
                    m_Document = document;
                    m_Probes = new List<(CodeModel.VariableRuntimeInfo info, VariableProbe probe)>();
                    m_NodeSubscription = node.AddPropertyChangedHandler(OnValueNodeLastCommStampChanged,
                        nameof(VariableValueNode.LastCommunicated));
                }
                private void OnValueNodeLastCommStampChanged(VariableValueNode node)
                {
                    // All probes of the node share one stamp; a node with two probes causes two
                    // TryAddValue calls with the same stamp, each with its own info.Value.
                    var stamp = node.LastCommunicated;
                    var probes = m_Probes;
                    for (int i = 0; i < probes.Count; i++)
                    {
                        m_Document.TryAddValue(stamp, probes[i].probe, probes[i].info.Value);
                    }
                }



                public void RegisterProbe(CodeModel.VariableRuntimeInfo runtimeInfo, VariableProbe probe)
                {
                    m_Probes.Add((runtimeInfo, probe));
                }
                public void UnregisterProbe(CodeModel.VariableRuntimeInfo runtimeInfo, VariableProbe probe)
                {
                    m_Probes.Remove((runtimeInfo, probe));
                }
                /// <summary>
                /// Only the node subscription is released; the probe list is kept.
                /// </summary>
                public void Dispose()
                {
                    m_NodeSubscription?.Dispose();
                    m_NodeSubscription = null;
                }

            }



            private HistoryLogDocument m_Document;
            /// <summary>
            /// Keyed by the runtime info's owner node, so probes whose runtime info shares an owner
            /// share one node subscription.
            /// </summary>
            private Dictionary<VariableValueNode, HistoryVariableLogUpdater> m_MappingMap;
            private IDisposable m_ProbesChangedSubscription;



            public HistoryLogUpdater(HistoryLogDocument document)
            {
                m_Document = document;
                m_MappingMap = new Dictionary<VariableValueNode, HistoryVariableLogUpdater>();
            }

            /// <summary>
            /// A synthetic Reset registers the probes already in the set before the change handler
            /// is attached.
            /// </summary>
            public void Init(HistoryLogDocument document)
            {
                OnProbeSetCollectionChanged(document.Probeset, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                m_ProbesChangedSubscription = document.Probeset
                    .AddCollectionChangedHandler(OnProbeSetCollectionChanged);
            }



            private void OnProbeSetCollectionChanged(INotifyCollectionChanged source, NotifyCollectionChangedEventArgs args)
            {
                if (args.NewItems != null)
                {
                    // Move actions match neither branch and so change nothing.
                    if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Replace)
                    {
                        for (int i = 0; i < args.NewItems.Count; i++)
                        {
                            if (args.NewItems[i] is VariableProbe vprobe)
                            {
                                ProcessNewProbe(vprobe);
                            }
                        }
                    }
                }

                if (args.OldItems != null)
                {
                    if (args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace)
                    {
                        for (int i = 0; i < args.OldItems.Count; i++)
                        {
                            if (args.OldItems[i] is VariableProbe vprobe)
                            {
                                var variable = vprobe.Variable;
                                var plcRef = vprobe.TargetPlcRef;

                                if (variable != null && plcRef != null)
                                {
                                    var runtimeInfo = RuntimeInfoManager.Current.Get(plcRef, variable);
                                    // A removed probe whose node has no updater, or whose runtime
                                    // info is not found, is ignored.
                                    if(runtimeInfo != null && m_MappingMap.TryGetValue(runtimeInfo.Owner, out HistoryVariableLogUpdater updater))
                                    {
                                        updater.UnregisterProbe(runtimeInfo, vprobe);
                                    }
                                }
                            }
                        }
                    }
                }

                // Reset events carry no NewItems or OldItems, so only this branch runs; it
                // disposes every node updater and registers again from m_Document's current probe
                // set.
                if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    foreach (var v in m_MappingMap)
                    {
                        v.Value.Dispose();
                    }
                    m_MappingMap.Clear();

                    foreach (var v in m_Document.Probeset)
                    {
                        ProcessNewProbe(v);
                    }
                }
            }
            private void ProcessNewProbe(VariableProbe probe)
            {
                CodeModel.VariableRuntimeInfo runtimeInfo;
                var variable = probe.Variable;
                var plcRef = probe.TargetPlcRef;

                // Probes lacking a variable or a target PLC reference, or whose runtime info
                // lookup returns null, are skipped.
                if (variable != null && plcRef != null)
                {
                    runtimeInfo = RuntimeInfoManager.Current.Get(plcRef, variable);
                    if (runtimeInfo != null)
                    {
                        // The owner node's updater comes from the map by GetCreate, and the new
                        // probe is added to it.
                        m_MappingMap.GetCreate(runtimeInfo.Owner, () => new HistoryVariableLogUpdater(runtimeInfo.Owner, m_Document))
                            .RegisterProbe(runtimeInfo, probe);
                    }
                }
            }


            /// <summary>
            /// Unsubscribes from the probe set first, then disposes each node updater and clears
            /// the map.
            /// </summary>
            public void Dispose()
            {
                m_ProbesChangedSubscription?.Dispose();
                m_ProbesChangedSubscription = null;

                foreach(var v in m_MappingMap)
                {
                    v.Value.Dispose();
                }

                m_MappingMap.Clear();
            }
        }
    }
}
