/*
 * Backs the HMI preview tool window, which shows the selected HMI text entry and its neighbours as
 * LCD rows. UpdatePreview hands each update to a floodgate, which later calls
 * UpdatePreviewInternal. ProcessPreviewDataUpdate then either just rebuilds the rows or, when the
 * editor registration changed, resubscribes. It watches the registration's ActiveTarget and
 * ActivePlatform, and through them the target device's hardware capabilities. Those capabilities
 * supply the row count and the characters per row. UpdateRows fills Entries with
 * TextEntryPreviewView rows or the shared empty placeholder, and UpdateMaxLcdLength pushes width
 * changes into them. The view also registers itself in the global lookup and declares the HMI
 * editor ribbon items.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Hmi.Base;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    [ToolView("Anchorables")]
    public class HmiEditorPreviewView : ViewModelBase, IToolView
    {
        /// <summary>
        /// Also used as the view key of every TextEntryPreviewView row this view creates.
        /// </summary>
        public const string DefaultViewKey = "HMIPREVIEW";
        /// <summary>
        /// Per-view lookup: it is added to the global lookup at construction and to the UI context
        /// lookup each time the view gets focus.
        /// </summary>
        volatile LookupBase m_Lookup;

        public HmiEditorPreviewView()
        {
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, (x) => new CompositeLookup());
            // Registers this view in its own lookup under the "CoolToolView" key.
            m_Lookup.SetValue("CoolToolView", this);

            m_Entries = new ObservableCollectionImpl<IHmiTextEditorPreviewView>();
            // Every update passes through this floodgate, which runs UpdatePreviewInternal with
            // one update item and also tracks the DragAndDropContext.
            m_Floodgate = new ContextFloodgateForSingleItem<HmiTextPreviewUpdateData>(UpdatePreviewInternal);
            m_Floodgate.TrackContext<DragAndDropContext>(null);
            GlobalContext.LookupManager.GlobalLookup.AddChild(m_Lookup);
        }

        /// <summary>
        /// The update last applied; null means nothing to preview, which is what HasData reports.
        /// </summary>
        HmiTextPreviewUpdateData m_LastUpdate;
        /// <summary>
        /// Written only by the MaxAllowedLcdLength getter, which stores each value it returns.
        /// </summary>
        int m_MaxAllowedLcdLength;

        ContextFloodgateForSingleItem<HmiTextPreviewUpdateData> m_Floodgate;
        ObservableCollectionImpl<IHmiTextEditorPreviewView> m_Entries;
        public IObservableList<IHmiTextEditorPreviewView> Entries
        {
            get { return m_Entries; }
        }

        public bool HasData
        {
            get { return m_LastUpdate != null; }
        }

        /// <summary>
        /// Returns the current characters-per-row value while an update is present, otherwise 0.
        /// </summary>
        public int MaxAllowedLcdLength
        {
            get
            {
                if (m_LastUpdate != null)
                {
                    return m_MaxAllowedLcdLength = m_WarningLength;
                }
                return m_MaxAllowedLcdLength = 0;
            }
        }

        /// <summary>
        /// Callers never process directly; the work happens in UpdatePreviewInternal when the
        /// floodgate proceeds. Passing null clears the preview.
        /// </summary>
        public void UpdatePreview(HmiTextPreviewUpdateData update)
        {
            m_Floodgate.ProceedWhenPossible(update);
        }

        void UpdatePreviewInternal(HmiTextPreviewUpdateData update)
        {
            var prevUpdate = m_LastUpdate;
            // Stored before processing because UpdateRows reads the selected entry from
            // m_LastUpdate.
            m_LastUpdate = update;
            ProcessPreviewDataUpdate(prevUpdate, update);
            // HasData is raised only when the update flips between null and non-null.
            if ((prevUpdate == null) != (update == null))
            {
                RaisePropertyChanged(nameof(HasData));
            }
        }

        /// <summary>
        /// Registrations are compared by reference, and two null registrations count as equal. When
        /// they are equal, only the rows are rebuilt for the new selection. When they differ, both
        /// subscriptions are dropped and rebuilt for the new registration. With no new
        /// registration, the row count and width fall back to 0.
        /// </summary>
        void ProcessPreviewDataUpdate(HmiTextPreviewUpdateData previous, HmiTextPreviewUpdateData current)
        {
            IEditorRegistration prevEditorRegistration = null;
            IEditorRegistration currEditorRegistration = null;
            if (previous != null)
            {
                prevEditorRegistration = previous.EditorRegistration;
            }
            if (current != null)
            {
                currEditorRegistration = current.EditorRegistration;
            }
            if (prevEditorRegistration == currEditorRegistration)
            {
                UpdateRows();
                return;
            }

            // The capabilities subscription belongs to the old registration's device, so it is
            // dropped along with the registration subscription.
            if (m_DeviceCapabilitiesChangedSubscription != null)
            {
                m_DeviceCapabilitiesChangedSubscription.Dispose();
                m_DeviceCapabilitiesChangedSubscription = null;

            }
            if (m_EditorRegistrationSubscription != null)
            {
                m_EditorRegistrationSubscription.Dispose();
                m_EditorRegistrationSubscription = null;
            }
            if (currEditorRegistration != null)
            {
                // Subscribe to changes if editor registration changes
                m_EditorRegistrationSubscription = currEditorRegistration.AddPropertyChangedHandler(
                    OnEditorRegistrationChanged,
                    nameof(IEditorDeployContext.ActiveTarget),
                    nameof(IEditorDeployContext.ActivePlatform));
                // Subscribe to changes of target capabilities and call handler initially
                OnEditorRegistrationChanged(currEditorRegistration);
                // Needed even after the handler above, because that handler rebuilds rows only
                // when the row count changes; a new selection with an unchanged row count would
                // otherwise keep stale rows.
                UpdateRows();
                return;
            }

            // Each reset runs only when the value is non-zero. Setting 0 rows makes UpdateRows
            // leave Entries empty.
            if (m_RowCount != 0)
            {
                m_RowCount = 0;
                UpdateRows();
            }
            if (m_WarningLength != 0)
            {
                m_WarningLength = 0;
                UpdateMaxLcdLength(0);
            }
        }

        /// <summary>
        /// Number of preview rows, taken from the device's "previewrows" capability; 0 means no
        /// rows.
        /// </summary>
        int m_RowCount;
        /// <summary>
        /// Characters per LCD row, taken from the device's "chars" capability; 0 when unknown.
        /// </summary>
        int m_WarningLength;
        IDisposable m_EditorRegistrationSubscription;
        IDisposable m_DeviceCapabilitiesChangedSubscription;

        /// <summary>
        /// Runs once when a registration is first subscribed, and again whenever its ActiveTarget
        /// or ActivePlatform changes.
        /// </summary>
        void OnEditorRegistrationChanged(IEditorRegistration editorRegistration)
        {
            var device = editorRegistration.ActiveTarget;
            var activePlatform = editorRegistration.ActivePlatform;

            // The previous device subscription goes to DisposeHelpers.Cleanup ahead of the early
            // return below, so this happens even when no new subscription is made.
            DisposeHelpers.Cleanup(ref m_DeviceCapabilitiesChangedSubscription);

            // When either is absent, the rows and width are cleared. The lookup below uses both
            // values, so both are needed to get here.
            if (activePlatform == null || device == null)
            {
                OnDeviceCapabilitiesChanged(null, null, null);
                return;
            }
            var capsKeyRoot = DeployPlatformsManager.Current.GetCapsKey(activePlatform.Platform, DeployPlatformsHmiEditor.LCDPlatform);
            // With a caps key root of "K", the keys become "K.chars" and "K.previewrows".
            // Invariant culture keeps the format independent of the UI language.
            var charKey = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.chars", capsKeyRoot);
            var rowKey = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.previewrows", capsKeyRoot);
            // Two sources feed the same handler: a change of the device's HwCapabilities property,
            // and the global HWCapabilitiesChanged event filtered to this device and delivered on
            // the UI thread. Both are combined so they can be released as one.
            m_DeviceCapabilitiesChangedSubscription = RALROVO.Core.Utility.CompoundDisposable.Create(device.AddPropertyChangedHandler(
                x => OnDeviceCapabilitiesChanged(x, charKey, rowKey), TerminalProperties.HwCapabilities.Name),
                HwEvents.HWCapabilitiesChanged.Subscribe(x => OnDeviceCapabilitiesChanged(x, charKey, rowKey), ThreadOption.UIThread, (x) => x == device));
            // Applies the device's current capabilities right away instead of waiting for the
            // first change.
            OnDeviceCapabilitiesChanged(device, charKey, rowKey);
        }

        /// <summary>
        /// A null device or a missing key yields 0. Rows are applied before width, so rebuilt rows
        /// first get the old width and then receive the new one through UpdateMaxLcdLength.
        /// </summary>
        void OnDeviceCapabilitiesChanged(Item device, string charsKey, string rowsKey)
        {
            var rows = 0;
            var chars = 0;
            if (device != null)
            {
                rows = TerminalProperties.HwCapabilities.Get(device).TryGetValue<int>(rowsKey, 0);
                chars = TerminalProperties.HwCapabilities.Get(device).TryGetValue<int>(charsKey, 0);
            }
            if (rows != m_RowCount)
            {
                m_RowCount = rows;
                UpdateRows();
            }
            if (chars != m_WarningLength)
            {
                m_WarningLength = chars;
                UpdateMaxLcdLength(chars);
            }
        }

        /// <summary>
        /// Builds a window of m_RowCount rows: the previous sibling, the selected entry, then the
        /// following siblings. For example, 4 rows with the selection at index 3 give children 2,
        /// 3, 4 and 5. With 1 row, only the selection is shown.
        /// </summary>
        private void UpdateRows()
        {
            var selectedEntry = m_LastUpdate != null ? m_LastUpdate.SelectedEntry : null;
            var warningLength = m_WarningLength;

            var drivingEntries = new HmiTextMenuEntry[m_RowCount];
            if (selectedEntry != null)
            {
                var parent = selectedEntry.ParentEntry;
                // A selected entry without a parent leaves every slot null, so all rows become
                // placeholders.
                if (parent != null)
                {
                    var idx = selectedEntry.GetIndex();
                    var j = 0;
                    if (m_RowCount > 1)
                    {
                        // At index 0, ElementAtOrDefault(-1) gives null, and the slot becomes an
                        // empty placeholder; indexes past the last child behave the same. Children
                        // that are not HmiTextMenuEntry also become null through the as cast.
                        drivingEntries[j++] = parent.Children.ElementAtOrDefault(idx - 1) as HmiTextMenuEntry;
                    }
                    if (m_RowCount > 0)
                    {
                        drivingEntries[j++] = selectedEntry;
                    }
                    if (m_RowCount > 2)
                    {
                        for (int i = 1; i <= m_RowCount - 2; i++)
                        {
                            drivingEntries[j++] = parent.Children.ElementAtOrDefault(idx + i) as HmiTextMenuEntry;
                        }
                    }
                }
            }

            // The rows are rebuilt from scratch, and each new row view takes the width as it
            // stands now.
            m_Entries.Clear();
            foreach (var x in drivingEntries)
            {
                if (x != null)
                {
                    m_Entries.Add(new TextEntryPreviewView(x, warningLength));
                }
                else
                {
                    m_Entries.Add(EmptyHmiTextEditorPreviewView.Instance);
                }
            }
        }

        /// <summary>
        /// Each row re-cuts its own text; the shared placeholder is updated once, which covers all
        /// empty rows.
        /// </summary>
        void UpdateMaxLcdLength(int newLength)
        {
            foreach (var entry in m_Entries)
            {
                entry.UpdateOverlap(newLength);
            }
            EmptyHmiTextEditorPreviewView.Instance.UpdateDummyText(newLength);
        }

        #region IToolView Implementation

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HwTools_Overrides = MenuPart.ModifyShow(MenuPathsDeployPlatforms.RM_DeployPlatforms, HmiContextMenuPredicates.AnyHmiTextMenuEntryView);

        #region Ribbon

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_MenuGroup = MenuPart.Define(
            MenuPathsHmiText.RM_HmiEditor,
            GT._("HMI Editor"),
            string.Empty,
            null,
            false,
            false,
            HmiContextMenuPredicates.AnyHmiTextMenuEntryView | HmiContextMenuPredicates.AnyHmiTemplateEditorView);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_AddVariable_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPathsHmiText.RM_HmiEditor, "01 Add variable"),
            null,
            HmiEditorCommands.AddVariableEntry,
            GT._("Add variable"),
            GT._("Add variable entry"),
            "AddVariable",
            false,
            true,
            HmiContextMenuPredicates.AnyHmiTextMenuEntryView | HmiContextMenuPredicates.AnyHmiTemplateEditorView);

        /// <summary>
        /// Shown only where the simple-mode template predicate also holds, in either editor view.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_AddTemplate_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPathsHmiText.RM_HmiEditor, "02 Add template"),
            null,
            HmiEditorCommands.AddHmiTemplateEntry,
            GT._("Add template"),
            GT._("Add HMI template entry"),
            "AddTextTemplate",
            false,
            true,
            (HmiContextMenuPredicates.AnyHmiTextMenuEntryView & HmiRibbonMenuPredicates.AddTemplateSimpleModePredicate) |
            (HmiContextMenuPredicates.AnyHmiTemplateEditorView & HmiRibbonMenuPredicates.AddTemplateSimpleModePredicate));

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_MoveUp_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPathsHmiText.RM_HmiEditor, "03 Move up"),
            null,
            HmiEditorCommands.MoveUp,
            GT._("Move up"),
            GT._("Move entry up"),
            "MoveUp",
            HmiContextMenuPredicates.AnyHmiTextMenuEntryView | HmiContextMenuPredicates.AnyHmiTemplateEditorView);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_MoveDown_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPathsHmiText.RM_HmiEditor, "04 Move down"),
            null,
            HmiEditorCommands.MoveDown,
            GT._("Move down"),
            GT._("Move entry down"),
            "MoveDown",
            HmiContextMenuPredicates.AnyHmiTextMenuEntryView | HmiContextMenuPredicates.AnyHmiTemplateEditorView);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_MoveIn_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPathsHmiText.RM_HmiEditor, "05 Move in"),
            null,
            HmiEditorCommands.EntryMoveIn,
            GT._("Move in"),
            GT._("Move entry in"),
            "MoveIn",
            HmiContextMenuPredicates.AnyHmiTextMenuEntryView | HmiContextMenuPredicates.AnyHmiTemplateEditorView);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiEditor_MoveOut_MenuItem = MenuPart.Define(
            MenuPath.Create(MenuPathsHmiText.RM_HmiEditor, "06 Move out"),
            null,
            HmiEditorCommands.EntryMoveOut,
            GT._("Move out"),
            GT._("Move entry out"),
            "MoveOut",
            HmiContextMenuPredicates.AnyHmiTextMenuEntryView | HmiContextMenuPredicates.AnyHmiTemplateEditorView);
        #endregion

        public ToolViewDock DefaultDock
        {
            get { return ToolViewDock.Right; }
        }

        /// <summary>
        /// The volatile field is read once into a local so the null check and the use see the same
        /// value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            var lookup = m_Lookup;
            if (lookup != null)
                GlobalContext.LookupManager.UIContextLookup.AddChild(lookup);
        }

        public System.Collections.Generic.IEnumerable<ModeIdentity> Modes
        {
            get { return GlobalContext.ModeManager.Modes; }
        }

        public string Name
        {
            get { return GT._("HMI Preview"); }
        }

        private BitmapSource m_Icon;
        public BitmapSource Icon
        {
            // Loaded on first access and then kept in m_Icon.
            get { return m_Icon ?? (m_Icon = RALROVO.Controls.Wpf.BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmiPreview_16_enabled.png", BitmapCachingOptions.KeepTransientObjectsOnly)); }
        }

        public string Id { get { return "HMI_PREVIEW"; } }
        #endregion
    }
}
