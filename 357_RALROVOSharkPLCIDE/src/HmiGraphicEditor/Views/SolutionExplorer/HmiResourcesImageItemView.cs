/*
 * Adds a context-menu rule that shows Open Editor for hmi_graphic_template items. It also defines
 * the solution-tree view for HMI image resources, whose paste checks and paste actions defer to
 * SolutionRules.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.SolutionExplorer
{
    #region Context menu

    public static class HmiGraphicTemplateItemViewContextMenu
    {
        #region -  CM_OpenEditor  -

        /// <summary>
        /// The predicate holds when any item in the current context is of type
        /// hmi_graphic_template.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_OpenEditorMenuItem
            = MenuPart.ModifyShow(SolutionMenuPaths.CM_OpenEditor, PredicateSources.Contexts.Any(IsItem.OfType("hmi_graphic_template")));// "Open Editor"

        #endregion

    }
    #endregion
    public class HmiResourcesImageItemView : SolutionItemView, IExplorerDragSource
    {
        public HmiResourcesImageItemView(Item item) : base(item)
        {
        }

        #region Implementation of IExplorerDragSource

        public bool IsAdornerContent
        {
            get { return false; }
        }

        #endregion

        #region Implementation of ICopyPaste

        public override bool CanCopy()
        {
            return EditingModes.Default.IsCurrent();
        }

        /// <summary>
        /// Pasting needs an Item payload. SolutionRules then decides, given the parent view as
        /// container, this item as target and the payload.
        /// </summary>
        public override bool CanPaste(IRalrovoSerializable o)
        {
            return o is Item && SolutionRules.CanPaste(ParentInfo.Parent as ICopyPaste, this.WrappedItem, (Item)o);
        }

        public override IRalrovoSerializable Copy()
        {
            // Hands out the wrapped item itself; this method makes no copy.
            return this.WrappedItem;
        }

        public override void Paste(IRalrovoSerializable o)
        {
            // Non-Item payloads are ignored, which matches CanPaste returning false for them.
            if (o is Item)
            {
                SolutionRules.Paste(ParentInfo.Parent as ICopyPaste, this.WrappedItem, (Item)o);
            }
        }
        #endregion
    }
}
