using RALROVO.SharkPLC.IDE.Views.HmiEditor;
namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

    /// <summary>
    /// Root of the text menu tree. It never shows as a row itself; only its children are added to
    /// or removed from the editor.
    /// </summary>
    public class HmiTextRootMenuEntryView : HmiTextMenuEntryView
    {
        public const string DefaultViewKey = "HMI_TEMPLATE_EDITOR_TEXT_ROOT_ENTRY_VIEW";

        public HmiTextRootMenuEntryView(HmiTextRootMenuEntry model)
            : base(model, DefaultViewKey)
        {
        }

        /// <summary>
        /// Always true to indicate root is expanded
        /// </summary>
        public override bool IsExpanded
        {
            get
            {
                return true;
            }
            // Assignments are ignored so the root cannot be collapsed.
            set
            {
            }
        }

        protected override void _AddSelfAndVisibleChildren(HmiTemplateEditorView root)
        {
            //root doesn't get added, just the childs
            this.AddVisibleChildren(root);
        }

        protected override void _RemoveSelfAndVisibleChildren(HmiTemplateEditorView root)
        {
            //root doesn't get added, just the childs
            this.RemoveVisibleChildren(root);
        }

        /// <summary>
        /// Left empty so root property changes do not go through the base handling.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
        }
    }
}
