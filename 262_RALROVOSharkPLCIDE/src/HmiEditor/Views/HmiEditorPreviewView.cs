/*
 * A dockable tool view that previews how the selected HMI text entry and its neighbours look on
 * the controller's LCD. Updates come in through UpdatePreview and go to a floodgate that tracks
 * the drag-and-drop context and was built with _UpdatePreview as its action. That method rebuilds
 * the Entries rows around the selection and then pushes the warning length into every row through
 * UpdateOverlap. The static fields register the HMI Editor ribbon group and its commands for HMI
 * menu entry and template editor views. The constructor puts the view's lookup into the global
 * lookup, and each focus adds it to the UI context lookup.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    using System.Linq;

    using RALROVO.AplicationModel.Hmi.Base;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.Lookup;
    using RALROVO.Core.Collections;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.Menu;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Core;
    using System.Windows.Media.Imaging;

    [ToolView("Anchorables")]
    public class HmiEditorPreviewView : RALROVO.ApplicationModel.ViewModelBase, IToolView
    {
        /// <summary>
        /// Ribbon group that holds the items below, offered when the context is an HMI menu entry
        /// view or an HMI template editor view.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_MenuGroup = MenuPart.Define(
            MenuPaths.RM_HmiEditor,
            GT._("HMI Editor"),
            string.Empty,
            null,
            false,
            false,
            HmiContextMenuPredicates.HmiMenuEntryViewPredicate | HmiContextMenuPredicates.HmiTemplateEditorViewPredicate);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_AddVariable_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPaths.RM_HmiEditor, "01 Add variable"),
            null,
            HmiEditorCommands.AddVariableEntry,
            GT._("Add variable"),
            GT._("Add variable entry"),
            "AddVariable",
            false,
            true,
            HmiContextMenuPredicates.HmiMenuEntryViewPredicate | HmiContextMenuPredicates.HmiTemplateEditorViewPredicate);

        /// <summary>
        /// Unlike the other items, this one also requires AddTemplateSimpleModePredicate, which
        /// rejects it in simple mode when the edited template is a Mode template.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_AddTemplate_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPaths.RM_HmiEditor, "02 Add template"),
            null,
            HmiEditorCommands.AddHmiTemplateEntry,
            GT._("Add template"),
            GT._("Add HMI template entry"),
            "AddTextTemplate",
            false,
            true,
            (HmiContextMenuPredicates.HmiMenuEntryViewPredicate & HmiRibbonMenuPredicates.AddTemplateSimpleModePredicate)
            | (HmiContextMenuPredicates.HmiTemplateEditorViewPredicate & HmiRibbonMenuPredicates.AddTemplateSimpleModePredicate));

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_MoveDown_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPaths.RM_HmiEditor, "03 Move down"),
            null,
            HmiEditorCommands.EntryMoveDown,
            GT._("Move down"),
            GT._("Move entry down"),
            "MoveDown",
            HmiContextMenuPredicates.HmiMenuEntryViewPredicate | HmiContextMenuPredicates.HmiTemplateEditorViewPredicate);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_MoveUp_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPaths.RM_HmiEditor, "04 Move up"),
            null,
            HmiEditorCommands.EntryMoveUp,
            GT._("Move up"),
            GT._("Move entry up"),
            "MoveUp",
            HmiContextMenuPredicates.HmiMenuEntryViewPredicate | HmiContextMenuPredicates.HmiTemplateEditorViewPredicate);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_MoveIn_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPaths.RM_HmiEditor, "05 Move in"),
            null,
            HmiEditorCommands.EntryMoveIn,
            GT._("Move in"),
            GT._("Move entry in"),
            "MoveIn",
            HmiContextMenuPredicates.HmiMenuEntryViewPredicate | HmiContextMenuPredicates.HmiTemplateEditorViewPredicate);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_MoveOut_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPaths.RM_HmiEditor, "06 Move out"),
            null,
            HmiEditorCommands.EntryMoveOut,
            GT._("Move out"),
            GT._("Move entry out"),
            "MoveOut",
            HmiContextMenuPredicates.HmiMenuEntryViewPredicate | HmiContextMenuPredicates.HmiTemplateEditorViewPredicate);

        /// <summary>
        /// TextEntryPreviewView also passes this key to its base as its view key.
        /// </summary>
        public const string DefaultViewKey = "HMIPREVIEW";

        private LookupBase m_Lookup;

        public IObservableList<IHmiTextEditorPreviewView> Entries => this._Entries;

        /// <summary>
        /// True once a non-null update has been stored. RaiseChangedProperties announces a change
        /// only when that null state flips.
        /// </summary>
        public bool HasData
        {
            get
            {
                return this.m_LastUpdate != null;
            }
        }

        private int m_MaxAllowedLcdLength;

        private ObservableCollectionImpl<IHmiTextEditorPreviewView> _Entries;

        /// <summary>
        /// Reading the value also overwrites the backing field. With no update yet the value is 0.
        /// </summary>
        public int MaxAllowedLcdLength
        {
            get
            {
                if (this.m_LastUpdate != null)
                {
                    return this.m_MaxAllowedLcdLength = this.m_LastUpdate.WarningLength;
                }
                else
                {
                    return this.m_MaxAllowedLcdLength = 0;
                }
            }
        }

        /// <summary>
        /// The update last handed to _UpdatePreview. It may be null.
        /// </summary>
        private HmiEditorUpdate m_LastUpdate;

        private ContextFloodgateForSingleItem<HmiEditorUpdate> m_Floodgate;

        /// <summary>
        /// Goes through the floodgate rather than calling _UpdatePreview directly.
        /// </summary>
        public void UpdatePreview(HmiEditorUpdate update)
        {
            this.m_Floodgate.ProceedWhenPossible(update);
        }

        /// <summary>
        /// Row layout: the selection's predecessor, then the selection, then RowCount minus 2
        /// following siblings. Example: with RowCount 4 and the selection at index 2, rows show
        /// children 1, 2, 3 and 4. With RowCount 1 only the selection is shown.
        /// </summary>
        public void _UpdatePreview(HmiEditorUpdate update)
        {
            // The old update is kept so RaiseChangedProperties can tell whether HasData flipped.
            HmiEditorUpdate previousUpdate = this.m_LastUpdate;
            this.m_LastUpdate = update;
            // For a null update or no selection the rows stay as they are, but m_LastUpdate is
            // still replaced and change notification still runs.
            if (update != null && update.SelectedEntry != null)
            {
                HmiTextMenuEntry selectedEntry = update.SelectedEntry;

                // A parent-less entry has no siblings to list. This early return also skips
                // RaiseChangedProperties, even though m_LastUpdate was already replaced.
                if (selectedEntry.ParentEntry == null)
                {
                    return;
                }

                while (this._Entries.Count > update.RowCount)
                {
                    this._Entries.RemoveAt(0);
                }

                while (this._Entries.Count < update.RowCount)
                {
                    this._Entries.Add(EmptyHmiTextEditorPreviewView.Empty);
                }

                var entriesToShow = new List<HmiTextMenuEntry>();

                // This index is the offset used to pick neighbours from ParentEntry.Children.
                var selectedEntryIndex = selectedEntry.GetIndex();
               
                // For the first child, index minus 1 is -1, and ElementAtOrDefault returns null
                // there, which becomes a blank row.
                if (update.RowCount > 1)
                {
                    //add predecessor
                    entriesToShow.Add(selectedEntry.ParentEntry.Children.ElementAtOrDefault(selectedEntryIndex - 1) as HmiTextMenuEntry);
                }

                if (update.RowCount > 0)
                {
                    //add selected entry
                    entriesToShow.Add(selectedEntry);
                }

                if (update.RowCount > 2)
                {
                    // Example: RowCount 3 adds only index plus 1. Indexes past the last child
                    // yield null and become blank rows.
                    for (int i = 1; i <= update.RowCount - 2; i++)
                    {
                        entriesToShow.Add(selectedEntry.ParentEntry.Children.ElementAtOrDefault(selectedEntryIndex + i) as HmiTextMenuEntry);
                    }
                }

                //reset display
                this._Entries.RemoveRange(this._Entries.ToList());

                foreach (var hmiTextEntry in entriesToShow)
                {
                    // Null slots, whether a missing neighbour or a child that is not an
                    // HmiTextMenuEntry, get the shared placeholder so the row count stays
                    // RowCount.
                    if (hmiTextEntry != null)
                    {
                        // Each shown entry gets a fresh row view, cut to the update's warning
                        // length.
                        this._Entries.Add(new TextEntryPreviewView(hmiTextEntry, update.WarningLength));
                    }
                    else
                    {
                        this._Entries.Add(EmptyHmiTextEditorPreviewView.Empty);
                    }
                }
            }

            this.RaiseChangedProperties(previousUpdate, this.m_LastUpdate);
        }

        /// <summary>
        /// This also reaches the shared Empty placeholder, which resizes its dot string for all
        /// blank rows at once.
        /// </summary>
        private void UpdateMaxLcdLength(int newLength)
        {
            foreach (var entry in this._Entries)
            {
                entry.UpdateOverlap(newLength);
            }
        }

        private void RaiseChangedProperties(HmiEditorUpdate oldData, HmiEditorUpdate newData)
        {
            // No data before and none now, so nothing changes.
            if (oldData == null && newData == null)
            {
                return;
            }

            //XOR
            if (oldData == null ^ newData == null)
            {
                // Raised only when exactly one side is null, that is when HasData flips.
                this.RaisePropertyChanged("HasData");
            }

            // This runs on every update with data. Rows whose length already matches ignore it in
            // UpdateOverlap.
            if (this.HasData)
            {
                this.UpdateMaxLcdLength(this.m_LastUpdate.WarningLength);
            }
        }

        /// <summary>
        /// Entries is created before the floodgate so _UpdatePreview always has a collection to
        /// work on.
        /// </summary>
        public HmiEditorPreviewView()
        {
            //create lookup
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, x => new CompositeLookup(), true);
            // The view stores itself in its own lookup under this key.
            m_Lookup.SetValue("CoolToolView", this);
          
            //init collections
            this._Entries = new ObservableCollectionImpl<IHmiTextEditorPreviewView>();

            this.m_Floodgate = new ContextFloodgateForSingleItem<HmiEditorUpdate>(this._UpdatePreview);
            // The floodgate tracks DragAndDropContext, with null passed for both of its other
            // arguments.
            this.m_Floodgate.TrackContext<DragAndDropContext>(null, null);

            //add to lookuphierarchy
            GlobalContext.LookupManager.GlobalLookup.AddChild(this.m_Lookup);
        }

        /// <summary>
        /// On each focus the lookup is added to the UI context lookup.
        /// </summary>
        protected override void OnFocused()
        {
            GlobalContext.LookupManager.UIContextLookup.AddChild(this.m_Lookup);
        }

        public ToolViewDock DefaultDock
        {
            get
            {
                return ToolViewDock.Bottom;
            }
        }

        /// <summary>
        /// Every mode known to the mode manager is returned.
        /// </summary>
        public IEnumerable<ModeIdentity> Modes
        {
            get
            {
                return GlobalContext.ModeManager.Modes;
            }
        }

        public string Name
        {
            get
            {
                return GT._("HMI Preview");
            }
        }

        private BitmapSource m_Icon;

        public BitmapSource Icon
        {
            get
            {
                // The icon is built from the pack URI on first access and cached after that.
                if (m_Icon == null)
                {
                    m_Icon = new BitmapImage(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmiPreview_16_enabled.png"));
                }

                return m_Icon;
            }
        }

        public string Id => "HMI_PREVIEW";
    }
}
