/*
 * Keeps an editable copy of a DataBlock's settings (comm target, starting element, element count,
 * function, type, byte order), checks them as they change, and writes them back to the wrapped
 * block only through CommitChanges when no errors remain. Each property change passes through
 * OnPropertyChanged, which adjusts dependent values and calls Validate; Validate fills a
 * per-property error list and raises ErrorsChanged. Runtime statistics and CommEnabled are read
 * straight from the wrapped block and re-raised when it reports a change. The constructor copies
 * the fields, validates, registers the lookup, adds the counter-reset commands and then commits.
 * Sub-views are cached per key and disposed together with this view.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Resources;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.DataBlocks
{
	public sealed class DataBlockView: ModelViewModel<DataBlock>, IActivable, ISelectable, IGuiContextProvider, IChild<object>, IDisposable, ICommandable, INotifyDataErrorInfo, IDeletable, IEditable, ICopyPaste, ModbusServerEditor.ISubViewContainer
	{
        // data validation
        Dictionary<string, IList<string>> m_DataErrors = new();
        /// <summary>
        /// Raised once for each property that Validate rechecks, even when its error list did not
        /// change.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        #region LookupContext

        LookupBase m_Lookup = null;

        /// <summary>
        /// OnSelected and OnDeselected use m_Lookup, so this runs in the constructor before the
        /// view can be selected.
        /// </summary>
        void InitializeLookup()
        {
            // get a lookup object from the manager and set the context that represents this view
            this.m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            this.m_Lookup.SetValue("ISelectable", this);

            // add this view to the list of contexts
            this.ContextsList.Add(this);
        }

        #endregion

        #region Resource Views

        Dictionary<object, IViewModel> m_SubViews = new();

        #endregion

        public DataBlockView()
          : this(new DataBlock())
        {
        }

        public DataBlockView(TargetType type)
          : this(new DataBlock(type))
        {
        }

        /// <summary>
        /// The fields are copied from the block before Validate runs. Validate sets HasChange, and
        /// the closing CommitChanges clears it again. If the comm target has an error, the commit
        /// is skipped and HasChange stays true. Only CommTarget is checked at construction.
        /// </summary>
        public DataBlockView(DataBlock block) : base("default", block)
        {
            this.ParentInfo = new ParentInfo();
            m_CommTarget = WrappedItem.CommTarget;
            m_StartingElement = WrappedItem.StartingElement;
            m_ElementCount = WrappedItem.ElementCount;
            m_Function = WrappedItem.Function;
            m_Type = WrappedItem.Type;
            m_ByteOrder = WrappedItem.ByteOrder;
            Validate(nameof(CommTarget));
            InitializeLookup();
            InitializeCommands();
            CommitChanges();
        }

        #region Member values

        ICommTarget m_CommTarget;
        public ICommTarget CommTarget
        {
            get => m_CommTarget;
            set => ChangeProperty(ref m_CommTarget, value);
        }
        ushort m_StartingElement;
        public ushort StartingElement
        {
            get => m_StartingElement;
            set => ChangeProperty(ref m_StartingElement, value);
        }
        ushort m_ElementCount;
        public ushort ElementCount
        {
            get => m_ElementCount;
            set => ChangeProperty(ref m_ElementCount, value);
        }
        ModbusFunctionCodeEnum m_Function;
        public ModbusFunctionCodeEnum Function
        {
            get => m_Function;
            set => ChangeProperty(ref m_Function, value);
        }
        /// <summary>
        /// Every value of the function-code enum, collected once into the static array at the
        /// bottom of the class.
        /// </summary>
        public static Array Functions => m_Functions;
        ElementaryType m_Type;
        public ElementaryType Type
        {
            get => m_Type;
            set => ChangeProperty(ref m_Type, value);
        }
        int m_ByteOrder;
        public int ByteOrder
        {
            get => m_ByteOrder;
            set => ChangeProperty(ref m_ByteOrder, value);
        }
        public RALROVO.Drivers.SscpParser.ErrorCodes BlockStatus => WrappedItem.BlockStatus;
        public bool CommEnabled
        {
            get => WrappedItem.CommEnabled;
            set => WrappedItem.CommEnabled = value;
        }
        public uint OkCount => WrappedItem.OkCount;
        public uint ErrorCount => WrappedItem.ErrorCount;
        /// <summary>
        /// Gives 0 when the parent is not a DataBlocksView. IndexOf gives -1 when this view is not
        /// among its children.
        /// </summary>
        public int IndexInParent => (ParentInfo.Parent as DataBlocksView)?.Children.IndexOf(this) ?? 0;

        public IEnumerable<ElementaryType> SupportedTypes => DataBlock.GetSupportedTypes(this.Function);

        /// <summary>
        /// Number of 16-bit elements one value takes, with BOOL counted as one. A 32-bit type gives
        /// 32 / 16.0 = 2.
        /// </summary>
        public ushort TypeElementSize =>
            Type.Type == ElementaryType.Kind.BOOL
                ? (ushort)1
                : (ushort)(BackendHelpers.GetTypeSize(this.Type) / 16.0);

        /// <summary>
        /// The view's CommTarget is replaced only when the block reports that it changed its
        /// target. The value is assigned through the setter, so it gets validated.
        /// </summary>
        public void EnsureCommTarget(TargetType type)
        {
            if (WrappedItem.EnsureCommTarget(type))
                CommTarget = WrappedItem.CommTarget;
        }

        #endregion

        #region Property Events

        protected override void OnPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(CommTarget):
                    Validate(propertyName);
                    break;
                case nameof(StartingElement):
                    // The out-of-bounds error is shown on all three fields, so all are rechecked
                    // whenever one of them changes.
                    Validate(nameof(StartingElement), nameof(ElementCount), nameof(Type));
                    break;
                case nameof(ElementCount):
                    Validate(nameof(StartingElement), nameof(ElementCount), nameof(Type));
                    break;
                case nameof(Function):
                    // If the current type is not allowed for the new function, it is replaced by
                    // the first allowed one. First() throws if the function allows no types.
                    IEnumerable<ElementaryType> sup = SupportedTypes;
                    if (!sup.Contains(Type))
                        Type = sup.First();
                    Validate(propertyName);
                    break;
                case nameof(Type):
                    // ByteOrder holds one digit per byte of the type. When the digit count is
                    // wrong, it is rebuilt in ascending order. For a 4-byte type the loop adds 4*1
                    // + 3*10 + 2*100 + 1*1000 = 1234, and for a 2-byte type it gives 12. A
                    // permutation with the right length, such as 4321, is left as it is.
                    int byteCount = (int)Math.Ceiling(BackendHelpers.GetTypeSize(Type) / 8.0);
                    if (ByteOrder.ToString().Length != byteCount)
                    {
                        int newByteOrder = 0;
                        int exponentCount = 0;
                        for (int i = byteCount; i != 0; i--)
                        {
                            newByteOrder += i * (int)Math.Pow(10, exponentCount++);
                        }
                        ByteOrder = newByteOrder;
                    }
                    Validate(nameof(Type), nameof(StartingElement), nameof(ElementCount));
                    break;
                case nameof(ByteOrder):
                    Validate(propertyName);
                    break;
            }
        }

        #endregion

        #region WrappedItem Events

        /// <summary>
        /// Only runtime state is forwarded. The edited settings are not re-read here, so
        /// configuration changes on the block show up only after DiscardChanges.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "OkCount":
                case "ErrorCount":
                case "BlockStatus":
                case "CommEnabled":
                    RaisePropertyChanged(propertyName);
                    break;
            }
        }

        #endregion

        #region IChild

        public IParentInfo<object> ParentInfo { get; private set; }

        #endregion

        #region Data Validation
        /// <summary>
        /// True when any property has at least one message. Empty lists left by earlier checks do
        /// not count.
        /// </summary>
        public bool HasErrors => m_DataErrors.Values.Any(errors => errors.Count > 0);
        /// <summary>
        /// Checks if the final element address is outside our 16 bits of addressing.
        /// </summary>
        private bool IsOutOfBounds => (StartingElement - 1 + ElementCount) > ushort.MaxValue;
        public void PropertyErrorsChanged(string propName) =>
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propName));
        /// <summary>
        /// Gives null for a null or never-validated property name, and an empty list once a
        /// property has passed.
        /// </summary>
        public IEnumerable GetErrors(string propertyName) =>
            propertyName != null && m_DataErrors.TryGetValue(propertyName, out var errors) ? errors : null;
        /// <summary>
        /// Each named property's list is cleared and refilled, then announced. HasErrors is
        /// announced only when the overall flag flips. Every call marks HasChange, even when
        /// nothing is wrong. A null array returns with no effect.
        /// </summary>
        public void Validate(params string[] props)
        {
            if (props is null)
                return;
            HasChange = true;
            bool hasErrors = HasErrors;
            foreach (var prop in props)
            {
                var property = prop;
                IList<string> errors = m_DataErrors.GetCreate(property, () => new List<string>());
                errors.Clear();
                switch (prop)
                {
                    case nameof(CommTarget):
                        // Only a serial target without an address and a device target without a
                        // device count as errors. Any other target passes.
                        switch (CommTarget)
                        {
                            case SerialCommTarget { Address: null }:
                                errors.Add(GT._("Must enter an address."));
                                break;
                            case DeviceCommTarget { DeviceRef: null }:
                                errors.Add(GT._("Must assign a device."));
                                break;
                        }
                        break;
                    // The check is shared by the three fields that decide the last address. Start
                    // 65000 with count 600 gives 65000 - 1 + 600 = 65599, which is above 65535.
                    // The sum is done in int, so it cannot wrap.
                    case nameof(StartingElement) when IsOutOfBounds:
                        errors.Add(Strings.TooManyElements);
                        break;
                    // The count must fill whole values. With a 32-bit type (size 2), a count of 5
                    // gets "Value must be a multiple of 2."
                    case nameof(ElementCount):
                        if (ElementCount % TypeElementSize != 0)
                            errors.Add(SH.Format(GT._("Value must be a multiple of {0}."), TypeElementSize));
                        if (IsOutOfBounds)
                            errors.Add(Strings.TooManyElements);
                        break;
                    case nameof(Type) when IsOutOfBounds:
                        errors.Add(Strings.TooManyElements);
                        break;
                    // The digits, once sorted, must be exactly 1..n, where n is the type size in
                    // bytes rounded up. For n = 4, 4321 and 2143 pass, but 1224 (sorted 1,2,2,4)
                    // and 123 fail. Zero or negative values fail without being parsed.
                    case nameof(ByteOrder):
                        int byteOrder = ByteOrder;
                        int n = (int)Math.Ceiling(BackendHelpers.GetTypeSize(Type) / 8.0);
                        var expectedValues = Enumerable.Range(1, n);
                        var byteOrderList = byteOrder <= 0 ? null: byteOrder.ToString().Select(c => int.Parse(char.ToString(c))).OrderBy(i => i);
                        if (byteOrderList is null || !expectedValues.SequenceEqual(byteOrderList))
                            errors.Add(Strings.IncorrectByteOrderFormat);
                        break;
                }
                PropertyErrorsChanged(property);
            }
            if (hasErrors != HasErrors)
                RaisePropertyChanged(nameof(HasErrors));
        }
        #endregion
        #region Deletability

        /// <summary>
        /// Deleting is offered only while the default editing mode is current.
        /// </summary>
        public bool CanDelete() =>
            ModeManagerExtensions.IsCurrent(EditingModes.Default);

        public void Delete()
        {
            // The removal is left to the nearest DataBlocksView ancestor. Nothing happens when
            // there is none.
            ViewHelpers.GetPredecessor<DataBlocksView>(this)?.Delete(this);
        }

        #endregion
        #region Selectibility
        /// <summary>
        /// Hooks this view's lookup under the parent DataBlocksView's lookup while selected.
        /// OnDeselected removes it again.
        /// </summary>
        protected override void OnSelected()
        {
            if (this.m_Lookup is { } lkup)
            {
                // get our DataBlocksView parent and its lookup
                var dbv = this.GetPredecessor<DataBlocksView>();
                if (dbv != null)
                    GlobalContext.LookupManager.GetLookup(dbv, true)?.AddChild(lkup);
            }
        }

        protected override void OnDeselected()
        {
            if (this.m_Lookup is { } lkup)
            {
                // get our DataBlocksView parent and its lookup
                var dbv = this.GetPredecessor<DataBlocksView>();
                if (dbv != null)
                    GlobalContext.LookupManager.GetLookup(dbv, true)?.RemoveChild(lkup);
            }
        }
        #endregion

        #region IDisposable Members

        bool m_IsDisposed;

        /// <summary>
        /// The flag makes repeated calls a no-op. Cached sub-views that implement IDisposable are
        /// disposed and the cache is emptied.
        /// </summary>
        public void Dispose()
        {
            if (m_IsDisposed)
                return;
            m_IsDisposed = true;

            // dispose sub objects
            foreach (var kvp in m_SubViews)
                (kvp.Value as IDisposable)?.Dispose();
            m_SubViews.Clear();
            IsSelected = false;
            IsFocused = false;
        }

        #endregion
        #region Editability

        bool m_HasChange;
        public bool HasChange
        {
            get => m_HasChange;
            set => ChangeProperty(ref m_HasChange, value);
        }

        /// <summary>
        /// A commit is offered only for pending edits that pass every check.
        /// </summary>
        public bool CanCommit => HasChange && !HasErrors;

        /// <summary>
        /// With errors present, nothing is written and HasChange stays set. InitChildren runs after
        /// every field is written, so it sees the new settings.
        /// </summary>
        public void CommitChanges()
        {
            if (!HasErrors)
            {
                WrappedItem.CommTarget = CommTarget;
                WrappedItem.StartingElement = StartingElement;
                WrappedItem.ElementCount = ElementCount;
                WrappedItem.Function = Function;
                WrappedItem.Type = Type;
                WrappedItem.ByteOrder = ByteOrder;
                WrappedItem.InitChildren(true);
                HasChange = false;
            }
        }

        /// <summary>
        /// Validate sets HasChange, so the flag is cleared only after all the values have been
        /// reloaded.
        /// </summary>
        public void DiscardChanges()
        {
            this.CommTarget = WrappedItem.CommTarget;
            this.StartingElement = WrappedItem.StartingElement;
            this.ElementCount = WrappedItem.ElementCount;
            this.Function = WrappedItem.Function;
            this.Type = WrappedItem.Type;
            this.ByteOrder = WrappedItem.ByteOrder;
            HasChange = false;
        }

        #endregion
        #region ICopyPaste

        public bool CanCopy() =>
            !HasErrors;

        /// <summary>
        /// Builds the copy from the view's current values, which may not be committed yet, rather
        /// than from the block. The comm target is cloned so the copy does not share it. Counters
        /// are not copied.
        /// </summary>
        public IRalrovoSerializable Copy()
        {
            return new DataBlock(this.WrappedItem.TargetType)
            {
                CommTarget = CommTarget.CloneTyped(),
                StartingElement = StartingElement,
                ElementCount = ElementCount,
                Function = Function,
                Type = Type,
                ByteOrder = ByteOrder,
                CommEnabled = CommEnabled,
            };
        }

        /// <summary>
        /// Pasting is never accepted, and Paste throws if it is called anyway.
        /// </summary>
        public bool CanPaste(IRalrovoSerializable o)
        {
            return false;
        }

        public void Paste(IRalrovoSerializable o)
        {
            throw new InvalidOperationException();
        }

        #endregion

        /// <summary>
        /// Returns the cached view for the key, or builds one by passing the wrapped block (not the
        /// key) to the factory. The factory runs inside the lock, so each key gets a single view
        /// even when requests overlap.
        /// </summary>
        IViewModel ModbusServerEditor.ISubViewContainer.GetCreateSubView(object key, Func<object, IViewModel> factory)
        {
            IViewModel result;
            lock (m_SubViews)
            {
                if (m_SubViews.TryGetValue(key, out IViewModel rv))
                    return rv;
                result = factory(WrappedItem);
                m_SubViews[key] = result;
            }
            return result;
        }

        #region Initialization

        static Array m_Functions = Enum.GetValues(typeof(ModbusFunctionCodeEnum));

        /// <summary>
        /// The three reset commands write zero to the block's counters and are always enabled. The
        /// view learns of the new counts through OnWrappedItemPropertyChanged.
        /// </summary>
        void InitializeCommands()
        {
            CommandList.AddRange(
                new RoutedCommandModel<object>(AddressViewCommands.ResetOkCounter,
                    x => { WrappedItem.OkCount = 0; },
                    x => true),
                new RoutedCommandModel<object>(AddressViewCommands.ResetErrorCounter,
                    x => { WrappedItem.ErrorCount = 0; },
                    x => true),
                new RoutedCommandModel<object>(AddressViewCommands.ResetCounters,
                    x => { WrappedItem.OkCount = 0; WrappedItem.ErrorCount = 0; },
                    x => true));
        }

        #endregion
    }
}
