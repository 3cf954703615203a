using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text
{
    /// <summary>
    /// A page of a graphic HMI template that shows a text menu: the text template it is built from
    /// (<see cref="TextMenuGraphicEditorPageProperties.TextTemplateProperty"/>) laid out over the
    /// page. Its properties are stored in the page's property dictionary, written and read by the
    /// base (the element name and type guid are those the text-menu conversion task writes).
    /// </summary>
    [SerializationGuid("17dfd002-bb97-45d4-b021-9f1ec9757b83")]
    public class TextMenuGraphicEditorPage : GraphicEditorPageBase
    {
        /// <summary>
        /// A page without a text template shows nothing (and is deleted without asking).
        /// </summary>
        public override bool IsEmpty => TextMenuGraphicEditorPageProperties.TextTemplateProperty.Get(this) == null;

        /// <summary>
        /// The page holds no gadgets of its own to carry errors or warnings.
        /// </summary>
        public override void ClearErrorsAndWarning()
        {
        }

        /// <summary>
        /// The text menu takes the whole page.
        /// </summary>
        public override int GetUsedWidth() => (int)Width;

        public override int GetUsedHeight() => (int)Height;

        public override GraphicEditorPageBase Clone()
        {
            var clone = new TextMenuGraphicEditorPage();
            RALROVO.ApplicationModel.Infrastructure.Document.Factory.Current.DeepInto(this, clone);
            return clone;
        }
    }
}
