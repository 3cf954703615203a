/*
 * Presents the root of an HMI text menu in the template editor. It always reports itself as
 * expanded, and setting IsExpanded is ignored. When added or removed it handles only its visible
 * children, never a row of its own. Property changes of the wrapped root entry are ignored.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public class HmiTextRootMenuEntryView : HmiTextMenuEntryView
    {
        public const string DefaultViewKey = "HMI_TEMPLATE_EDITOR_TEXT_ROOT_ENTRY_VIEW";

        public HmiTextRootMenuEntryView(HmiTextRootMenuEntry model)
            : base(model, DefaultViewKey)
        {
        }


        public override bool IsExpanded
        {
            get { return true; }
            set { }
        }

        protected override void _AddSelfAndVisibleChildren(HmiTemplateEditorView root)
        {
            AddVisibleChildren(root);
        }

        protected override void _RemoveSelfAndVisibleChildren(HmiTemplateEditorView root)
        {
            RemoveVisibleChildren(root);
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
        }
    }
}
