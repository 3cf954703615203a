/*
 * Keeps a process-wide map from history profile id to HistoryProfileInfo, rebuilt from the
 * solution's SCADA terminals. Event subscriptions held in static fields drive it: solution load
 * sets a flag and rebuilds, solution close clears the flag and empties the map, and item or
 * property changes rebuild only while the flag is set. After each such change, data point table
 * gadgets are pruned so they keep only ids still in the map. Readers take an array of the current
 * values or a single lookup under the same lock that guards rebuilds.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Terminal;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions {

    public static class HistoryProfilesCache {
        /// <summary>
        /// Assigned in the static constructor, whose body runs after the field initializers below,
        /// including the event subscriptions.
        /// </summary>
        private static object m_HistoryProfilesDictionaryLock;
        private static Dictionary<Guid, HistoryProfileInfo> m_HistoryProfilesDictionary = new Dictionary<Guid, HistoryProfileInfo>();
        /// <summary>
        /// Gates the item and property handlers so that nothing is rebuilt while no solution is
        /// open.
        /// </summary>
        private static bool m_SolutionLoaded;

        static HistoryProfilesCache() {
            m_SolutionLoaded = false;
            m_HistoryProfilesDictionaryLock = new object();
        }

        public static IEnumerable<HistoryProfileInfo> GetHistoryProfiles() {
            lock ( m_HistoryProfilesDictionaryLock ) {
                // Copies the values while locked so the caller can enumerate them after a later
                // rebuild clears the dictionary.
                return m_HistoryProfilesDictionary.Values.ToArray();
            }
        }

        /// <summary>
        /// When the id is missing, TryGetValue leaves the out value at its default, so the caller
        /// gets (false, default).
        /// </summary>
        public static (bool, HistoryProfileInfo ) TryGetHistoryProfile( Guid id ) {
            lock ( m_HistoryProfilesDictionaryLock ) {
                var success = m_HistoryProfilesDictionary.TryGetValue( id, out var historyProfile );
                return ( success, historyProfile );
            }
        }

        /// <summary>
        /// Each subscription is created by a static field initializer when the class is first used,
        /// and its handler runs on the UI thread.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_SolutionLoadedEvent = SolutionEvents.SolutionLoadedEvent.Subscribe(
            _ => {
                m_SolutionLoaded = true;
                Update();
            },
            ThreadOption.UIThread );

        [EventSubscription]
        private static readonly IDisposable m_SolutionClosedEvent = SolutionEvents.SolutionClosedEvent.Subscribe(
            _ => {
                m_SolutionLoaded = false;
                Clear();
            },
            ThreadOption.UIThread );

        [EventSubscription]
        private static readonly IDisposable m_ItemAddedEvent = SolutionEvents.ItemAddedEvent.Subscribe(
            item => {
                // Rebuilds before pruning so that UpdateDataPoints checks gadget ids against the
                // new map.
                Update();
                UpdateDataPoints();
            },
            ThreadOption.UIThread,
            item => m_SolutionLoaded && item.IsItem( "terminalAssignedDevice" ) );

        [EventSubscription]
        private static readonly IDisposable m_ItemRemovedEvent = SolutionEvents.ItemRemovedEvent.Subscribe(
            item => {
                // The filter passes when a solution is loaded and the removed item is either a
                // terminal with SCADA parameters or a terminalAssignedDevice, because && binds
                // tighter than ||.
                Update();
                UpdateDataPoints();
            },
            ThreadOption.UIThread,
            item => m_SolutionLoaded && ( item.IsItem( "terminal" ) && TerminalProperties.TerminalParameters.Get( item ) is SCADATerminalParameters || item.IsItem( "terminalAssignedDevice" ) ) );

        [EventSubscription]
        private static readonly IDisposable m_HistoryProfilesPropertyChangedEvent = ApplicationEvents.PropertyChangedEvent.Subscribe(
            x => {
                // Fires only when the changed property is exactly the ScadaHistoryProfiles
                // definition, compared by reference.
                Update();
                UpdateDataPoints();
            },
            ThreadOption.UIThread,
            x => m_SolutionLoaded && ReferenceEquals( x.Item2, SCADATerminalParameters.ScadaHistoryProfiles ) );
        
        private static void Update() {
            // For each SCADA terminal, collects one entry per assigned device and then one per
            // profile in the terminal's own ScadaHistoryProfiles. The query stays lazy, so it is
            // enumerated inside the lock below.
            var histriyProfiles = GlobalContext.LookupManager.GlobalLookup[ "solution_items" ]
                .WhereIsItem( "terminal" )
                .OfType<Item>()
                .Where( terminal => TerminalProperties.TerminalParameters.Get( terminal ) is SCADATerminalParameters )
                .SelectMany( terminal => {
                    var histriyProfiles = new List< HistoryProfileInfo >();

                    var currentDeviceHistoryProfiles = terminal
                        .Descendants()
                        .WhereIsItem( "terminalAssignedDevice" )
                        .OfType<Item>()
                        .Select( terminalAssignedDevice => {
                            var scadaTerminalAssignedDeviceParameters = TerminalAssignedDeviceProperties.TerminalAssignedDeviceParameters.Get( terminalAssignedDevice ) as SCADATerminalAssignedDeviceParameters;
                            // Is null when the device's parameters are not SCADA ones; an entry is
                            // still created for that device.
                            var scadaHistoryProfileParameters = scadaTerminalAssignedDeviceParameters?.Get( SCADATerminalAssignedDeviceParameters.PlcHistoryProfile );
                            var devicePackageReference = TerminalAssignedDeviceProperties.DeviceReference.Get( terminalAssignedDevice );
                            return new HistoryProfileInfo( terminal, scadaHistoryProfileParameters, devicePackageReference ); }
                        )
                        .ToArray();

                    histriyProfiles.AddRange(currentDeviceHistoryProfiles);

                    var scadaTerminalParameters = TerminalProperties.TerminalParameters.Get( terminal ) as SCADATerminalParameters;
                    var terminalHistoryProfiles = scadaTerminalParameters?.Get( SCADATerminalParameters.ScadaHistoryProfiles );

                    // Skips the terminal's own list when it is null or empty, leaving only the
                    // device entries.
                    if ( terminalHistoryProfiles != null && terminalHistoryProfiles.Count() > 0 ) {
                        histriyProfiles.AddRange( terminalHistoryProfiles.Select( scadaHistoryProfile => new HistoryProfileInfo( terminal, scadaHistoryProfile ) ) );
                    }
                    return histriyProfiles;
                } );

            // Clearing and refilling under one lock means readers see either the old map or the
            // finished new one.
            lock ( m_HistoryProfilesDictionaryLock ) {
                m_HistoryProfilesDictionary.Clear();
                foreach (var historyProfileInfo in histriyProfiles) {
                    // On a duplicate id, the profile gets a fresh Guid instead of making Add
                    // throw. For example, two devices sharing one profile id yield two entries.
                    // This relies on historyProfileInfo.Id reflecting the new value.
                    if (m_HistoryProfilesDictionary.ContainsKey(historyProfileInfo.Id)) {
                        HistoryProfileParameters.Id.Set(historyProfileInfo.HistoryProfile, Guid.NewGuid());
                    }
                    m_HistoryProfilesDictionary.Add( historyProfileInfo.Id, historyProfileInfo );
                }
            }
        }

        private static void Clear() {
            lock ( m_HistoryProfilesDictionaryLock ) {
                m_HistoryProfilesDictionary.Clear();
            }
        }

        /// <summary>
        /// Gathers the gadgets of every data point in dp_table_template items whose document is a
        /// DpTableTemplate, then drops ids that are no longer in the map.
        /// </summary>
        private static void UpdateDataPoints() {
            var dpGadgetsWithInvalidHistoryProfiles = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                .WhereIsItem( "dp_table_template" )
                .Select( dpTableTemplateItem => dpTableTemplateItem.GetDocument() as DpTableTemplate )
                .Where( dpTableTemplate => dpTableTemplate != null )
                .SelectMany( dpTableTemplate => dpTableTemplate.Items.GetDescendantDataPoints()
                    .Select( dataPoint => DpTableItemProperties.GadgetProperty.Get( dataPoint ) )
                    .Where( dpTableGadget => dpTableGadget != null ) )
                .ToArray();

            foreach ( var dpGadget in dpGadgetsWithInvalidHistoryProfiles ) {
                var historyProfileIds = DpTableGadgetProperties.HistoryProfileIds.Get(dpGadget);
                // For example, ids {A, B} with only A in the map become {A}.
                var updateHistoryProfileIds = historyProfileIds.Where( historyProfileId => m_HistoryProfilesDictionary.ContainsKey( historyProfileId ) ).ToArray();
                // When no id survives, the property is unset rather than set to an empty array.
                if ( updateHistoryProfileIds.Count() > 0 ) {
                    DpTableGadgetProperties.HistoryProfileIds.Set(dpGadget, updateHistoryProfileIds);
                }
                else {
                    ((PropertyDefinitionBase)DpTableGadgetProperties.HistoryProfileIds).Set(dpGadget, PropertyDefinitionBase.UnsetValue);
                }
            }
        }
    }
}
