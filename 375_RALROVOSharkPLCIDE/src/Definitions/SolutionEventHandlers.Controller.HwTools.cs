/*
 * Keeps a controller item's selected web, character-display and graphical-display languages in
 * line with its hardware capabilities. Two subscriptions feed the same UpdateLanguages method on
 * the UI thread: one for a change of the HwCapabilities property and one for the
 * HWCapabilitiesChanged event. Each call clears any selected language that the current
 * capabilities no longer list.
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

    internal static class SolutionEventHandlersControllerHwTools
    {
        #region ExportionLanguages of Controller/Terminal
        /// <summary>
        /// Handles each of the three display kinds the same way. When the kind's languagesupport
        /// value is non-zero, the selected language must be in the kind's language list, or it is
        /// reset to UnsetValue. A missing support key reads as 0 and leaves the selection alone.
        /// Example: allowed ["en","de"], selected "fr" clears the selection.
        /// </summary>
        private static void UpdateLanguages(Item controller)
        {
            // A null item arrives when the event payload's Item1 is not an Item.
            if (controller == null)
                return;
            var cap = TerminalProperties.HwCapabilities.Get(controller);
            // Without capabilities, no selection is touched.
            if (cap != null)
            {
                if (cap.TryGetValue("capabilities.hmi.web.languagesupport", 0) != 0)
                {
                    var runLang = TerminalProperties.SelectedLanguageWeb.Get(controller);
                    var varLang = cap.TryGetValue<System.Collections.Generic.IEnumerable<string>>("capabilities.hmi.web.languages.l", null);
                    // A missing language list also clears the selection, because nothing can be
                    // validated against it.
                    if (varLang == null || !varLang.Contains(runLang))
                    {
                       TerminalProperties.SelectedLanguageWeb.Set(controller, PropertyDefinitionBase.UnsetValue);
                    }
                }
                if (cap.TryGetValue("capabilities.hmi.chardisplay.languagesupport", 0) != 0)
                {
                    var runLang = TerminalProperties.SelectedLanguageCharDisplay.Get(controller);
                    var varLang = cap.TryGetValue<System.Collections.Generic.IEnumerable<string>>("capabilities.hmi.chardisplay.languages.l", null);
                    if (varLang == null || !varLang.Contains(runLang))
                    {
                        TerminalProperties.SelectedLanguageCharDisplay.Set(controller, PropertyDefinitionBase.UnsetValue);
                    }
                }
                if (cap.TryGetValue("capabilities.hmi.graphicaldisplay.languagesupport", 0) != 0)
                {
                    var runLang = TerminalProperties.SelectedLanguageGraphicalDisplay.Get(controller);
                    var varLang = cap.TryGetValue<System.Collections.Generic.IEnumerable<string>>("capabilities.hmi.graphicaldisplay.languages.l", null);
                    if (varLang == null || !varLang.Contains(runLang))
                    {
                        TerminalProperties.SelectedLanguageGraphicalDisplay.Set(controller, PropertyDefinitionBase.UnsetValue);
                    }
                }
            }
        }

        /// <summary>
        /// The filter passes only when the changed property is the HwCapabilities definition
        /// itself, compared by reference, and the item is a controller.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable m_UpdateControllerExportLanguages = ApplicationEvents.PropertyChangedEvent
            .Subscribe(
                change =>
                {
                    UpdateLanguages(change.Item1 as Item);
                },
                ThreadOption.UIThread,
                change => ReferenceEquals(change.Item2, TerminalProperties.HwCapabilities) && (change.Item1 as Item).IsItem("controller")
            );

        /// <summary>
        /// Covers capability updates announced through HwEvents rather than through a property
        /// change, with the same controller filter.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable m_UpdateControllerExportLanguages2 = HwEvents.HWCapabilitiesChanged
            .Subscribe
            (
               UpdateLanguages,
               ThreadOption.UIThread,
               item =>
               {
                   return item.IsItem("controller");
               }
            );
        #endregion
    }

    #endregion
}
