/*
 * Backs one editable variable slot (mapped, comm error, flags or timestamp) of an IEC 104
 * datapoint prototype during variable import. InitVariable loads that slot in one of two states:
 * an existing variable (IsNew false), whose path, type and retain come from its model reference,
 * or a new variable built from raw input text. When the SelectorProxy becomes active, the shared
 * variable and type selectors are seeded with the slot's current text. The CommitVariable and
 * CommitType commands then read the selection or filter text back. Every one of these paths, and
 * any change to Retain, ends in UpdateImportState, which sets the error flags and asks the
 * enclosing ImportIec104VariablesTool to recompute its result.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using static RALROVO.SharkPLC.Compiler.STLib.Library; // BaseLibrary, a member of the class (as 424 names it)
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class Iec104DatapointPrototypeView : ViewModelBase, ILocallyCommandable, IChild<object>
    {
        private string m_Variable;
        private bool m_IsNew;
        private VariableModelReference  m_VariableReference;
        private LibraryElementReference m_TypeReference;
        private string                  m_TypeString;
        private bool                    m_Retain;
        private bool                    m_TypeError;
        private VariableErrorState      m_VariableError = VariableErrorState.NoError;
        /// <summary>
        /// Identifier parsed from the new-variable text. UpdateImportState reports InvalidName for
        /// a non-empty new name while this is null. OnCommitVariable clears it and lets the tool's
        /// ResolveVariable fill it again.
        /// </summary>
        private IIdentifier             m_ParsedVariable;

        public IParentInfo<object> ParentInfo { get; }

        public SelectorProxy SelectorActivationProxy { get; }

        public bool Retain
        {
            get { return m_Retain; }
            set { DoPropertyChange(ref m_Retain, nameof(Retain), value); }
        }

        public int Line { get; private set; }

        public int Address { get; private set; }

        public Iec104ASDUType Type { get; private set; }

        /// <summary>
        /// Selects which of the prototype's four variables this view edits and which type check
        /// UpdateImportState applies.
        /// </summary>
        public Iec104VariableProperty Property { get; internal set; }

        public string Variable
        {
            get { return m_Variable; }
            set { DoPropertyChange(ref m_Variable, nameof(Variable), value); }
        }

        public VariableModelReference VariableReference
        {
            get { return m_VariableReference; }
            set { DoPropertyChange(ref m_VariableReference, nameof(VariableReference), value); }
        }

        public string TypeString
        {
            get { return m_TypeString; }
            set { DoPropertyChange(ref m_TypeString, nameof(TypeString), value); }
        }

        public LibraryElementReference TypeReference
        {
            get { return m_TypeReference; }
            set { DoPropertyChange(ref m_TypeReference, nameof(TypeReference), value); }
        }

        public bool IsNew
        {
            get { return m_IsNew; }
            set { DoPropertyChange(ref m_IsNew, nameof(IsNew), value); }
        }

        public bool TypeError
        {
            get { return m_TypeError; }
            set { DoPropertyChange(ref m_TypeError, nameof(TypeError), value); }
        }

        /// <summary>
        /// Derived from VariableErrorState. OnPropertyChanged raises its change notification
        /// whenever VariableErrorState changes, so bindings to it stay current.
        /// </summary>
        public bool VariableError { get { return VariableErrorState != VariableErrorState.NoError; } }

        public VariableErrorState VariableErrorState
        {
            get { return m_VariableError; }
            set { DoPropertyChange(ref m_VariableError, nameof(VariableErrorState), value); }
        }

        public ISelectorView<VariableView> VariableSelector { get; set; }

        public ISelectorView<LibraryElementView> TypeSelector { get; set; }

        public Iec104DatapointPrototypeView(Iec104Prototype prototype, Iec104VariableProperty property,
                                            ISelectorView<VariableView> variableSelector,
                                            ISelectorView<LibraryElementView> typeSelector)
        {
            Line    = prototype.Line;
            // The prototype address is cast to int here. Line and Type are copied as they are.
            Address = (int)prototype.Address;
            Type    = prototype.Type;

            SelectorActivationProxy = new SelectorProxy(this);
            ParentInfo              = new ParentInfo();
            // Property and both selectors must be assigned before InitVariable, because
            // InitVariable ends in UpdateImportState, which switches on Property.
            Property                = property;
            VariableSelector        = variableSelector;
            TypeSelector            = typeSelector;
            InitVariable(prototype, property);
            InitCommands();
        }

        private void InitCommands()
        {
            // CommitVariable can always run. CommitType is enabled only while IsNew, because an
            // existing variable's type is taken from its model.
            CommandList.AddRange(
                new RoutedCommandModel<object>(Iec104VariablesImportCommands.CommitVariable, OnCommitVariable, s => true),
                new RoutedCommandModel<object>(Iec104VariablesImportCommands.CommitType,
                                               x =>
                                               {
                                                   // A selected or name-matching type view wins.
                                                   // Otherwise the raw filter text becomes the type
                                                   // string and FindType resolves it, leaving
                                                   // TypeReference null when no type matches;
                                                   // UpdateImportState then validates against a null
                                                   // type.
                                                   var selectedType = FindSelectedView(TypeSelector);
                                                   if (selectedType != null)
                                                   {
                                                       TypeReference = selectedType.WrappedItem;
                                                       TypeString    = selectedType.Name;
                                                   }
                                                   else
                                                   {
                                                       TypeString    = TypeSelector.FilterText;
                                                       TypeReference = FindType(TypeString);
                                                   }
                                                   // Changes to TypeReference and TypeString do not
                                                   // trigger validation in OnPropertyChanged, so it is
                                                   // run explicitly here.
                                                   UpdateImportState();
                                               }, x => IsNew)
            );
        }

        private void InitVariable(Iec104Prototype prototype, Iec104VariableProperty property)
        {
            VariablePrototype var;
            // Picks the prototype variable that matches the slot. Any other property value throws
            // ArgumentOutOfRangeException.
            switch (property)
            {
                case Iec104VariableProperty.Mapped:
                    var = prototype.MappedVariable;
                    break;
                case Iec104VariableProperty.CommError:
                    var = prototype.CommErrorVariable;
                    break;
                case Iec104VariableProperty.Flags:
                    var = prototype.FlagsVariable;
                    break;
                 case Iec104VariableProperty.Timestamp:
                    var = prototype.TimestampVariable;
                    break;
                 default:
                    throw new ArgumentOutOfRangeException(nameof(property));
            }

            // A prototype variable without a model reference is treated as a variable still to be
            // created from its raw text.
            if (var.Reference == null)
            {
                IsNew = true;
                Variable = var.RawInput;
                if (!string.IsNullOrEmpty(var.RawInput))
                    IdentifierHelpers.TryParse(var.RawInput, out m_ParsedVariable);
                // A type string of "-" is handled like an empty one, so TypeReference and
                // TypeString keep their previous values.
                if (!string.IsNullOrEmpty(var.TypeString) && var.TypeString != "-")
                {
                    TypeReference = FindType(var.TypeString);
                    TypeString    = var.TypeString;
                }
                Retain = var.Retain;
            }
            else
            {
                IsNew = false;
                VariableReference = var.Reference;
                // For an existing variable, the name shown is its full path and the type string is
                // the value of its type's full-name identifier. Either may be null when the
                // element or type is missing.
                Variable = var.Reference.GetFullPath();
                TypeReference =
                    var.Reference.Element?.Type?.GetRef();
                TypeString = (TypeReference?.FullNameIdentifier as RALROVO.SharkPLC.Compiler.Utilities.IIdentifier)?.Value;
                // Retain is true only when the variable, or its parent variable, has Retain
                // persistency. A missing element or a non-Variable parent gives false.
                Retain = (var.Reference.Element?.VariableParentOrSelf as Compiler.STLib.Variable)?.VarPersistency ==
                         Compiler.STLib.Variable.Persistency.Retain;
            }

            // Validates once more after the whole slot has been loaded, so the error state matches
            // the final values.
            UpdateImportState();
        }

        /// <summary>
        /// Only Retain triggers revalidation here. Variable and type changes rely on the explicit
        /// UpdateImportState calls in the commit paths.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Retain):
                    UpdateImportState();
                    break;
                case nameof(VariableErrorState):
                    RaisePropertyChanged(nameof(VariableError));
                    break;
            }
        }

        /// <summary>
        /// Checks the resolved ST type against the rule for this slot; an unknown property leaves
        /// it invalid. A new variable then gets a name check, while an existing variable has a type
        /// mismatch reported as InvalidType. For example, a new slot with an empty name gets
        /// NoError and TypeError false, whatever its type.
        /// </summary>
        private void UpdateImportState()
        {
            bool isValid           = false;
            var  resolvedStType    = TypeReference?.Element as Compiler.STLib.Type;

            switch (Property)
            {
                case Iec104VariableProperty.Mapped:
                    isValid = Iec104Helpers.IsValidTypeForIecType(Type, resolvedStType);
                    break;
                case Iec104VariableProperty.CommError:
                    isValid = Iec104Helpers.IsValidTypeForCommError(resolvedStType);
                    break;
                case Iec104VariableProperty.Flags:
                    isValid = Iec104Helpers.IsValidTypeForFlags(resolvedStType);
                    break;
                case Iec104VariableProperty.Timestamp:
                    isValid = Iec104Helpers.IsValidTypeForTimestamp(resolvedStType);
                    break;
            }

            if (IsNew)
            {
                var variable = Variable;
                if (string.IsNullOrEmpty(variable))
                {
                    VariableErrorState = VariableErrorState.NoError;
                }
                else
                {
                    // The name is rejected when it did not parse, is whitespace, or the compiler's
                    // checked parse returns an error in Item1.
                    if (m_ParsedVariable == null || string.IsNullOrWhiteSpace(variable) ||
                        Compiler.Compiler.ParseNameChecked(variable).Item1 != null)
                    {
                        VariableErrorState = VariableErrorState.InvalidName;
                    }
                    else
                    {
                        // A well-formed name is still rejected when something with that canonical
                        // name exists in the base library's default namespace.
                        VariableErrorState = TypeManager.Current.AllModulesTable.FindAny(new Namespace[] { BaseLibrary.DefaultNamespace },
                                                                                          m_ParsedVariable.CanonicalForm) !=
                                             null
                            ? VariableErrorState.InvalidName
                            : VariableErrorState.NoError;
                    }
                }

                // A type mismatch is only flagged for new slots that actually have a name. An
                // empty new slot is never a type error.
                TypeError = !string.IsNullOrEmpty(Variable) && !isValid;
            }
            else
            {
                VariableErrorState  = isValid ? VariableErrorState.NoError : VariableErrorState.InvalidType;
                TypeError           = false;
            }

            // Lets the enclosing import tool refresh its overall result. The null-conditional
            // skips this when the view has no such ancestor.
            this.GetPredecessor<ImportIec104VariablesTool>()?.UpdateResult();
        }

        /// <summary>
        /// Searches in two passes: full names first, then short names. A full-name match therefore
        /// wins even if some other type's short name matches earlier in the list. Returns the first
        /// match in TypeManager order, or null when nothing matches.
        /// </summary>
        private static LibraryElementReference FindType(string typeString)
        {
            var typeName = typeString.AsSpan();
            foreach (var type in TypeManager.Current.Types)
            {
                // For example when type is 'INT'
                if (type.FullNameIdentifier.CanonicalEquals(typeName))
                {
                    return type.GetRef();
                }
            }

            foreach (var type in TypeManager.Current.Types)
            {
                // For example when type is 'TON'
                if (type.NameIdentifier.CanonicalEquals(typeName))
                {
                    return type.GetRef();
                }
            }

            return null;
        }


        private void DetachSelector()
        {
        }

        /// <summary>
        /// Clears any previous selection and puts this slot's current variable and type text into
        /// the filters, so the shared selectors open on this entry.
        /// </summary>
        private void AttachSelector()
        {
            VariableSelector.SelectedItemsList.Clear();
            VariableSelector.SelectedItem = null;
            VariableSelector.FilterText   = Variable;
            
            TypeSelector.SelectedItemsList.Clear();
            TypeSelector.SelectedItem = null;
            TypeSelector.FilterText   = TypeString;
        }

        /// <summary>
        /// Returns the selected item when it is a T. Otherwise returns the first filtered item
        /// whose name matches the filter text under CompareName with true. Returns default when the
        /// filter text is empty or nothing matches.
        /// </summary>
        private T FindSelectedView<T>(ISelectorView<T> selector)
        {
            var selected = selector.SelectedItem;
            if (selected is T selectedView)
            {
                return selectedView;
            }

            string variableName = selector.FilterText;
            if (!string.IsNullOrEmpty(variableName))
            {
                return selector.FilteredItems.FirstOrDefault(v => selector.CompareName(v, variableName, true));
            }

            return default;
        }

        /// <summary>
        /// Only fills a missing reference, and only when the variable text is non-empty and parses.
        /// The reference is created in defaultModule with an empty second argument; otherwise
        /// VariableReference stays null.
        /// </summary>
        internal void EnsureReference(string defaultModule)
        {
            if (VariableReference == null)
            {
                var variable = Variable;
                IIdentifier parsedResult;
                if (!string.IsNullOrEmpty(variable) && IdentifierHelpers.TryParse(variable, out parsedResult))
                {
                    VariableReference = VariableModelReference.Create((ICompoundIdentifier)parsedResult, string.Empty, defaultModule);
                }
            }
        }


        /// <summary>
        /// Activation object for the shared selectors. Attach or detach runs only on a real change
        /// of IsActive, and the new state is stored after that call.
        /// </summary>
        public class SelectorProxy : PropertyChangedNotifierBase, IViewModel, IActivable
        {
            private Iec104DatapointPrototypeView m_Owner;
            private bool                         m_IsActive;

            public SelectorProxy(Iec104DatapointPrototypeView owner)
            {
                m_Owner = owner;
            }

            public bool IsActive
            {
                get { return m_IsActive; }
                set
                {
                    if (m_IsActive != value)
                    {
                        if (value)
                        {
                            m_Owner.AttachSelector();
                        }
                        else
                        {
                            m_Owner.DetachSelector();
                        }

                        m_IsActive = value;
                        RaisePropertyChanged(nameof(IsActive));
                    }
                }
            }
        }


        /// <summary>
        /// Resolves the committed variable in order: the selector's view first, then the tool's
        /// ResolveVariable on the filter text, which also refills m_ParsedVariable.
        /// </summary>
        private void OnCommitVariable(object x)
        {
            m_ParsedVariable = null;
            var selectedVariable = FindSelectedView(VariableSelector)?.WrappedItem?.GetRef();
            if (selectedVariable == null && this.GetPredecessor<ImportIec104VariablesTool>().ResolveVariable(VariableSelector.FilterText, out m_ParsedVariable, out var variable))
                selectedVariable = variable.GetRef();
            // A resolved variable switches the slot to existing-variable state, with path and type
            // taken from the model.
            if (selectedVariable != null)
            {
                IsNew               = false;
                VariableReference   = selectedVariable;
                Variable            = selectedVariable.GetFullPath();
                TypeReference       = selectedVariable.Element?.Type?.GetRef();
                TypeString          = (TypeReference?.FullNameIdentifier as RALROVO.SharkPLC.Compiler.Utilities.IIdentifier)?.Value;
            }
            else
            {
                // With nothing resolved, the filter text becomes a new variable name.
                // TypeReference and TypeString keep their previous values for UpdateImportState to
                // check.
                IsNew               = true;
                VariableReference   = null;
                Variable            = VariableSelector.FilterText;
            }

            UpdateImportState();

        }
    }
}
