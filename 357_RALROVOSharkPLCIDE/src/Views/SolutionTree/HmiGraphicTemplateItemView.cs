/*
 * A solution tree node for an HMI graphic template item. Its name postfix comes from the template
 * document when the wrapped item holds one.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using HmiGraphicEditor = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    internal class HmiGraphicTemplateItemView : SolutionItemView
    {
        public const string DefaultViewKey = "HMI_GRAPHIC_TEMPLATE_ITEM_VIEW";

        public HmiGraphicTemplateItemView(Item item) : base(item)
        {
        }

        private Definitions.HmiGraphicEditor.HmiGraphicTemplate Template => WrappedItem.GetDocument() as Definitions.HmiGraphicEditor.HmiGraphicTemplate;
        /// <summary>
        /// If the document is not an HmiGraphicTemplate, Template is null, the pattern fails, and
        /// the base postfix is used.
        /// </summary>
        public override string NamePostfix => Template is Definitions.HmiGraphicEditor.HmiGraphicTemplate template ? template.Postfix : base.NamePostfix;
    }
}
