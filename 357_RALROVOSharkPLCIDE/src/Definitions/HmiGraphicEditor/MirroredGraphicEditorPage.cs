/*
 * A page that stands in for another page rather than owning content. Its gadget collection is an
 * empty dummy, it reports zero used width and height, and it skips z-index updates. Clearing
 * errors and warnings also raises OnClearErrorsAndWarnings. Clone builds a new mirrored page and
 * deep-copies this one into it through the document Factory.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    [RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute("8C2537BF-1A93-496A-859C-DBF2A0EB03B0")]
    public class MirroredGraphicEditorPage : GraphicEditorPageImpl
    {
        public event EventHandler OnClearErrorsAndWarnings;

        public override int GetUsedHeight()
        {
            return 0;
        }

        public override int GetUsedWidth()
        {
            return 0;
        }

        public MirroredGraphicEditorPage()
        {
            Gadgets = RALROVO.Core.Collections.DummyObservable<GadgetBase>.Empty();
        }

        public override void ClearErrorsAndWarning()
        {
            base.ClearErrorsAndWarning();
            // The handler is copied to a local first so that an unsubscription between the null
            // check and the call cannot make the call hit null.
            var handler = OnClearErrorsAndWarnings;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void UpdateZIndexes()
        {
        }

        public override GraphicEditorPageBase Clone()
        {
            var copy = new MirroredGraphicEditorPage();
            ApplicationModel.Infrastructure.Document.Factory.Current.DeepInto(this, copy);

            return copy;
        }
    }
}
