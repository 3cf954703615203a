/*
 * Once the application reports that it has finished initializing, this handler puts the global
 * mode manager into its starting state on the UI thread. It sets the default editing mode first
 * and the normal GUI mode second. The subscription is held in a static readonly field, so it is
 * created when the class's static fields are initialized.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static partial class BaseEventHandlers
    {
        /// <summary>
        /// ThreadOption.UIThread makes the handler run on the UI thread, whichever thread publishes
        /// the initialization event. The mode manager therefore sees both calls from that thread.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable ModeSetupAfterStartup = ApplicationEvents.ApplicationInitializedEvent.Subscribe(val =>
                                                                                                                           {
                                                                                                                               GlobalContext.ModeManager
                                                                                                                                           .SetEditingMode(EditingModes
                                                                                                                                                              .Default);
                                                                                                                               // The GUI mode call is made only after
                                                                                                                               // SetEditingMode has returned, so the two modes are
                                                                                                                               // always set in this order.
                                                                                                                               GlobalContext
                                                                                                                                  .ModeManager
                                                                                                                                  .SetGuiMode(GuiModes.NormalMode);
                                                                                                                           }, ThreadOption.UIThread);
    }
}
