/*
 * Keeps tool panes in step with the editing mode. Each time the editing mode changes, the handler
 * asks the global composition container for every exported IToolView. A tool is made visible when
 * at least one of the modes it lists reports itself as current, and hidden otherwise.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static partial class BaseEventHandlers
    {
        [EventSubscription]
        public static readonly IDisposable ShowHideToolPanes = ApplicationEvents.EditingModeChangedEvent.Subscribe(x =>
                                                                                                                   {
                                                                                                                       // Exports are fetched again on every change rather
                                                                                                                       // than cached, so the loop covers whatever IToolView
                                                                                                                       // exports the container holds at that moment.
                                                                                                                       foreach (var tool in
                                                                                                                       GlobalContext.Container
                                                                                                                                    .GetExportedValues
                                                                                                                                        <IToolView>())
                                                                                                                           tool.IsVisible =
                                                                                                                               tool.Modes.Any(m =>
                                                                                                                                                  m
                                                                                                                                                     .IsCurrent());
                                                                                                                   });
    }
}
