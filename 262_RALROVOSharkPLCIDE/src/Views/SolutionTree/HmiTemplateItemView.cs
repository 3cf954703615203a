/*
 * Shows an HMI text template item in the solution tree. Its name postfix comes from the item's
 * document when that document is an HmiTextTemplate. Paste, delete and copy are refused unless the
 * default editing mode is current, and otherwise follow the base rules.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    /// <summary>
    /// view for HMI text template items in the SolutionTree
    /// </summary>
    internal class HmiTemplateItemView : SolutionItemView
    {
        /// <summary>
        /// default view key
        /// </summary>
        public new const string DefaultViewKey = "HMI_TEMPLATE_ITEM_VIEW";

        /// <summary>
        /// ctor
        /// </summary>
        public HmiTemplateItemView(Item item)
            : base(item)
        {
        }

        /// <summary>
        /// Fetches the document on every access, so the result is null when the document is not an
        /// HmiTextTemplate.
        /// </summary>
        private HmiTextTemplate Template => WrappedItem.GetDocument() as HmiTextTemplate;

        /// <summary>
        /// A null Template fails the pattern match, so the base postfix is used.
        /// </summary>
        public override string NamePostfix => Template is HmiTextTemplate template ? template.Postfix : base.NamePostfix;

        public override bool CanPaste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o)
        {
            if (!EditingModes.Default.IsCurrent())
                return false;

            return base.CanPaste(o);
        }

        public override bool CanDelete()
        {
            if (!EditingModes.Default.IsCurrent())
                return false;

            return base.CanDelete();
        }

        public override bool CanCopy()
        {
            if (!EditingModes.Default.IsCurrent())
                return false;

            return base.CanCopy();
        }
    }
}
