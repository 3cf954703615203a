/*
 * Presents one HMI text gadget definition as an entry in the gadget explorer. It shows a name, an
 * icon with a fallback image and a colour overlay from application resources. Columns that only
 * make sense for a placed gadget stay null. The entry can be dragged and copied but accepts no
 * paste. Its add command creates a fresh default instance of the definition's type and pastes it
 * into each active HMI template editor. Selecting and deselecting the entry attaches and detaches
 * its lookup under the enclosing gadget explorer tool's lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Controls.Wpf.HmiDragAndDrop;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using RALROVO.ApplicationModel;
using static RALROVO.Controls.Wpf.BitmapCache;
using static RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiGadgetExplorerCommands;
#pragma warning disable 1591

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public class HmiTextGadgetView : HmiGadgetViewBase, IHmiDragSource, ISelectable, ICopyPaste
    {
        /// <summary>
        /// Loaded once for all instances and used by Image whenever the definition has no icon of
        /// its own.
        /// </summary>
        private static BitmapSource m_blackBoxImage = GetCreate(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/blackBox.png"));

        public override string Name => WrappedItem.Name;

        public override BitmapSource Image => m_Image ?? m_blackBoxImage;

        /// <summary>
        /// Null when the definition has no empty instance.
        /// </summary>
        public string FormatForLcd => WrappedItem.EmptyInstance?.FormatForLcd;

        /// <summary>
        /// A definition is not bound to a variable, PLC or user group, so these members return
        /// null.
        /// </summary>
        public string Variable => null;

        public string TextGadgetType => WrappedItem.Name;
        public BitmapSource TextGadgetIcon => Image;
        public string Plc => null;
        public string UserGroup => null;

        public bool IsDragDropPreview { get; private set; }

        private BitmapSource m_Image;

        public override SolidColorBrush ColorOverlay => (SolidColorBrush) Application.Current.FindResource("Hmi_TextGadgetColor");

        /// <summary>
        /// Casts the base item to the typed definition. The cast gives null if the base item is of
        /// another type.
        /// </summary>
        public new IHmiTextGadgetDefinition WrappedItem => base.WrappedItem as IHmiTextGadgetDefinition;

        public HmiTextGadgetView(IHmiTextGadgetDefinition wrappedItem) : base("HMIGADGETEXPLORER", wrappedItem)
        {
            // The icon is converted once here. Without one, Image falls back to the shared black
            // box image.
            m_Image = wrappedItem.Icon != null ? GetCreate(wrappedItem.Icon) : null;
        }


        protected override void InitCommands()
        {
            base.InitCommands();
            // The add command is enabled only while the global solution command predicate allows
            // it.
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(AddGadget, x =>
                {
                    // Editors come from the global "editor" lookup, are filtered to active HMI
                    // template editors, and are materialized into a list before any paste runs.
                    // Each paste runs inside its own ChangeContext.
                    foreach(var editor in GlobalContext.LookupManager.GlobalLookup["editor"]
                        .OfType<Editor>()
                        .Select(e => e.ViewModel)
                        .OfType<HmiTemplateEditorView>()
                        .Where(editor => editor.IsActive)
                        .ToList())
                    using(new ChangeContext("HmiGadgetExplorer-AddGadget"))
                    {
                        // A separate copy is made for each editor, so no two editors receive the
                        // same instance.
                        var copy = Copy();
                        // If the copy is null or the editor refuses it, that editor is skipped.
                        // Otherwise its selection is cleared before the new gadget is pasted.
                        if(editor.CanPaste(copy))
                        {
                            editor.DeselectAll();
                            editor.Paste(copy);
                        }
                    }
                }, x => SolutionRules.GlobalSolutionCommandCanExecutePredicate())
            });
        }


        protected override void OnSelected()
        {
            // Only entries placed under a HmiGadgetExplorerTool take part. Elsewhere, selection
            // changes nothing in the lookups.
            var predecessor = ViewHelpers.GetPredecessor<HmiGadgetExplorerTool>(this);
            if(predecessor != null)
            {
                // The entry's lookup becomes a child of the tool's lookup. OnDeselected removes it
                // again, so the two overrides must stay paired.
                GlobalContext.LookupManager.GetLookup(predecessor, true).AddChild(Lookup);
            }
        }

        protected override void OnDeselected()
        {
            var predecessor = ViewHelpers.GetPredecessor<HmiGadgetExplorerTool>(this);
            if(predecessor != null)
            {
                GlobalContext.LookupManager.GetLookup(predecessor, true).RemoveChild(Lookup);
            }
        }

        #region IHmiDragSource implementation

        /// <summary>
        /// A drop hands the target the definition, not this view.
        /// </summary>
        public object DragTarget => WrappedItem;

        public bool TranslateDragStartMousePosition => false;

        public bool CanDragCopy() => true;

        public bool CanDragMove() => CanDragCopy();

        /// <summary>
        /// Drops dragged items that are not text gadget views, so a mixed selection drags only
        /// these entries.
        /// </summary>
        public IHmiDragSource[] CleanupDraggedItems(IHmiDragSource[] dirtyEntries) => dirtyEntries.OfType<HmiTextGadgetView>().ToArray();

        public IHmiDragSource[] GetExtraPreviewItems(IHmiDragSource[] draggedEntries)
        {
            // Marks the dragged entries as previews and returns the same array, adding no extra
            // items.
            foreach(var ds in draggedEntries.OfType<HmiTextGadgetView>())
                ds.IsDragDropPreview = true;
            return draggedEntries;
        }

        #endregion

        #region ICopyPaste

        public bool CanCopy() => true;

        public IRalrovoSerializable Copy()
        {
            // Copying creates a new default instance of the gadget's type; the result is null if
            // that type does not implement IRalrovoSerializable.
            return Activator.CreateInstance(WrappedItem.Type) as IRalrovoSerializable;
        }

        public bool CanPaste(IRalrovoSerializable o) => false;//Pasting to the gadgetExplorer is not allowed

        public void Paste(IRalrovoSerializable o)
        {
        }

        #endregion
    }
}
