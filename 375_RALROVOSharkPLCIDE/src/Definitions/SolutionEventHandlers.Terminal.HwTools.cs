/*
 * Keeps a terminal item's selected web, character-display and graphical-display languages in line
 * with its hardware capabilities. Whenever the HwCapabilities property changes or
 * HWCapabilitiesChanged fires for a terminal, UpdateLanguages clears any selected language that
 * the current capabilities no longer list. Both subscriptions use ThreadOption.PublisherThread, so
 * the handler runs on the thread that publishes the event.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Microsoft.Practices.Composite.Presentation.Events;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Events;


namespace RALROVO.SharkPLC.IDE.Definitions
{
    #region Event Handlers

    internal static class SolutionEventHandlersTerminalHwTools
    {
        #region ExportionLanguages of Controller/Terminal
        /// <summary>
        /// Checks each display kind whose languagesupport value is non-zero. The selected language
        /// is reset to UnsetValue when the kind's list is missing or lacks it. A missing support
        /// key reads as 0 and skips that kind. Example: allowed ["cs","en"], selected "en" is kept;
        /// selected "de" is cleared.
        /// </summary>
        private static void UpdateLanguages(Item terminal)
        {
            // A null item arrives when the payload's Item1 is not an Item.
            if (terminal == null)
                return;
            var cap = TerminalProperties.HwCapabilities.Get(terminal);
            // With no capabilities stored, every selection stays as it is.
            if (cap != null)
            {
                if (cap.TryGetValue("capabilities.hmi.web.languagesupport", 0) != 0)
                {
                    var runLang = TerminalProperties.SelectedLanguageWeb.Get(terminal);
                    var varLang = cap.TryGetValue<System.Collections.Generic.IEnumerable<string>>("capabilities.hmi.web.languages.l", null);
                    // A null list counts as "not supported", so any selection is cleared.
                    if (varLang == null || !varLang.Contains(runLang))
                    {
                        TerminalProperties.SelectedLanguageWeb.Set(terminal, PropertyDefinitionBase.UnsetValue);
                    }
                }
                if (cap.TryGetValue("capabilities.hmi.chardisplay.languagesupport", 0) != 0)
                {
                    var runLang = TerminalProperties.SelectedLanguageCharDisplay.Get(terminal);
                    var varLang = cap.TryGetValue<System.Collections.Generic.IEnumerable<string>>("capabilities.hmi.chardisplay.languages.l", null);
                    if (varLang == null || !varLang.Contains(runLang))
                    {
                        TerminalProperties.SelectedLanguageCharDisplay.Set(terminal, PropertyDefinitionBase.UnsetValue);
                    }
                }
                if (cap.TryGetValue("capabilities.hmi.graphicaldisplay.languagesupport", 0) != 0)
                {
                    var runLang = TerminalProperties.SelectedLanguageGraphicalDisplay.Get(terminal);
                    var varLang = cap.TryGetValue<System.Collections.Generic.IEnumerable<string>>("capabilities.hmi.graphicaldisplay.languages.l", null);
                    if (varLang == null || !varLang.Contains(runLang))
                    {
                        TerminalProperties.SelectedLanguageGraphicalDisplay.Set(terminal, PropertyDefinitionBase.UnsetValue);
                    }
                }
            }
        }

        /// <summary>
        /// Passes only changes of the HwCapabilities property itself, compared by reference, on
        /// terminal items. The handler then runs synchronously on the publishing thread.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable m_UpdateTerminalExportLanguages = ApplicationEvents.PropertyChangedEvent
            .Subscribe(
                change =>
                {
                    UpdateLanguages(change.Item1 as Item);
                },
                ThreadOption.PublisherThread,
                change => ReferenceEquals(change.Item2, TerminalProperties.HwCapabilities)
                    && (change.Item1 as Item).IsItem("terminal")
            );

        /// <summary>
        /// Handles capability updates raised through HwEvents rather than through a property
        /// change, filtered to terminal items.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable m_UpdateTerminalExportLanguages2 = HwEvents.HWCapabilitiesChanged
            .Subscribe
            (
               UpdateLanguages,
               ThreadOption.PublisherThread,
               item =>
               {
                   return item.IsItem("terminal");
               }
            );
        #endregion
    }

    #endregion
}
