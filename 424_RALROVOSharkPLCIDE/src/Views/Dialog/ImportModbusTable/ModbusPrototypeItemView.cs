/*
 * Holds one row of a Modbus table import as a view model over a coil or register item prototype.
 * The user binds the row to an existing variable or describes a new one by name, type and retain
 * flag. Variable and type selector views are passed in. Activating the row's selector proxy loads
 * its text into them, and its commit commands read the selection or filter text back. The initial
 * load, each commit and a retain change rerun one check that sets the error states and asks the
 * enclosing import tool to update its result. Register rows add a data transform and offer
 * register functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using static RALROVO.SharkPLC.Compiler.STLib.Library; // BaseLibrary, a member of the class
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser; // VariableView, 419 keeps it there

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ImportModbusTable
{
    internal class ModbusPrototypeItemView : RALROVO.ApplicationModel.ViewModelBase, RALROVO.ApplicationModel.ILocallyCommandable, RALROVO.ApplicationModel.ICommandable, RALROVO.ApplicationModel.IChild<object>
    {
        /// <summary>
        /// Lets the selector UI activate a row: turning it on loads the row's current name and type
        /// into the selectors before the flag changes, and setting the same value again does
        /// nothing.
        /// </summary>
        internal class SelectorProxy : Core.Utility.PropertyChangedNotifierBase, RALROVO.ApplicationModel.IViewModel, RALROVO.ApplicationModel.IActivable
        {
            private ModbusPrototypeItemView m_Owner;
            private bool m_IsActive;

            public SelectorProxy(ModbusPrototypeItemView owner)
            {
                m_Owner = owner;
            }

            public bool IsActive
            {
                get => m_IsActive;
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
        /// Picks the row class from the prototype's runtime type: coil prototypes get this class,
        /// register prototypes the register subclass, and any other prototype throws
        /// ArgumentException.
        /// </summary>
        public static ModbusPrototypeItemView CreateView(IModbusItemPrototype prototype, RALROVO.ApplicationModel.ISelectorView<RALROVO.SharkPLC.IDE.Views.CodeModel.LibraryElementView> typeSelector, RALROVO.ApplicationModel.ISelectorView<RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView> variableSelector)
        {
            switch (prototype)
            {
                case CoilItemPrototype coilPrototype:
                    return new ModbusPrototypeItemView(coilPrototype, typeSelector, variableSelector);
                case RegisterItemPrototype registerPrototype:
                    return new ModbusRegisterItemView(registerPrototype, typeSelector, variableSelector);
                default:
                    throw new ArgumentException(nameof(prototype));
            }
        }

        private string             m_Variable;
        private bool               m_IsNew;
        public RALROVO.ApplicationModel.ISelectorView<RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView> VariableSelector { get; set; }

        private VariableModelReference         m_VariableReference = null;
        public  RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModelReference VariableReference
        {
            get => m_VariableReference;
            set => DoPropertyChange(ref m_VariableReference, nameof(VariableReference), value);
        }

        public RALROVO.ApplicationModel.ISelectorView<RALROVO.SharkPLC.IDE.Views.CodeModel.LibraryElementView> TypeSelector { get; set; }

        private LibraryElementReference   m_TypeReference = null;

        private string                    m_TypeString;
        public string                     TypeString
        {
            get => m_TypeString;
            set => DoPropertyChange(ref m_TypeString, nameof(TypeString), value);
        }

        private bool                      m_Retain;
        private bool                      m_TypeError;
        private VariableErrorState         m_VariableError;
        /// <summary>
        /// Parsed form of the typed name, set by the initial load and by CommitVariable;
        /// UpdateImportState treats a non-empty new name as invalid while this is null.
        /// </summary>
        private IIdentifier                m_ParsedVariable;

        public RALROVO.SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference TypeReference
        {
            get => m_TypeReference;
            set => DoPropertyChange(ref m_TypeReference, nameof(TypeReference), value);
        }
        public bool IsNew
        {
            get => m_IsNew;
            set => DoPropertyChange(ref m_IsNew, nameof(IsNew), value);
        }

        public bool TypeError { get => m_TypeError; set => DoPropertyChange(ref m_TypeError, nameof(TypeError), value); }
        public bool VariableError => VariableErrorState != VariableErrorState.NoError;
        public VariableErrorState VariableErrorState { get => m_VariableError; set => DoPropertyChange(ref m_VariableError, nameof(VariableErrorState), value); }

        public RALROVO.ApplicationModel.IParentInfo<object> ParentInfo { get; }
        protected IModbusItemPrototype WrappedPrototype { get; }

        public SelectorProxy SelectorActivationProxy { get; }

        /// <summary>
        /// Line and address are copied from the prototype in the constructor and never set again.
        /// </summary>
        public int Line { get; private set; }
        public ushort Address { get; private set; }

        public bool Retain { get => m_Retain; set => ChangeProperty(ref m_Retain, value); }

        protected ModbusPrototypeItemView(IModbusItemPrototype prototype, RALROVO.ApplicationModel.ISelectorView<RALROVO.SharkPLC.IDE.Views.CodeModel.LibraryElementView> typeSelector, RALROVO.ApplicationModel.ISelectorView<RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView> variableSelector)
        {
            WrappedPrototype = prototype;
            Line = prototype.Line;
            Address = prototype.Address;
            SelectorActivationProxy = new SelectorProxy(this);
            ParentInfo = new RALROVO.ApplicationModel.ParentInfo();
            VariableSelector = variableSelector;
            TypeSelector = typeSelector;
            InitializeVariable(prototype);            
            InitializeCommands();
        }

        protected static readonly ModbusVariableType[] s_AvailableForCoils = new[] { ModbusVariableType.Coil, ModbusVariableType.DiscreteInput };
        protected static readonly ModbusVariableType[] s_AvailableForRegisters = new[] { ModbusVariableType.HoldingRegister, ModbusVariableType.InputRegister };

        protected virtual ModbusVariableType[] GetAvailableTypes() => s_AvailableForCoils;

        public ModbusVariableType[] Functions => GetAvailableTypes();

        /// <summary>
        /// Writes straight through to the wrapped prototype, so the chosen function is kept in the
        /// prototype rather than in this row.
        /// </summary>
        public ModbusVariableType Function { get => WrappedPrototype.Function; set { WrappedPrototype.Function = value; RaisePropertyChanged(nameof(Function)); } }

        public string Variable { get => m_Variable; set => DoPropertyChange(ref m_Variable, nameof(Variable), value); }

        private void InitializeVariable(IModbusItemPrototype prototype)
        {
            VariablePrototype variablePrototype = prototype.MappedVariable;
            // A prototype without a reference describes a new variable: the raw name, the type
            // text and the retain flag are kept as entered. The type text is kept even when
            // FindType finds no match, which leaves TypeReference null.
            if (variablePrototype.Reference == null)
            {
                IsNew = true;
                Variable = variablePrototype.RawInput;
                if (!string.IsNullOrEmpty(variablePrototype.RawInput))
                {
                    IdentifierHelpers.TryParse(variablePrototype.RawInput, out m_ParsedVariable);
                }
                if (!string.IsNullOrEmpty(variablePrototype.TypeString))
                {
                    TypeReference = FindType(variablePrototype.TypeString);
                    TypeString = variablePrototype.TypeString;
                }
                Retain = variablePrototype.Retain;
            }
            else
            {
                // For an existing variable everything comes from its declaration: the full path as
                // the name, the declared type and its full name, and retain when the variable or
                // its parent has retain persistency.
                IsNew = false;
                VariableReference = variablePrototype.Reference;
                Variable = variablePrototype.Reference.GetFullPath();
                TypeReference = variablePrototype.Reference.Element?.Type?.GetRef();
                TypeString = (TypeReference?.FullNameIdentifier as IIdentifier)?.Value;
                Retain = (variablePrototype.Reference.Element?.VariableParentOrSelf as Variable)?.VarPersistency == Compiler.STLib.Variable.Persistency.Retain;
            }

            // Checked at load too, so a row the user never edits still shows its name and type
            // errors.
            UpdateImportState();
        }

        private void InitializeCommands()
        {
            void CommitVariable(object x)
            {
                // Cleared first so a parse of earlier text cannot validate the new filter text;
                // ResolveVariable may set it again.
                m_ParsedVariable = null;
                var declaredVariable = FindSelectedView(VariableSelector)?.WrappedItem?.GetRef(); // The view wraps the model, the row holds its reference
                // Lookup order: an explicitly selected variable, then a filtered item whose name
                // matches the filter text, and only then the import tool's own resolution of the
                // filter text, which can supply a model.
                if (declaredVariable == null &&
                    this.GetPredecessor<ImportModbusTableTool>().ResolveVariable(VariableSelector.FilterText, out m_ParsedVariable, out var newModel))
                {
                    declaredVariable = newModel.GetRef();
                }
                if (declaredVariable != null)
                {
                    // A found variable turns the row into an existing one and takes the type from
                    // its declaration, replacing any type chosen before.
                    IsNew = false;
                    VariableReference = declaredVariable;
                    Variable = declaredVariable.GetFullPath();
                    TypeReference = declaredVariable.Element?.Type?.GetRef();
                    TypeString = (TypeReference?.FullNameIdentifier as IIdentifier)?.Value;
                }
                else
                {
                    // When nothing is found, the row is new with the filter text as its name, and
                    // its type is left as it was.
                    IsNew = true;
                    VariableReference = null;
                    Variable = VariableSelector.FilterText;
                }

                UpdateImportState();
            }
            void CommitType(object x)
            {
                // Same lookup as for variables. When nothing matches, the typed text is kept and
                // resolved by name; text that matches no type gives a null TypeReference, and so a
                // type error for a named new row.
                var selectedType = FindSelectedView(TypeSelector);
                if (selectedType != null)
                {
                    TypeReference = selectedType.WrappedItem;
                    TypeString = selectedType.Name;
                }
                else
                {
                    TypeString = TypeSelector.FilterText;
                    TypeReference = FindType(TypeString);
                }
                UpdateImportState();
            }
            // The type commit is only enabled for new rows, since existing variables take their
            // type from the declaration.
            CommandList.AddRange(
            new ApplicationModel.Infrastructure.RoutedCommandModel<object>(
                    ImportModbusTableCommands.CommitVariable,
                    CommitVariable, x => true
                ),
                new ApplicationModel.Infrastructure.RoutedCommandModel<object>(
                    ImportModbusTableCommands.CommitType,
                    CommitType, x => IsNew
                )
            );
        }

        private void DetachSelector()
        {
            
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(Retain):
                    UpdateImportState();
                    break;
                // VariableError is computed from the state, so its change is announced together
                // with it.
                case nameof(VariableErrorState):
                    RaisePropertyChanged(nameof(VariableError));
                    break;
            }
        }

        private void UpdateImportState()
        {
            var type = TypeReference?.Element;
            // isValid is never set to false here, so existing variables always get NoError.
            bool isValid = true;
            if (IsNew)
            {
                // An empty name for a new row counts as no error and, through the check below, as
                // no type error.
                if (string.IsNullOrEmpty(Variable))
                {
                    VariableErrorState = VariableErrorState.NoError;
                }
                else
                {
                    string rawInput = Variable;
                    // A name is valid only with a stored parse, text that is not just whitespace
                    // and a null first item from the compiler's name check. It is then flagged as
                    // existing when the base library's default namespace already holds something
                    // under its canonical form.
                    if (m_ParsedVariable != null && !string.IsNullOrWhiteSpace(rawInput) && Compiler.Compiler.ParseNameChecked(rawInput).Item1 == null)
                    {
                        VariableErrorState = TypeManager.Current.AllModulesTable.FindAny(new Namespace[] { BaseLibrary.DefaultNamespace }, m_ParsedVariable.CanonicalForm) == null ? VariableErrorState.NoError : VariableErrorState.VariableExists;
                    }
                    else
                    {
                        VariableErrorState = VariableErrorState.InvalidName;
                    }
                }
                // Example: name Motor1 with a type text that resolved to nothing gives true, while
                // an empty name gives false.
                TypeError = !string.IsNullOrEmpty(Variable) && (type == null || !isValid);
            }
            else
            {
                VariableErrorState = isValid ? VariableErrorState.NoError : VariableErrorState.InvalidType; // The type error (332's TypeMismatch here)
                TypeError = false;
            }
            // The null-conditional call skips the update when no import tool is found above this
            // row.
            this.GetPredecessor<ImportModbusTableTool>()?.UpdateResult();
        }

        /// <summary>
        /// Two passes, so a match on the full name beats a short-name match. Text equal to one
        /// type's full name returns that type even if another type with that short name is
        /// enumerated earlier. Among short-name matches the first in enumeration order wins, and
        /// null is returned when neither pass matches. Names are compared in canonical form.
        /// </summary>
        private static LibraryElementReference FindType(string typeString)
        {
            var fullname = typeString.AsSpan();
            foreach (var type in TypeManager.Current.Types)
            {
                if (type.FullNameIdentifier.CanonicalEquals(fullname))
                {
                    return type.GetRef();
                }
            }
            foreach (var type in TypeManager.Current.Types)
            {
                if (type.NameIdentifier.CanonicalEquals(fullname))
                {
                    return type.GetRef();
                }
            }
            return null;
        }

        private void AttachSelector()
        {
            // Selections are cleared so FindSelectedView falls back to the filter text, which is
            // seeded with this row's name and type.
            VariableSelector.SelectedItemsList.Clear();
            VariableSelector.SelectedItem = null;
            VariableSelector.FilterText = Variable;
            TypeSelector.SelectedItemsList.Clear();
            TypeSelector.SelectedItem = null;
            TypeSelector.FilterText = TypeString;
        }

        /// <summary>
        /// Returns the selected item when it is a T, else the first filtered item that CompareName
        /// matches against the filter text, else default, which is null for the view types used
        /// here.
        /// </summary>
        private T FindSelectedView<T>(ApplicationModel.ISelectorView<T> selector)
        {
            if (selector.SelectedItem is T item)
            {
                return item;
            }
            var variableName = selector.FilterText;
            if (!string.IsNullOrEmpty(variableName))
            {
                return selector.FilteredItems.FirstOrDefault(v => selector.CompareName(v, variableName));
            }
            return default;
        }

        /// <summary>
        /// Gives a new row a reference before import. Rows that already have a reference are left
        /// alone, and a name that is empty or fails to parse leaves the reference null. Otherwise
        /// the parsed name is placed in defaultModule.
        /// </summary>
        internal void EnsureReference(string defaultModule)
        {
            if (VariableReference != null)
            {
                return;
            }
            var rawInput = Variable;
            if (!string.IsNullOrEmpty(rawInput) && IdentifierHelpers.TryParse(rawInput, out var parsedIdentifier))
            {
                VariableReference = VariableModelReference.Create((ICompoundIdentifier)parsedIdentifier, "", defaultModule);
            }
        }
    }

    internal sealed class ModbusRegisterItemView : ModbusPrototypeItemView
    {
        /// <summary>
        /// All values of the transform enum, in declaration order, exposed as an Array.
        /// </summary>
        public static Array Transforms { get; } = Enum.GetValues(typeof(ModbusDataPointSimpleTransform)).Cast<ModbusDataPointSimpleTransform>().ToArray();

        private ModbusDataPointSimpleTransform m_SimpleTransform;

        public ModbusDataPointSimpleTransform SimpleTransform { get => m_SimpleTransform; set => ChangeProperty(ref m_SimpleTransform, value); }

        protected override ModbusVariableType[] GetAvailableTypes() => s_AvailableForRegisters;

        internal ModbusRegisterItemView(RegisterItemPrototype prototype, ApplicationModel.ISelectorView<Views.CodeModel.LibraryElementView> typeSelector, ApplicationModel.ISelectorView<VariableView> variableSelector) : base(prototype, typeSelector, variableSelector)
        {
            // A prototype without a transform falls back to the enum's default value.
            SimpleTransform = prototype.SimpleTransform ?? default;
        }
    }
}
