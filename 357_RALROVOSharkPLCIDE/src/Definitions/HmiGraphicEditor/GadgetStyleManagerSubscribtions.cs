/*
 * Wires the gadget style manager into application composition. It subscribes to solution closed
 * and loaded events and forwards each one to GadgetStyleManager.Current on the UI thread. It also
 * exports the manager's default styles definition so other composed parts can import it.
 */
using System;
using System.ComponentModel.Composition;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.ApplicationModel.Definitions.Events;

using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public class GadgetStyleManagerSubscribtions
    {
        /// <summary>
        /// The subscription handles are kept in static fields so that the composition
        /// infrastructure, through the EventSubscription attribute, can find and hold them.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_SolutionClosedEvent = SolutionEvents.SolutionClosedEvent.Subscribe<SolutionDocument>(target => GadgetStyleManager.Current.OnSolutionClosed(target), Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);

        [EventSubscription]
        private static readonly IDisposable m_SolutionLoadedEvent = SolutionEvents.SolutionLoadedEvent.Subscribe<SolutionDocument>(target => GadgetStyleManager.Current.OnSolutionLoaded(target), Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);

        /// <summary>
        /// The same instance as GadgetStyleManager.DefaultStylesDefinition, which
        /// GadgetStyle.ResetValue reads, is exported here.
        /// </summary>
        [Export]
        private static readonly DefaultGadgetStylesDefinition DefaultStylesDefinition = GadgetStyleManager.DefaultStylesDefinition;
    }
}
