/*
 * Extends the solution document context so that each mutable HmiTextMenuEntry it adapts also has
 * its text gadget adapted. This happens at once and again whenever the entry's TextGadget property
 * changes. Immutable entries and immutable gadgets are skipped.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;
using System.Collections.Generic;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    #region class HmiTextTemplateDocumentContext

    public class HmiTextTemplateDocumentContext : SolutionDocumentContext
    {
        public HmiTextTemplateDocumentContext()
        {
            m_Subscriptions = new List<IDisposable>();
        }

        #region overrides

        protected override void AdaptInstallCustomHooks(object target)
        {
            var hmiMenuEntry = target as HmiTextMenuEntry;

            if (hmiMenuEntry != null
                && !(hmiMenuEntry is IImmutable))
            {
                // Adapts the gadget the entry already has before subscribing, since the handler
                // only fires on later changes.
                AdaptTextMenuEntryGadget(hmiMenuEntry);
                // The subscription handle is stored in m_Subscriptions, keyed to the TextGadget
                // property name.
                m_Subscriptions.Add(hmiMenuEntry.AddPropertyChangedHandler(AdaptTextMenuEntryGadget, HmiTextProperties.TextGadget.Name));
            }

            base.AdaptInstallCustomHooks(target);
        }

        #endregion

        #region helpermethods

        private void AdaptTextMenuEntryGadget(HmiTextMenuEntry source)
        {
            var target = HmiTextProperties.TextGadget.Get(source);
            // Skips entries with no gadget (null) and gadgets marked IImmutable.
            if(target != null && !(target is IImmutable))
            {
                AdaptDocumentPart(target);
            }
        }        

        #endregion        

        #region members

        List<IDisposable> m_Subscriptions;

        #endregion
    }

    #endregion
}
