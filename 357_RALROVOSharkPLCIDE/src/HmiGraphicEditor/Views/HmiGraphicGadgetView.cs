using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf;
using RALROVO.Controls.Wpf.HmiDragAndDrop;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Resources;
using Strings = RALROVO.SharkPLC.IDE.HmiGraphicEditor.Resources.Strings;
using RALROVO.SharkPLC.IDE.Views;
using System.Linq;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views
{
    /// <summary>
    /// HMI Graphic Gadget view
    /// </summary>
    public class HmiGraphicGadgetView : HmiGadgetViewBase, IHmiDragSource, ISelectable, ICopyPaste
    {
        /// <summary>
        /// Name of the gadget
        /// </summary>
        public override string Name
        {
            get { return WrappedItem.Name; }
        }

        /// <summary>
        /// Icon of the gadget
        /// </summary>
        public override System.Windows.Media.Imaging.BitmapSource Image
        {
            get
            {
                // Gadgets without an icon fall back to the shared black-box image, so the explorer
                // never shows an empty tile.
                return WrappedItem.Icon != null
                           ? RALROVO.Controls.Wpf.BitmapCache.GetCreate(WrappedItem.Icon)
                           : BlackBoxImage;
            }
        }

        /// <summary>
        /// Gadget object
        /// </summary>
        public new HmiGraphicGadgetDefinition WrappedItem
        {
            get
            {
                // Yields null if the base item is not a HmiGraphicGadgetDefinition; Name, Image,
                // DragTarget and Copy all dereference it without a check.
                return base.WrappedItem as HmiGraphicGadgetDefinition;
            }
        }

        /// <summary>
        /// Creates a new HMI Graphic Gadget view
        /// </summary>
        /// <param name="wrappedItem">Gadget to wrap</param>
        public HmiGraphicGadgetView(HmiGraphicGadgetDefinition wrappedItem)
            : base("HMIGADGETEXPLORER", wrappedItem)
        { }

        /// <summary>
        /// The color overlay used when the gadget is selected in the gadget explorer.
        /// </summary>
        public override System.Windows.Media.SolidColorBrush ColorOverlay
        {
            // Looked up on every read; FindResource throws if the application resources do not
            // define this key.
            get { return (SolidColorBrush)Application.Current.FindResource("Hmi_GraphicalGadgetColor"); }
        }

        /// <summary>
        /// Initializes the available commands for this gadget view.
        /// </summary>
        protected override void InitCommands()
        {
            base.InitCommands();
        }

        /// <summary>
        /// Adds this gadget's lookup to the owning explorer tool's lookup while selected, so
        /// consumers of that lookup see the selection.
        /// </summary>
        protected override void OnSelected()
        {
            // With no HmiGadgetExplorerTool above this view, selection changes nothing in any
            // lookup.
            HmiGadgetExplorerTool hmigetTool = (this.GetPredecessor<HmiGadgetExplorerTool>());
            if (hmigetTool != null)
                GlobalContext.LookupManager
                    .GetLookup(hmigetTool)
                    .AddChild(Lookup);
        }

        /// <summary>
        /// Mirrors OnSelected; the same tool lookup must be found so that the child added there is
        /// removed again.
        /// </summary>
        protected override void OnDeselected()
        {
            HmiGadgetExplorerTool hmigetTool = (this.GetPredecessor<HmiGadgetExplorerTool>());
            if (hmigetTool != null)
                GlobalContext.LookupManager
                    .GetLookup(hmigetTool)
                    .RemoveChild(Lookup);
        }

        /// <summary>
        /// The drag target which will be delivered to drag and drop event handlers.
        /// </summary>
        public object DragTarget
        {
            // Drop handlers receive the gadget definition itself, not this view.
            get { return WrappedItem; }
        }

        /// <summary>
        /// Determines whether the drag target should be relative to the drag start position/point.
        /// True if the gadget view's mouse position at the time the drag was initiated should be used as relative point during drag.
        /// False if the real drag start point should be used as relative point during drag.
        /// If false, when the target is dropped, the drag start mouse position is translated to the target's relative position.
        /// </summary>
        public bool TranslateDragStartMousePosition
        {
            // False: the real drag start point is used as the relative point, not the mouse
            // position inside this view.
            get { return false; }
        }

        /// <summary>
        /// Determines whether the entries can be copied by drag and drop.
        /// </summary>
        /// <returns>True if entry can be copied by drag and drop, false otherwise.</returns>
        public bool CanDragCopy()
        {
            // Dragging is only offered in the default editing mode; in every other mode both copy
            // and move are refused.
            return EditingModes.Default.IsCurrent();
        }

        /// <summary>
        /// Determines whether the entries can be moved by drag and drop.
        /// </summary>
        /// <returns>True if entry can be moved by drag and drop, false otherwise.</returns>
        public bool CanDragMove()
        {
            // Move follows the same rule as copy, so the two can never differ.
            return CanDragCopy();
        }

        /// <summary>
        /// Is called when dragging is aborted and any activity should be undone that has been done to the items being dragged.
        /// </summary>
        public IHmiDragSource[] CleanupDraggedItems(IHmiDragSource[] dirtyEntries)
        {
            // Keeps only gadget views; any other drag source in the batch is dropped from the
            // result. An empty input gives an empty array.
            var cleaned = dirtyEntries
                    .OfType<HmiGraphicGadgetView>()
                    .ToArray();
            return cleaned;
        }

        /// <summary>
        /// Is called after dragged items have been moved. Allows subclasses to implement specific view behaviour.
        /// </summary>
        /// <param name="draggedEntries">Entries that have been dragged and potentially dropped.</param>
        /// <returns>Items that should be shown in the preview, e.g. dragged items or their replacements.</returns>
        public IHmiDragSource[] GetExtraPreviewItems(IHmiDragSource[] draggedEntries)
        {
            return draggedEntries;
        }

        /// <summary>
        /// Determines whether the item can be copied
        /// </summary>
        /// <returns>true if the item can be copied, false otherwise</returns>
        public bool CanCopy()
        {
            return EditingModes.Default.IsCurrent();
        }

        /// <summary>
        /// Copies the item
        /// </summary>
        /// <returns>the copied item</returns>
        public IRalrovoSerializable Copy()
        {
            // The copy carries only the gadget's TypeId, not the definition, so pasting elsewhere
            // creates a fresh gadget of that type.
            return new GadgetBase(this.WrappedItem.TypeId);
        }

        /// <summary>
        /// Determines whether the item can be pasted
        /// </summary>
        /// <returns>true if the item can be pasted, false otherwise</returns>
        public bool CanPaste(IRalrovoSerializable o)
        {
            // Gadgets are a source only: nothing can ever be pasted onto one, so Paste is never
            // reached through CanPaste.
            return false;//no paste, only copy/drag and drop
        }

        /// <summary>
        /// Pastes the item
        /// </summary>
        public void Paste(IRalrovoSerializable o)
        {
        }
    }
}
