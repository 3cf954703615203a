/*
 * Runs a dialog for creating an HMI template, where the user names it, picks a display type and a
 * template type, and chooses the data source (function block, program, PLC, terminal or user
 * dataset) that the template type needs. Create builds the name validators, and the private
 * constructor restores earlier choices from static fields, builds five selector views, wires their
 * change notifications and attaches the name child dialog. Every relevant change leads into
 * UpdateResult, which recomputes the error messages, HasResult and the HmiTemplateInfo result. On
 * success it writes the choices back into the statics. ResetDefaultValues clears those statics
 * whenever a solution-loaded event arrives, so remembered choices carry across dialogs only within
 * one solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Hmi.Base.Resources;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Utility;
using Microsoft.Practices.Composite.Presentation.Events;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Compound dialog whose result is an HmiTemplateInfo; HasResult is true only when the name
    /// child dialog has a result and none of the five per-source error messages is set.
    /// </summary>
    public class NewHmiTemplateDialog : CompoundDialogLogic<NewHmiTemplateDialog.HmiTemplateInfo>
    {
        /// <summary>
        /// Child dialog for the template name, created in the constructor with the validators
        /// assembled by Create.
        /// </summary>
        public ValueDialog<string> NameDialog { get; private set; }

        private bool m_NameSelectedAll;

        /// <summary>
        /// Set to true once in the constructor, right after the name is prefilled from the last
        /// successful entry.
        /// </summary>
        public bool NameSelectedAll
        {
            get { return m_NameSelectedAll; }
            set { DoPropertyChange(ref m_NameSelectedAll, nameof(NameSelectedAll), value); }
        }

        /// <summary>
        /// Fixed at construction; chooses which table of allowed template types
        /// AllowedTemplateTypesForDisplayType returns.
        /// </summary>
        private readonly bool m_IsInSimpleMode;

        private HmiDisplayType m_SelectedHmiDisplayType;
        /// <summary>
        /// Changing this runs the handler registered in the constructor, which makes the template
        /// type valid for the display type, rebuilds the display type parameters and recomputes the
        /// result.
        /// </summary>
        public HmiDisplayType SelectedHmiDisplayType
        {
            get { return m_SelectedHmiDisplayType; }
            set { DoPropertyChange(ref m_SelectedHmiDisplayType, nameof(SelectedHmiDisplayType), value); }
        }

        private IViewModel m_DisplayTypeParametersView;
        /// <summary>
        /// Editor view for m_DisplayTypeParameters, or null when the display type supplies no
        /// parameters.
        /// </summary>
        public IViewModel DisplayTypeParametersView
        {
            get { return m_DisplayTypeParametersView; }
            private set { DoPropertyChange(ref m_DisplayTypeParametersView, nameof(DisplayTypeParametersView), value); }
        }

        /// <summary>
        /// Maps each display type to the template types it permits; in simple mode the manager's
        /// simple-mode table replaces the full one.
        /// </summary>
        public Dictionary<HmiDisplayType, IEnumerable<HmiTemplateType>> AllowedTemplateTypesForDisplayType
        {
            get
            {
                if (m_IsInSimpleMode)
                {
                    return HmiDisplayTypeManager.Current.AllowedTemplateTypesSimpleMode;
                }

                return HmiDisplayTypeManager.Current.AllowedTemplateTypes;
            }
        }

        public IEnumerable<HmiDisplayType> HmiDisplayTypes
        {
            get { return HmiDisplayTypeManager.Current.DisplayTypes; }
        }

        private HmiTemplateType m_SelectedHmiTemplateType;
        /// <summary>
        /// The setter recomputes the result right after the change, so switching the template type
        /// immediately validates against the matching selector.
        /// </summary>
        public HmiTemplateType SelectedHmiTemplateType
        {
            get { return m_SelectedHmiTemplateType; }
            set { DoPropertyChange(ref m_SelectedHmiTemplateType, nameof(SelectedHmiTemplateType), value); UpdateResult(); }
        }

        /// <summary>
        /// This and the following selected-item and text properties delegate to the selector views.
        /// Their setters do nothing after disposal, before the selector exists, or when the value
        /// is unchanged, and they raise their own change notification. A SelectedItem change made
        /// on the selector itself only reruns UpdateResult.
        /// </summary>
        public LibraryElementView SelectedFunctionBlock
        {
            get { return m_FunctionBlockSelector?.SelectedItem as LibraryElementView; }
            set
            {
                if (IsDisposed || m_FunctionBlockSelector == null || m_FunctionBlockSelector.SelectedItem == value)
                    return;

                m_FunctionBlockSelector.SelectedItem = value;
                RaisePropertyChanged(nameof(SelectedFunctionBlock));
            }
        }

        /// <summary>
        /// Free text of the function block selector; Text changes on the selector are re-raised as
        /// FunctionBlockName by the constructor's handlers.
        /// </summary>
        public string FunctionBlockName
        {
            get { return m_FunctionBlockSelector?.Text; }
            set
            {
                if (IsDisposed || m_FunctionBlockSelector == null || m_FunctionBlockSelector.Text == value)
                    return;

                m_FunctionBlockSelector.Text = value;
                RaisePropertyChanged(nameof(FunctionBlockName));
            }
        }

        /// <summary>
        /// Candidates the selector currently offers; null before the selector is created.
        /// </summary>
        public IEnumerable<LibraryElementView> FilteredFunctionBlocks
        {
            get { return m_FunctionBlockSelector?.FilteredItems; }
        }

        public LibraryElementView SelectedProgram
        {
            get { return m_ProgramSelector?.SelectedItem as LibraryElementView; }
            set
            {
                if (IsDisposed || m_ProgramSelector == null || m_ProgramSelector.SelectedItem == value)
                    return;

                m_ProgramSelector.SelectedItem = value;
                RaisePropertyChanged(nameof(SelectedProgram));
            }
        }

        public string ProgramName
        {
            get { return m_ProgramSelector?.Text; }
            set
            {
                if (IsDisposed || m_ProgramSelector == null || m_ProgramSelector.Text == value)
                    return;

                m_ProgramSelector.Text = value;
                RaisePropertyChanged(nameof(ProgramName));
            }
        }

        public IEnumerable<LibraryElementView> FilteredPrograms
        {
            get { return m_ProgramSelector?.FilteredItems; }
        }

        public ItemView SelectedController
        {
            get { return m_ControllerSelector?.SelectedItem as ItemView; }
            set
            {
                if (IsDisposed || m_ControllerSelector == null || m_ControllerSelector.SelectedItem == value)
                    return;

                m_ControllerSelector.SelectedItem = value;
                RaisePropertyChanged(nameof(SelectedController));
            }
        }

        public string ControllerName
        {
            get { return m_ControllerSelector?.Text; }
            set
            {
                if (IsDisposed || m_ControllerSelector == null || m_ControllerSelector.Text == value)
                    return;

                m_ControllerSelector.Text = value;
                RaisePropertyChanged(nameof(ControllerName));
            }
        }

        public IEnumerable<ItemView> FilteredControllers
        {
            get { return m_ControllerSelector?.FilteredItems; }
        }

        public ItemView SelectedTerminal
        {
            get { return m_TerminalSelector?.SelectedItem as ItemView; }
            set
            {
                if (IsDisposed || m_TerminalSelector == null || m_TerminalSelector.SelectedItem == value)
                    return;

                m_TerminalSelector.SelectedItem = value;
                RaisePropertyChanged(nameof(SelectedTerminal));
            }
        }

        public string TerminalName
        {
            get { return m_TerminalSelector?.Text; }
            set
            {
                if (IsDisposed || m_TerminalSelector == null || m_TerminalSelector.Text == value)
                    return;

                m_TerminalSelector.Text = value;
                RaisePropertyChanged(nameof(TerminalName));
            }
        }

        public IEnumerable<ItemView> FilteredTerminals
        {
            get { return m_TerminalSelector?.FilteredItems; }
        }

        public ItemView SelectedUserDataset
        {
            get { return m_UserDatasetSelector?.SelectedItem as ItemView; }
            set
            {
                if (IsDisposed || m_UserDatasetSelector == null || m_UserDatasetSelector.SelectedItem == value)
                    return;

                m_UserDatasetSelector.SelectedItem = value;
                RaisePropertyChanged(nameof(SelectedUserDataset));
            }
        }

        public string UserDatasetName
        {
            get { return m_UserDatasetSelector?.Text; }
            set
            {
                if (IsDisposed || m_UserDatasetSelector == null || m_UserDatasetSelector.Text == value)
                    return;

                m_UserDatasetSelector.Text = value;
                RaisePropertyChanged(nameof(UserDatasetName));
            }
        }

        public IEnumerable<ItemView> FilteredUserDatasets
        {
            get { return m_UserDatasetSelector?.FilteredItems; }
        }

        /// <summary>
        /// Assigned once in InitializeSelectors from SelectorViewFactoryHmi and subscribed to by
        /// the constructor right after.
        /// </summary>
        private ISelectorView<LibraryElementView> m_FunctionBlockSelector;
        private ISelectorView<LibraryElementView> m_ProgramSelector;
        private ISelectorView<ItemView> m_ControllerSelector;
        private ISelectorView<ItemView> m_TerminalSelector;
        private ISelectorView<ItemView> m_UserDatasetSelector;

        /// <summary>
        /// UpdateResult clears all five error messages on each run and then sets at most one, the
        /// one for the current template type.
        /// </summary>
        private string m_FunctionBlockErrorMessage;
        public string FunctionBlockErrorMessage
        {
            get { return m_FunctionBlockErrorMessage; }
            set { DoPropertyChange(ref m_FunctionBlockErrorMessage, nameof(FunctionBlockErrorMessage), value); }
        }

        private string m_ProgramErrorMessage;
        public string ProgramErrorMessage
        {
            get { return m_ProgramErrorMessage; }
            set { DoPropertyChange(ref m_ProgramErrorMessage, nameof(ProgramErrorMessage), value); }
        }

        private string m_ControllerErrorMessage;
        public string ControllerErrorMessage
        {
            get { return m_ControllerErrorMessage; }
            set { DoPropertyChange(ref m_ControllerErrorMessage, nameof(ControllerErrorMessage), value); }
        }

        private string m_TerminalErrorMessage;
        public string TerminalErrorMessage
        {
            get { return m_TerminalErrorMessage; }
            set { DoPropertyChange(ref m_TerminalErrorMessage, nameof(TerminalErrorMessage), value); }
        }

        private string m_UserDatasetErrorMessage;

        public string UserDatasetErrorMessage
        {
            get { return m_UserDatasetErrorMessage; }
            set { ChangeProperty(ref m_UserDatasetErrorMessage, value); }
        }

        /// <summary>
        /// Memory of the last successful choices, shared by all dialog instances. A new dialog
        /// reads it, every successful UpdateResult overwrites it and ResetDefaultValues clears it.
        /// </summary>
        private static string s_LastName;
        private static HmiDisplayType s_LastHmiDisplayType;
        /// <summary>
        /// Per display type, the last template type and parameter object. It is created only in
        /// ResetDefaultValues, so the constructor expects a solution-loaded event to have run
        /// first.
        /// </summary>
        private static Dictionary<HmiDisplayType, (HmiTemplateType, HmiDisplayTypeParameters)> s_LastHmiTemplateType;
        private static LibraryElementReference s_LastFunctionBlock;
        private static LibraryElementReference s_LastProgram;
        private static ItemReference s_LastController;
        private static ItemReference s_LastTerminal;
        private static ItemReference s_LastUserDataset;

        /// <summary>
        /// Re-entry guard for UpdateResult.
        /// </summary>
        private volatile bool m_SkipUpdateResult;
        /// <summary>
        /// Holds every change handler registered in the constructor so that OnDisposing can remove
        /// them together.
        /// </summary>
        private IDisposable m_Subscription;
        /// <summary>
        /// Parameters edited in this dialog; they are stored into s_LastHmiTemplateType only when a
        /// result is produced.
        /// </summary>
        private HmiDisplayTypeParameters m_DisplayTypeParameters;

        /// <summary>
        /// Static subscription, made when the type is initialized, that runs ResetDefaultValues on
        /// the UI thread each time a solution loads, so items remembered from another solution are
        /// not offered.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_SolutionLoaded = SolutionEvents.SolutionLoadedEvent.Subscribe(ResetDefaultValues, ThreadOption.UIThread);

        /// <summary>
        /// Each validator returns a pass flag and a message. The name must be valid for a new
        /// hmi_project item, contain no invalid file name character, be non-empty and be a valid
        /// file name, and it must also pass one predicate per display type built for parentScope.
        /// </summary>
        public static NewHmiTemplateDialog Create(Item parentScope, bool isInSimpleMode = false)
        {
            // One predicate per registered display type, each scoped to parentScope; they are
            // appended after the fixed checks.
            var templateNamePredicates = HmiDisplayTypeManager.Current.DisplayTypes.Select(displayType
                    => new Func<string, Tuple<bool, string>>(displayType.CreateTemplateNamePredicate(parentScope)));

            // In the second check, LastIndexOfAny returns -1 when no invalid file name character
            // occurs. For example, "Main" passes and "a/b" fails because '/' is among the invalid
            // characters.
            return new NewHmiTemplateDialog(new[]
            {
                new Func<string, Tuple<bool, string>>(name => SolutionRules.ValidateName(FactoryPrototype.Create("hmi_project").Instantiate<Item>(null, null), name)),
                new Func<string, Tuple<bool, string>>(name => Tuple.Create(name.LastIndexOfAny(System.IO.Path.GetInvalidFileNameChars()) == -1, GT._("Invalid characters in the code template name (some characters are not supported by the file system)"))),
                new Func<string, Tuple<bool, string>>(SolutionRules.ValidateNameNotEmpty),
                new Func<string, Tuple<bool, string>>(SolutionRules.ValidateFileName),
            }.Concat(templateNamePredicates).ToArray(), isInSimpleMode);
        }

        /// <summary>
        /// Restores the earlier selections, builds the selectors, the name dialog and the
        /// parameters, and computes a first result. It subscribes only at the end, so none of these
        /// setup steps triggers the change handlers.
        /// </summary>
        private NewHmiTemplateDialog(Func<string, Tuple<bool, string>>[] nameValid, bool isInSimpleMode)
        {
            m_IsInSimpleMode = isInSimpleMode;

            // Covers a null remembered display type by taking the first registered one.
            if (s_LastHmiDisplayType == null)
                s_LastHmiDisplayType = HmiDisplayTypeManager.Current.DisplayTypes.FirstOrDefault();
            m_SelectedHmiDisplayType = s_LastHmiDisplayType;

            // A display type seen for the first time gets an entry with its first allowed type and
            // newly created parameters, so the indexer below finds a key.
            if (m_SelectedHmiDisplayType != null)
            {
                if (!s_LastHmiTemplateType.ContainsKey(m_SelectedHmiDisplayType))
                {
                    var lastHmiTemplateTypeForDisplayType = (m_SelectedHmiDisplayType.AllowedTypes.FirstOrDefault(), m_SelectedHmiDisplayType.CreateDisplayTypeParameters());
                    s_LastHmiTemplateType.Add(m_SelectedHmiDisplayType, lastHmiTemplateTypeForDisplayType);
                }

                // Backing fields are assigned directly so that no notification or UpdateResult
                // runs before the selectors exist.
                m_SelectedHmiTemplateType = s_LastHmiTemplateType[m_SelectedHmiDisplayType].Item1;
            }

            // The remembered type may be missing from the current mode's table, for example one
            // allowed in full mode but not in simple mode. In that case the first allowed type is
            // used, or the type's default value if the list is empty.
            if (!AllowedTemplateTypesForDisplayType[m_SelectedHmiDisplayType].Contains(m_SelectedHmiTemplateType))
            {
                m_SelectedHmiTemplateType = AllowedTemplateTypesForDisplayType[m_SelectedHmiDisplayType].FirstOrDefault();
            }

            // Must run before the subscriptions below, which dereference every selector.
            InitializeSelectors();

            // Prefilled with the last successful name, which is null after a solution load.
            NameDialog = ValueDialog<string>.Create(Strings.NameColon, nameValid);
            NameDialog.Value = s_LastName;
            NameSelectedAll = true;

            // Parameters are built before the first UpdateResult because a successful result
            // captures m_DisplayTypeParameters.
            UpdateDisplayTypeParameters();
            UpdateResult(true);

            // SelectedItem changes re-validate, Text changes only re-raise the matching name
            // property, and a display type change runs the block below.
            m_Subscription = CompoundDisposable.Create
            (
                m_FunctionBlockSelector.AddPropertyChangedHandler(v => UpdateResult(), nameof(m_FunctionBlockSelector.SelectedItem)),
                m_FunctionBlockSelector.AddPropertyChangedHandler(v => RaisePropertyChanged(nameof(FunctionBlockName)), nameof(m_FunctionBlockSelector.Text)),
                m_ProgramSelector.AddPropertyChangedHandler(v => UpdateResult(), nameof(m_ProgramSelector.SelectedItem)),
                m_ProgramSelector.AddPropertyChangedHandler(v => RaisePropertyChanged(nameof(ProgramName)), nameof(m_ProgramSelector.Text)),
                m_ControllerSelector.AddPropertyChangedHandler(v => UpdateResult(), nameof(m_ControllerSelector.SelectedItem)),
                m_ControllerSelector.AddPropertyChangedHandler(v => RaisePropertyChanged(nameof(ControllerName)), nameof(m_ControllerSelector.Text)),
                m_TerminalSelector.AddPropertyChangedHandler(v => UpdateResult(), nameof(m_TerminalSelector.SelectedItem)),
                m_TerminalSelector.AddPropertyChangedHandler(v => RaisePropertyChanged(nameof(TerminalName)), nameof(m_TerminalSelector.Text)),
                m_UserDatasetSelector.AddPropertyChangedHandler(_ => UpdateResult(), nameof(m_UserDatasetSelector.SelectedItem)),
                m_UserDatasetSelector.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(UserDatasetName)), nameof(m_UserDatasetSelector.Text)),
                this.AddPropertyChangedHandler(v => {
                    // Assigning through the property raises its notification and reruns
                    // UpdateResult; the ContainsKey check skips display types absent from the
                    // current table.
                    if (AllowedTemplateTypesForDisplayType.ContainsKey(m_SelectedHmiDisplayType) && !AllowedTemplateTypesForDisplayType[m_SelectedHmiDisplayType].Contains(m_SelectedHmiTemplateType))
                        SelectedHmiTemplateType = AllowedTemplateTypesForDisplayType[m_SelectedHmiDisplayType].FirstOrDefault();

                    // Parameters must be rebuilt for the new display type before the final
                    // UpdateResult captures them.
                    UpdateDisplayTypeParameters();
                    UpdateResult();
                }, nameof(SelectedHmiDisplayType)));

            AttachToChild(NameDialog);
        }

        /// <summary>
        /// For each selector, the item remembered from the last result is preselected only if its
        /// reference still resolves and its wrapped item is among the selector's current
        /// candidates.
        /// </summary>
        private void InitializeSelectors()
        {
            m_FunctionBlockSelector = SelectorViewFactoryHmi.FunctionBlockViewSelector.Value;
            var selectedFunctionBlock = s_LastFunctionBlock;
            // Comparing with true also rejects a null reference, since null?.IsResolved yields
            // null.
            if (selectedFunctionBlock?.IsResolved == true)
            {
                if (m_FunctionBlockSelector.FilteredItems.Select(view => view.WrappedItem).Contains(selectedFunctionBlock))
                {
                    m_FunctionBlockSelector.SelectedItem = selectedFunctionBlock.Element;
                }
            }

            m_ProgramSelector = SelectorViewFactoryHmi.ProgramViewSelector.Value;
            var selectedProgram = s_LastProgram;
            if (selectedProgram?.IsResolved == true)
            {
                if (m_ProgramSelector.FilteredItems.Select(view => view.WrappedItem).Contains(selectedProgram))
                {
                    m_ProgramSelector.SelectedItem = selectedProgram.Element;
                }
            }

            m_ControllerSelector = SelectorViewFactoryHmi.ControllerViewSelector.Value;
            var selectedController = s_LastController;
            if (selectedController?.IsResolved == true)
            {
                if (m_ControllerSelector.FilteredItems.Select(view => view.WrappedItem).Contains(selectedController))
                {
                    m_ControllerSelector.SelectedItem = selectedController.Element;
                }
            }

            // With nothing restored, a lone candidate is selected automatically. One PLC in the
            // list gets selected, while two or more leave the choice to the user.
            if (m_ControllerSelector.SelectedItem == null)
            {
                if (m_ControllerSelector.FilteredItems.Count() == 1)
                {
                    m_ControllerSelector.SelectedItem = m_ControllerSelector.FilteredItems.FirstOrDefault();
                }
            }

            m_TerminalSelector = SelectorViewFactoryHmi.TerminalViewSelector.Value;
            var selectedTerminal = s_LastTerminal;
            if (selectedTerminal?.IsResolved == true)
            {
                if (m_TerminalSelector.FilteredItems.Select(view => view.WrappedItem).Contains(selectedTerminal))
                {
                    m_TerminalSelector.SelectedItem = selectedTerminal.Element;
                }
            }

            // Same single-candidate rule as for the PLC.
            if (m_TerminalSelector.SelectedItem == null)
            {
                if (m_TerminalSelector.FilteredItems.Count() == 1)
                {
                    m_TerminalSelector.SelectedItem = m_TerminalSelector.FilteredItems.FirstOrDefault();
                }
            }

            m_UserDatasetSelector = SelectorViewFactoryHmi.UserDatasetViewSelector.Value;
            var selectedUserDataset = s_LastUserDataset;
            if (selectedUserDataset?.IsResolved == true)
            {
                if (m_UserDatasetSelector.FilteredItems.Select(v => v.WrappedItem).Contains(selectedUserDataset))
                {
                    m_UserDatasetSelector.SelectedItem = selectedUserDataset.Element;
                }
            }

            // Unlike PLC and terminal, the user dataset falls back to the first candidate even
            // when there are several, and stays null when there are none or the list is null.
            if (m_UserDatasetSelector.SelectedItem == null)
            {
                m_UserDatasetSelector.SelectedItem = m_UserDatasetSelector.FilteredItems?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Starts from Clone() of the parameters remembered for the selected display type, cast
        /// with as, so a clone of another type gives null. With nothing remembered, the display
        /// type creates new parameters, and the editor view is looked up under the name "default".
        /// </summary>
        private void UpdateDisplayTypeParameters()
        {
            var lastTemplateParamtersForDisplayType = s_LastHmiTemplateType.ContainsKey(m_SelectedHmiDisplayType) ? s_LastHmiTemplateType[m_SelectedHmiDisplayType].Item2 : null;
            m_DisplayTypeParameters = lastTemplateParamtersForDisplayType != null ? lastTemplateParamtersForDisplayType.Clone() as HmiDisplayTypeParameters : m_SelectedHmiDisplayType.CreateDisplayTypeParameters();
            DisplayTypeParametersView = (m_DisplayTypeParameters != null) ? ViewsManager.GetView("default", m_DisplayTypeParameters) : null;
        }

        /// <summary>
        /// A change in the name dialog's validity feeds into the combined result.
        /// </summary>
        protected override void OnChildHasResultChanged(IDialogLogic child, bool currentval)
        {
            UpdateResult();
        }

        /// <summary>
        /// True only when the selector that belongs to the current template type has a selected
        /// item; the other selectors are ignored, and an unlisted type yields false.
        /// </summary>
        public bool HasResolvedTarget => SelectedHmiTemplateType switch
        {
            HmiTemplateType.FunctionBlock => SelectedFunctionBlock != null,
            HmiTemplateType.Program => SelectedProgram != null,
            HmiTemplateType.PLC => SelectedController != null,
            HmiTemplateType.Terminal => SelectedTerminal != null,
            HmiTemplateType.UserDataset => SelectedUserDataset != null,
            _ => false
        };

        /// <summary>
        /// Recomputes errors, HasResult and Result from the current state; on success it also
        /// stores the choices as defaults for the next dialog.
        /// </summary>
        private void UpdateResult(bool fixTypeSelection = false)
        {
            // A call arriving while an update is running returns immediately. The finally block
            // clears the flag even if a step throws.
            if (m_SkipUpdateResult)
                return;

            m_SkipUpdateResult = true;
            try
            {
                // HasResult stays false throughout the recomputation; only the success branch sets
                // it true.
                HasResult = false;

                FunctionBlockErrorMessage = null;
                ProgramErrorMessage = null;
                ControllerErrorMessage = null;
                TerminalErrorMessage = null;
                UserDatasetErrorMessage = null;

                // First pass, for the active type only, flags text that names nothing. For
                // example, ProgramName "Foo" with no program selected gives Program "Foo" doesn't
                // exist.
                switch (SelectedHmiTemplateType)
                {
                    case HmiTemplateType.FunctionBlock:
                        FunctionBlockErrorMessage = (SelectedFunctionBlock == null && !string.IsNullOrEmpty(FunctionBlockName)) ? SH.Format(GT._("Function block \"{0}\" doesn't exist."), FunctionBlockName) : null;
                        break;

                    case HmiTemplateType.Program:
                        ProgramErrorMessage = (SelectedProgram == null && !string.IsNullOrEmpty(ProgramName)) ? SH.Format(GT._("Program \"{0}\" doesn't exist."), ProgramName) : null;
                        break;

                    case HmiTemplateType.PLC:
                        ControllerErrorMessage = (SelectedController == null && !string.IsNullOrEmpty(ControllerName)) ? SH.Format(GT._("PLC \"{0}\" doesn't exist."), ControllerName) : null;
                        break;

                    case HmiTemplateType.Terminal:
                        TerminalErrorMessage = (SelectedTerminal == null && !string.IsNullOrEmpty(TerminalName)) ? SH.Format(GT._("Terminal \"{0}\" doesn't exist."), TerminalName) : null;
                        break;

                    case HmiTemplateType.UserDataset:
                        if (SelectedUserDataset == null && !string.IsNullOrEmpty(UserDatasetName))
                        {
                            UserDatasetErrorMessage = SH.Format(GT._("User Dataset \"{0}\" doesn't exist."), UserDatasetName);
                        }

                        break;
                }

                // Second pass: when no target is selected, the active type's message becomes a
                // request to select one, replacing any message from the first pass.
                if (!HasResolvedTarget)
                {
                    switch (SelectedHmiTemplateType)
                    {
                        case HmiTemplateType.FunctionBlock:
                            FunctionBlockErrorMessage = GT._("Please select appropriate FunctionBlock as data source.");
                            break;
                        case HmiTemplateType.PLC:
                            ControllerErrorMessage = GT._("Please select appropriate PLC as data source.");
                            break;
                        case HmiTemplateType.Program:
                            ProgramErrorMessage = GT._("Please select appropriate Program as data source.");
                            break;
                        case HmiTemplateType.Terminal:
                            TerminalErrorMessage = GT._("Please select appropriate Terminal as data source.");
                            break;
                        case HmiTemplateType.UserDataset:
                            UserDatasetErrorMessage = GT._("Please select an appropriate User Dataset as the data source.");
                            break;
                    }
                }

                // All five messages are tested, though after the passes above only the active
                // type's can be non-null.
                if (NameDialog.HasResult && FunctionBlockErrorMessage == null && ProgramErrorMessage == null && ControllerErrorMessage == null && TerminalErrorMessage == null && UserDatasetErrorMessage == null)
                {
                    HasResult = true;
                    // Every selector's current item is remembered, not only the active one, so a
                    // later dialog restores all of them regardless of type.
                    s_LastFunctionBlock = SelectedFunctionBlock?.WrappedItem;
                    s_LastProgram = SelectedProgram?.WrappedItem;
                    s_LastController = SelectedController?.WrappedItem;
                    s_LastTerminal = SelectedTerminal?.WrappedItem;
                    s_LastUserDataset = SelectedUserDataset?.WrappedItem;
                    s_LastName = NameDialog.Result;
                    s_LastHmiDisplayType = SelectedHmiDisplayType;
                    // Stored per display type, so each display type keeps its own last template
                    // type and parameters.
                    s_LastHmiTemplateType[SelectedHmiDisplayType] = (SelectedHmiTemplateType, m_DisplayTypeParameters);
                    // The result carries all five references, including those for source kinds
                    // other than Type.
                    Result = new HmiTemplateInfo(NameDialog.Result, SelectedHmiDisplayType, SelectedHmiTemplateType, SelectedFunctionBlock?.WrappedItem, SelectedProgram?.WrappedItem, SelectedController?.WrappedItem, SelectedTerminal?.WrappedItem, SelectedUserDataset?.WrappedItem, m_DisplayTypeParameters);
                }
                else
                {
                    HasResult = false;
                }
            }
            finally
            {
                m_SkipUpdateResult = false;
            }
        }

        /// <summary>
        /// Disposes the handlers registered in the constructor; nulling the field makes a second
        /// call skip them.
        /// </summary>
        protected override void OnDisposing()
        {
            base.OnDisposing();

            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }
        }

        /// <summary>
        /// Runs through m_SolutionLoaded. It clears every remembered choice, starts an empty
        /// per-display-type table and resets the display type to the first registered one.
        /// </summary>
        private static void ResetDefaultValues(SolutionDocument item)
        {
            s_LastName = null;
            s_LastFunctionBlock = null;
            s_LastProgram = null;
            s_LastController = null;
            s_LastTerminal = null;
            s_LastUserDataset = null;
            s_LastHmiDisplayType = HmiDisplayTypeManager.Current.DisplayTypes.FirstOrDefault();
            s_LastHmiTemplateType = new Dictionary<HmiDisplayType, (HmiTemplateType, HmiDisplayTypeParameters)>();
        }

        /// <summary>
        /// Immutable snapshot of a successful dialog result; its properties are set only in the
        /// constructor.
        /// </summary>
        public class HmiTemplateInfo
        {
            public string Name { get; }
            public HmiDisplayType DisplayType { get; }
            public HmiTemplateType Type { get; }
            public LibraryElementReference FunctionBlock { get; }
            public LibraryElementReference Program { get; }
            public ItemReference Plc { get; }
            public ItemReference Terminal { get; }
            public ItemReference UserDataset { get; }
            public HmiDisplayTypeParameters DisplayTypeParameters { get; }

            public HmiTemplateInfo(string name, HmiDisplayType displayType, HmiTemplateType type, LibraryElementReference functionBlock, LibraryElementReference program, ItemReference plc, ItemReference terminal, ItemReference userDataset, HmiDisplayTypeParameters displayTypeParameters)
            {
                Name = name;
                DisplayType = displayType;
                Type = type;
                FunctionBlock = functionBlock;
                Program = program;
                Plc = plc;
                Terminal = terminal;
                UserDataset = userDataset;
                DisplayTypeParameters = displayTypeParameters;
            }
        }
    }
}
