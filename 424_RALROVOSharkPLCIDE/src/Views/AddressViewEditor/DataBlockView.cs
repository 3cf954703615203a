/*
 * Wraps a DataBlock model in an editable view model. Address, StartingElement, ElementCount,
 * Function, Type and ByteOrder are kept as local copies, and OnPropertyChanged revalidates them
 * through Validate whenever they change. CommitChanges copies them into the model only when no
 * errors remain, and DiscardChanges reloads them from it. Counters, status and EnableCommunication
 * are read from or written to the model directly, and model notifications for them are forwarded.
 * Selection hangs this view's lookup under the lookup of the enclosing DataBlocksView, and
 * deletion is delegated to that ancestor.
 */
namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;

    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Lookup;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Drivers.SscpParser;
    using RALROVO.SharkPLC.Compiler.Backend;
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.Hw;
    using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView;

    using Resources = RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Resources;

    public class DataBlockView : ModelViewModel<DataBlock>, INotifyDataErrorInfo, IActivable, ISelectable, IGuiContextProvider, IChild<object>, IDisposable, ICommandable, IDeletable, IEditable, ICopyPaste
    {
        /// <summary>
        /// Holds every ModbusFunctionCodeEnum value, read once and shared by all instances and
        /// exposed through Functions.
        /// </summary>
        private static Array m_Functions = Enum.GetValues(typeof(ModbusFunctionCodeEnum));

        public static Array Functions => m_Functions;

        /// <summary>
        /// Editable copy of the model's address; the model keeps its own value until CommitChanges
        /// runs.
        /// </summary>
        byte m_Address;
        public byte Address
        {
            get { return m_Address; }
            set { this.ChangeProperty(ref m_Address, value); }
        }

        ushort m_StartingElement;
        public ushort StartingElement
        {
            get { return m_StartingElement; }
            set { this.ChangeProperty(ref m_StartingElement, value); }
        }

        ushort m_ElementCount;
        public ushort ElementCount
        {
            get { return m_ElementCount; }
            set { this.ChangeProperty(ref m_ElementCount, value); }
        }

        ModbusFunctionCodeEnum m_Function;
        public ModbusFunctionCodeEnum Function
        {
            get { return m_Function; }
            set { this.ChangeProperty(ref m_Function, value); }
        }

        ElementaryType m_Type;
        public ElementaryType Type
        {
            get { return m_Type; }
            set { this.ChangeProperty(ref m_Type, value); }
        }

        /// <summary>
        /// Each digit of this number is a byte position. The value is valid when its digits,
        /// sorted, are exactly 1 up to the type's byte count, e.g. 2143 for a four-byte type.
        /// </summary>
        int m_ByteOrder;
        public int ByteOrder
        {
            get { return m_ByteOrder; }
            set { this.ChangeProperty(ref m_ByteOrder, value); }
        }

        public ErrorCodes BlockStatus => this.WrappedItem.BlockStatus;

        bool m_EnableCommunication;

        /// <summary>
        /// Goes straight through to the model, so a change takes effect without CommitChanges and
        /// is not undone by DiscardChanges.
        /// </summary>
        public bool EnableCommunication
        {
            get { return this.WrappedItem.EnableCommunication; }
            set { this.WrappedItem.EnableCommunication = value; }
        }

        public uint OkCount => this.WrappedItem.OkCount;

        public uint ErrorCount => this.WrappedItem.ErrorCount;

        public int IndexInParent
        {
            get
            {
                // Returns 0 when the parent is not a DataBlocksView, and -1 (from IndexOf) when
                // this view is not among its children.
                return (this.ParentInfo.Parent as DataBlocksView)?.Children.IndexOf(this) ?? 0;
            }
        }

        /// <summary>
        /// OnPropertyChanged relies on this list to keep Type valid when Function changes.
        /// </summary>
        public IEnumerable<ElementaryType> SupportedTypes => DataBlock.GetSupportedTypes(this.Function);

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // Only model properties that this view reads straight from the model are re-raised, so
            // bindings to them refresh; the edited fields hold local copies and are not touched.
            if (propertyName == nameof(this.ErrorCount) ||
                propertyName == nameof(this.OkCount) ||
                propertyName == nameof(this.BlockStatus) ||
                propertyName == nameof(this.EnableCommunication))
            {
                this.RaisePropertyChanged(propertyName);
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(Address))
            {
                this.Validate(propertyName);
            }

            if (propertyName == nameof(StartingElement))
            {
                // Start, count and type together decide whether the range overflows, so all three
                // are revalidated together and their error lists stay consistent.
                this.Validate(nameof(StartingElement), nameof(ElementCount), nameof(Type));
            }

            if (propertyName == nameof(ElementCount))
            {
                this.Validate(nameof(StartingElement), nameof(ElementCount), nameof(Type));
            }

            if (propertyName == nameof(Function))
            {
                var supportedTypes = this.SupportedTypes;
                if (!supportedTypes.Contains(this.Type))
                {
                    // A Type that the new Function does not support is replaced by the first
                    // supported one. Assigning through the property lets the Type branch below
                    // adjust ByteOrder and revalidate.
                    this.Type = supportedTypes.First();
                }

                this.Validate(propertyName);
            }

            if (propertyName == nameof(Type))
            {
                // Size divided by 8 and rounded up, e.g. a size of 32 gives 4 and a size of 1
                // gives 1.
                var lenght = (int)Math.Ceiling(BackendHelpers.GetTypeSize(this.Type) / 8d);
                // ByteOrder is kept only when its digit count already matches the byte count;
                // otherwise it is reset to the ascending sequence.
                if (this.ByteOrder.ToString().Length != lenght)
                {
                    var newOrder = 0;
                    // Builds the digits from the lowest place upwards. For n = 4, (i, j) steps
                    // through (0,4), (1,3), (2,2), (3,1), giving 4 + 30 + 200 + 1000 = 1234.
                    for (int i = 0, j = lenght; j != 0; j--)
                    {
                        newOrder += j * (int)Math.Pow(10, i++);
                    }

                    this.ByteOrder = newOrder;
                }

                this.Validate(nameof(StartingElement), nameof(ElementCount), nameof(Type));
            }

            if (propertyName == nameof(ByteOrder))
            {
                this.Validate(propertyName);
            }
        }

        // Following constructor is used for XAML compliant declaration in instanciation context
        public DataBlockView()
            : this(new DataBlock())
        {
        }

        LookupBase m_Lookup;
        public DataBlockView(DataBlock block)
            : base("default", block)
        {
            this.ParentInfo = new ParentInfo();

            // Backing fields are set directly, so no validation runs and HasChange stays untouched
            // while the view is being built.
            this.m_Address = this.WrappedItem.Address;
            this.m_StartingElement = this.WrappedItem.StartingElement;
            this.m_ElementCount = this.WrappedItem.ElementCount;
            this.m_Function = this.WrappedItem.Function;
            this.m_Type = this.WrappedItem.Type;
            this.m_ByteOrder = this.WrappedItem.ByteOrder;
            this.m_EnableCommunication = this.WrappedItem.EnableCommunication;

            this.InitializeLookup();
            this.InitializeCommands();

            // Writes the loaded values back into the model and rebuilds its children, leaving
            // HasChange false; no validation has run yet, so HasErrors is false here.
            this.CommitChanges();
        }

        private void InitializeLookup()
        {
            // Stores this view in its global lookup under the key "ISelectable"; OnSelected
            // attaches that same lookup to the parent's.
            this.m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            this.m_Lookup.SetValue("ISelectable", this);

            this.ContextsList.Add(this);
        }

        private void InitializeCommands()
        {
            // Each counter reset writes zero to the model directly, bypassing CommitChanges, and
            // is always executable.
            this.CommandList.AddRange(new ICommand[]
            {
            new RoutedCommandModel<object>(
                AddressViewCommands.ResetOkCounter,
                x => this.WrappedItem.OkCount = 0,
                x => true),
            new RoutedCommandModel<object>(
                AddressViewCommands.ResetErrorCounter,
                x => this.WrappedItem.ErrorCount = 0,
                x => true),
            new RoutedCommandModel<object>(
                AddressViewCommands.ResetCounters,
                x =>
                {
                    this.WrappedItem.OkCount = 0;
                    this.WrappedItem.ErrorCount = 0;
                },
                x => true)
        });
        }

        #region Implementation of IChild<object>

        /// <inheritdoc />
        public IParentInfo<object> ParentInfo { get; private set; }

        #endregion

        #region Overrides of ViewBase

        /// <inheritdoc />
        protected override void OnSelected()
        {
            // Attaches this view's lookup as a child of the enclosing DataBlocksView's lookup. It
            // does nothing if no lookup was created or there is no such ancestor.
            var lookup = this.m_Lookup;
            if (lookup == null)
            {
                return;
            }

            var dbView = this.GetPredecessor<DataBlocksView>();
            if (dbView != null)
            {
                // We force the parent to build his lookup
                var lk = GlobalContext.LookupManager.GetLookup(dbView, true);
                lk?.AddChild(lookup);
            }
        }

        /// <inheritdoc />
        protected override void OnDeselected()
        {
            // Mirrors OnSelected: the parent lookup is fetched the same way, so the child is
            // removed from the object it was added to.
            var lookup = this.m_Lookup;
            if (lookup == null)
            {
                return;
            }

            var dbView = this.GetPredecessor<DataBlocksView>();
            if (dbView != null)
            {
                // maybe the lookup was not built even after this.OnSelected() is called, so we force it to prevent leaks
                var lk = GlobalContext.LookupManager.GetLookup(dbView, true);
                lk?.RemoveChild(lookup);
            }
        }

        #endregion

        /// <summary>
        /// Deletion is offered only in the Default editing mode.
        /// </summary>
        public bool CanDelete()
        {
            return ModeManagerExtensions.IsCurrent(EditingModes.Default);
        }

        /// <summary>
        /// Removal is handled by the enclosing DataBlocksView; without one, nothing happens.
        /// </summary>
        public void Delete()
        {
            var dbView = this.GetPredecessor<DataBlocksView>();
            dbView?.Delete(this);
        }

        #region Implementation of ICopyPaste

        /// <inheritdoc />
        public IRalrovoSerializable Copy()
        {
            // The copy takes the view's current, possibly uncommitted values rather than the
            // model's, and CanCopy blocks copying while any of them has errors.
            return new DataBlock
            {
                Address = this.Address,
                StartingElement = this.StartingElement,
                ElementCount = this.ElementCount,
                Function = this.Function,
                Type = this.Type,
                ByteOrder = this.ByteOrder,
                EnableCommunication = this.EnableCommunication
            };
        }

        /// <inheritdoc />
        public bool CanCopy()
        {
            return !this.HasErrors;
        }

        /// <inheritdoc />
        public void Paste(IRalrovoSerializable o)
        {
            // Pasting onto a block is not supported: CanPaste returns false, and this throws.
            throw new InvalidOperationException();
        }

        /// <inheritdoc />
        public bool CanPaste(IRalrovoSerializable o)
        {
            return false;
        }

        #endregion

        #region Implementation of IDisposable

        /// <inheritdoc />
        public void Dispose()
        {
        }

        #endregion

        #region Errors validation

        #region Implementation of INotifyDataErrorInfo

        //------------------------------------------------------------------
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        //------------------------------------------------------------------
        public void PropertyErrorsChanged([CallerMemberName] string propertyName = "")
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        Dictionary<string, List<string>> m_DataErrors = new Dictionary<string, List<string>>();

        /// <summary>
        /// Rebuilds the error lists of the named properties: each list is cleared and refilled, and
        /// ErrorsChanged is raised once per name. A name without a case just ends with an empty
        /// list. A null array does nothing, but any other call marks the view as changed, even when
        /// no errors are found.
        /// </summary>
        public void Validate(params string[] propertiesToValidate)
        {
            if (propertiesToValidate == null)
            {
                return;
            }

            this.HasChange = true;
            // Remembers the aggregate state so that HasErrors change notification is raised only
            // if it actually flips.
            var hadErrors = this.HasErrors;
            foreach (var propertyName in propertiesToValidate)
            {
                var errors = this.GetPropertyErrors(propertyName);
                errors.Clear();

                switch (propertyName)
                {
                    case nameof(this.StartingElement):
                        if (this.IsOverflowingRegisters())
                        {
                            errors.Add(Resources.Strings.TooManyElements);
                        }

                        break;

                    case nameof(this.ElementCount):

                        var elementSize = DataBlock.GetTypeElementSize(this.Type);
                        // With an element size of 2, a count of 5 leaves remainder 1 and is
                        // rejected, while 6 passes.
                        var remainder = this.ElementCount % elementSize;
                        if (remainder != 0)
                        {
                            errors.Add(Resources.Strings.ElementsDontMatchType);
                        }

                        if (this.IsOverflowingRegisters())
                        {
                            errors.Add(Resources.Strings.TooManyElements);
                        }

                        break;

                    case nameof(this.Type):
                        if (this.IsOverflowingRegisters())
                        {
                            errors.Add(Resources.Strings.TooManyElements);
                        }

                        break;

                    case nameof(this.ByteOrder):
                        var byteOrder = this.ByteOrder;
                        // Valid when the sorted ByteOrder digits equal 1..n for the type's n
                        // bytes. For n = 4, 3412 sorts to 1,2,3,4 and passes, while 1224 and 123
                        // fail. Zero or negative values fail without being parsed.
                        var typeLength = (int)Math.Ceiling(BackendHelpers.GetTypeSize(this.Type) / 8d);
                        var typeSequence = Enumerable.Range(1, typeLength);
                        IOrderedEnumerable<int> byteOrderNumbers = null;
                        if (byteOrder > 0)
                        {
                            byteOrderNumbers =
                                byteOrder.ToString()
                                         .Select(c => int.Parse(char.ToString(c)))
                                         .OrderBy(i => i);
                        }

                        if (byteOrderNumbers == null || !typeSequence.SequenceEqual(byteOrderNumbers))
                        {
                            errors.Add(Resources.Strings.IncorrectByteOrderFormat);
                        }

                        break;
                }

                // Raised even when the list stays empty, so bindings drop messages that were just
                // cleared.
                this.PropertyErrorsChanged(propertyName);
            }

            if (hadErrors != this.HasErrors)
            {
                this.RaisePropertyChanged(nameof(this.HasErrors));
            }
        }

        /// <summary>
        /// The last element is StartingElement - 1 + ElementCount, computed in int so it does not
        /// wrap. For example, 65000 and 600 give 65599 &gt; 65535 and flag an error.
        /// </summary>
        private bool IsOverflowingRegisters()
        {
            // If about to overflow 16 bit size in terms of number of elements
            return (this.StartingElement - 1 + this.ElementCount) > 65535;
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns null, not an empty list, for a null name or a property that was never
            // validated.
            if (propertyName != null && this.m_DataErrors.TryGetValue(propertyName, out List<string> errors))
            {
                return errors;
            }

            return null;
        }

        private List<string> GetPropertyErrors([CallerMemberName] string propertyName = "")
        {
            // Creates and stores an empty list on first use, so each property keeps one list that
            // Validate clears and reuses.
            return this.m_DataErrors.GetCreate(propertyName, () => new List<string>());
        }

        /// <summary>
        /// Lists stay in the dictionary after clearing, so only lists that still contain a message
        /// count.
        /// </summary>
        public bool HasErrors => this.m_DataErrors.Values.Any(list => list.Count > 0);

        #endregion

        #endregion

        #region Implementation of IEditable

        bool m_HasChanges;
        ///<inheritdoc />
        public bool HasChange
        {
            get => this.m_HasChanges;
            set => this.ChangeProperty(ref this.m_HasChanges, value);
        }

        ///<inheritdoc />
        public bool CanCommit => this.HasChange && !this.HasErrors;

        ///<inheritdoc />
        public void CommitChanges()
        {
            // A view with errors leaves both the model and HasChange untouched, so the edits stay
            // pending.
            if (this.HasErrors)
            {
                return;
            }

            // Save VM properties to model props
            this.WrappedItem.Address = this.Address;
            this.WrappedItem.StartingElement = this.StartingElement;
            this.WrappedItem.ElementCount = this.ElementCount;
            this.WrappedItem.Function = this.Function;
            this.WrappedItem.Type = this.Type;
            this.WrappedItem.ByteOrder = this.ByteOrder;

            // After the model's fields are updated, its children are rebuilt from them.
            this.WrappedItem.ReinitChildren();

            this.HasChange = false;
        }

        ///<inheritdoc />
        public void DiscardChanges()
        {
            // Set VM properties bindings back to last saved model props
            this.Address = this.WrappedItem.Address;
            this.StartingElement = this.WrappedItem.StartingElement;
            this.ElementCount = this.WrappedItem.ElementCount;
            this.Function = this.WrappedItem.Function;
            // Function is restored before Type, so if restoring Function replaces Type, the stored
            // Type is then assigned over it.
            this.Type = this.WrappedItem.Type;
            this.ByteOrder = this.WrappedItem.ByteOrder;

            // Reset last, because the setters above may trigger Validate, which sets HasChange to
            // true.
            this.HasChange = false;
        }

        #endregion
    }
}
