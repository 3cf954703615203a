/*
 * Keeps HMI state in step with builds and with the hardware of controller and terminal items. When
 * compilation starts, each HMI text template document in the solution has its errors and warnings
 * cleared. Loading a solution creates two subscriptions, one to hardware-capability change events
 * and one to property changes of HwCapabilities, and stores them in two static fields. Closing or
 * reloading a solution disposes them first. Both subscriptions run on the UI thread. They unset
 * the text menu definition path and device template of a controller or terminal that has no
 * character display, then refresh those two properties.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    static class SolutionEventHandlers
    {
        [EventSubscription]
        static readonly IDisposable m_CompilationStartedEventSubscription = SharkPLC.IDE.Definitions.Events.BuildEvents.CompilationStartedEvent.Subscribe</*project objects*/Item[]>
        (
            target =>
            {
                // Items come from the global solution_items lookup, filtered to hmi_text_template
                // items; ToList takes a snapshot before the loop.
                var items = GlobalContext.LookupManager.GlobalLookup[@"solution_items"].WhereIsItem(@"hmi_text_template").OfType<Item>().ToList();

                for (int i = 0; i < items.Count; i++)
                {
                    HmiTextTemplate hmiTextTemplate = items[i].GetDocument() as HmiTextTemplate;
                    // Items whose document is not an HmiTextTemplate are skipped.
                    if (hmiTextTemplate != null)
                    {
                        hmiTextTemplate.ClearErrorsAndWarnings();
                    }
                }
            }
        );

        /// <summary>
        /// Ends both hardware subscriptions when the solution closes and nulls the fields, so the
        /// next load starts with none.
        /// </summary>
        [EventSubscription]
        static readonly IDisposable m_SolutionClosedEvent = SharkPLC.IDE.Definitions.Events.SolutionEvents.SolutionClosedEvent.Subscribe
        (
            target =>
            {
                if (m_HwCapabilitiesChanged != null)
                {
                    m_HwCapabilitiesChanged.Dispose();
                    m_HwCapabilitiesChanged = null;
                }

                if (m_HwCapabilitiesPropertyChanged != null)
                {
                    m_HwCapabilitiesPropertyChanged.Dispose();
                    m_HwCapabilitiesPropertyChanged = null;
                }
            }
        );

        [EventSubscription]
        static readonly IDisposable m_SolutionLoadedEvent = SharkPLC.IDE.Definitions.Events.SolutionEvents.SolutionLoadedEvent.Subscribe
        (
            target =>
            {
                // Disposing first means a load without a close in between does not leave the old
                // subscriptions active beside the new ones, which would run each handler twice.
                if (m_HwCapabilitiesChanged != null)
                {
                    m_HwCapabilitiesChanged.Dispose();
                    m_HwCapabilitiesChanged = null;
                }

                if (m_HwCapabilitiesPropertyChanged != null)
                {
                    m_HwCapabilitiesPropertyChanged.Dispose();
                    m_HwCapabilitiesPropertyChanged = null;
                }

                m_HwCapabilitiesChanged = CreateHwCapabilitiesSubscription();
                m_HwCapabilitiesPropertyChanged = CreateHwCapabilitiesPropertySubscription();
        });

        /// <summary>
        /// The filter passed last limits this handler to controller and terminal items, so one of
        /// the two branches below sets hwc.
        /// </summary>
        static IDisposable CreateHwCapabilitiesSubscription()
        {
            return SharkPLC.IDE.Definitions.Events.HwEvents.HWCapabilitiesChanged.Subscribe
            (
                target =>
                {
                    ControllerHwCapabilities hwc = null;

                    if (target.IsItem(@"controller"))
                    {
                        hwc = TerminalProperties.HwCapabilities.Get(target);
                    }
                    else if (target.IsItem(@"terminal"))
                    {
                        hwc = TerminalProperties.HwCapabilities.Get(target);
                    }

                    // TryGetValue yields 0 when the key is missing, so an absent key and 0 both
                    // count as no character display. A value of 1 keeps both settings; 0 unsets
                    // them.
                    if (hwc.TryGetValue(@"capabilities.hmi.chardisplay.available", 0) == 0)
                    {
                        TextMenuProperties.DefinitionPath.Set(target, PropertyDefinitionBase.UnsetValue);
                        TextMenuProperties.DeviceTemplate.Set(target, PropertyDefinitionBase.UnsetValue);
                    }

                    // Refresh runs in every case, so both properties are re-evaluated against the
                    // new capabilities even when they were not unset.
                    TextMenuProperties.DefinitionPath.Refresh(target);
                    TextMenuProperties.DeviceTemplate.Refresh(target);
                },
                ThreadOption.UIThread,
                target => target.IsItem(@"controller") || target.IsItem(@"terminal")
            );
        }

        static IDisposable CreateHwCapabilitiesPropertySubscription()
        {
            // This event fires for any property change; the final filter lets through only a
            // change of HwCapabilities on a controller or terminal.
            return ApplicationEvents.PropertyChangedEvent.Subscribe
            (
                tuple =>
                {
                    var target = tuple.Item1;

                    // Null when the capabilities are changed to null; null capabilities leave the
                    // values as they are.
                    ControllerHwCapabilities hwc = null;

                    if (target.IsItem(@"controller"))
                    {
                        hwc = TerminalProperties.HwCapabilities.Get(target);
                    }
                    else if (target.IsItem(@"terminal"))
                    {
                        hwc = TerminalProperties.HwCapabilities.Get(target);
                    }

                    if (hwc != null && hwc.TryGetValue(@"capabilities.hmi.chardisplay.available", 0) == 0)
                    {
                        TextMenuProperties.DefinitionPath.Set(target, PropertyDefinitionBase.UnsetValue);
                        TextMenuProperties.DeviceTemplate.Set(target, PropertyDefinitionBase.UnsetValue);
                    }

                    // Refresh still runs when the capabilities are null.
                    TextMenuProperties.DefinitionPath.Refresh(target);
                    TextMenuProperties.DeviceTemplate.Refresh(target);
                },
                ThreadOption.UIThread,
                tuple => (tuple.Item1.IsItem(@"controller") && (tuple.Item2 == TerminalProperties.HwCapabilities)) || (tuple.Item1.IsItem(@"terminal") && (tuple.Item2 == TerminalProperties.HwCapabilities))
            );
        }

        /// <summary>
        /// Both fields are null until a solution loads and again after it closes. They are
        /// reassigned on each load, so unlike the other subscriptions they are not readonly.
        /// </summary>
        [EventSubscription]
        static IDisposable m_HwCapabilitiesChanged;
        [EventSubscription]
        static IDisposable m_HwCapabilitiesPropertyChanged;

    }
}
