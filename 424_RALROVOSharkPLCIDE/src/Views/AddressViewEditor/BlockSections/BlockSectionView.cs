/*
 * Wraps one BlockSection of an address view data block as a view model and picks the concrete
 * subclass from the section's runtime type. Most display properties read through the section's
 * parent data block, and a subscription refreshes CommTargetDisplayValue when the parent's
 * CommTarget changes. A lookup that points back to this view is hung under the enclosing
 * BlockSectionsView's lookup while the view is selected and removed when it is deselected. The
 * replicate-value command puts the controller's address view session into a writing state while a
 * modal dialog is open. Sub-views are created lazily per key and disposed together with this view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel;
// The session's state, not the debug channel's (both namespaces are imported)
using CommunicationState = RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel.CommunicationState;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog;
using RALROVO.SharkPLC.IDE.Views.ModbusServerEditor;

namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.BlockSections
{
    public abstract class BlockSectionView : ModelViewModel<BlockSection>, IActivable, ISelectable, IGuiContextProvider, IChild<object>, IDisposable, ILocallyCommandable, ICommandable, ISubViewContainer
    {
        /// <summary>
        /// Dispatches on the runtime type of the section. Any other BlockSection subclass throws
        /// InvalidCastException. So does a null section, because both pattern checks fail.
        /// </summary>
        public static BlockSectionView Create(BlockSection section, int orderIndex)
        {
            if (section is CoilSection coilSection)
                return new CoilSectionView(coilSection, orderIndex);

            if (section is ByteArraySection byteArraySection)
                return new ByteArraySectionView(byteArraySection, orderIndex);

            throw new InvalidCastException();
        }

        /// <summary>
        /// Gets the display value of the binding of the the comm target of the parent data block.
        /// </summary>
        public string CommTargetDisplayValue => WrappedItem.Parent.CommTarget?.DisplayValue;

        public ICommTarget CommTarget => WrappedItem.Parent.CommTarget;

        public ushort StartingElement => WrappedItem.StartingElement;

        public ModbusFunctionCodeEnum Function => WrappedItem.Parent.Function;

        public ElementaryType Type => WrappedItem.Parent.Type;

        public int ByteOrder => WrappedItem.Parent.ByteOrder;

        public bool IsWriteProcessed => WrappedItem.IsWriteProcessed;

        public ValueStatus Status => WrappedItem.Status;

        public string DisplayValueLocalTime
        {
            get
            {
                // DateTime.MinValue marks a section that has not communicated yet, so the column
                // shows an empty string rather than a formatted minimum date.
                if (WrappedItem.LastComm == DateTime.MinValue) return string.Empty;
                var localTime = WrappedItem.LastComm;
                // ToLocalTime converts a Utc or Unspecified value into the machine's zone and
                // leaves a Local value as it is. For example, a Utc value of 12:00 shows as 14:00
                // on a UTC+2 machine. The result is formatted with the current culture.
                localTime = localTime.ToLocalTime();
                return localTime.ToString();
            }
        }

        public int DefaultOrderIndex { get; }

        public IParentInfo<object> ParentInfo {get; private set;}

        /// <summary>
        /// Cache of sub-views keyed by caller-supplied keys. GetCreateSubView fills it and Dispose
        /// empties it.
        /// </summary>
        private Dictionary<object, IViewModel> m_SubViews = new Dictionary<object, IViewModel>();

        protected BlockSectionView(BlockSection section, int orderIndex) : base("default", section)
        {
            DefaultOrderIndex = orderIndex;
            ParentInfo = new ParentInfo();
            // The subscription is kept so that Dispose can detach this view from the parent block.
            // The getter reads through the parent, so the parent's change has to be re-raised
            // here.
            m_ParentCommTargetSubscription = section.Parent.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(CommTargetDisplayValue)), nameof(DataBlock.CommTarget));
            InitializeLookup();
            InitializeCommands();
        }

        private void InitializeLookup()
        {
            // Creates or gets this view's lookup and registers the view under "ISelectable".
            // OnSelected and OnDeselected attach and detach this lookup.
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            m_Lookup.SetValue("ISelectable", this);
            ContextsList.Add(this);
        }

        private void InitializeCommands()
        {
            // The command is enabled only when the parent block uses a write function. It resolves
            // the channel from the enclosing BlockSectionsView, then the nearest "controller"
            // ancestor item, then that controller's address view session.
            CommandList.AddRange(
                new RoutedCommandModel<object>(AddressViewCommands.ReplicateValue, async _ =>
                {
                    var channel = this.GetPredecessor<BlockSectionsView>().Channel;
                    var controllerItem = channel.ParentsFirstOrDefault("controller");
                    var addressViewSession = ControllerPropertiesHwBase.AddressViewSession.Get(controllerItem);
                    // The session may be absent. In that case the dialog still opens and no state
                    // change is made.
                    addressViewSession?.ChangeState(CommunicationState.Writing);

                    await new ReplicateValueDialog(WrappedItem, controllerItem, channel).ShowCloseAsync<bool>(GT._("Replicate value"), null);

                    // The session returns to Normal only after the dialog has closed, because the
                    // awaited call finishes on close.
                    addressViewSession?.ChangeState(CommunicationState.Normal);
                }, _ => WrappedItem.Parent.IsWriteFunction)
            );
        }

        /// <summary>
        /// Nothing happens if the lookup was never created or if no BlockSectionsView ancestor
        /// exists.
        /// </summary>
        protected override void OnSelected()
        {
            var lookup = m_Lookup;
            if (lookup == null) return;
            var currentAddressViewBlockSectionsView = this.GetPredecessor<BlockSectionsView>();
            if(currentAddressViewBlockSectionsView != null)
                GlobalContext.LookupManager.GetLookup(currentAddressViewBlockSectionsView, true)?.AddChild(lookup);
        }

        /// <summary>
        /// Mirrors OnSelected, detaching the same lookup instance from the parent's lookup.
        /// </summary>
        protected override void OnDeselected()
        {
            var lookup = m_Lookup;
            if (lookup == null) return;
            var currentAddressViewBlockSectionsView = this.GetPredecessor<BlockSectionsView>();
            if(currentAddressViewBlockSectionsView != null)
                GlobalContext.LookupManager.GetLookup(currentAddressViewBlockSectionsView, true)?.RemoveChild(lookup);
        }

        /// <summary>
        /// Each subclass must translate model property names into its own change notifications.
        /// </summary>
        protected abstract override void OnWrappedItemPropertyChanged(string propertyName);

        #region Implement IDisposable

        private LookupBase m_Lookup;

        private IDisposable m_ParentCommTargetSubscription;

        private bool m_IsDisposed;

        /// <summary>
        /// The flag makes repeated calls harmless. The method detaches the parent subscription,
        /// disposes every sub-view that implements IDisposable, clears the cache and drops
        /// selection and focus.
        /// </summary>
        public void Dispose()
        {
            if (m_IsDisposed) return;
            m_IsDisposed = true;
            m_ParentCommTargetSubscription?.Dispose();
            foreach (var subView in m_SubViews)
                if (subView.Value is IDisposable disposable)
                    disposable.Dispose();

            m_SubViews.Clear();
            IsSelected = false;
            IsFocused = false;
        }

        #endregion
        
        #region Impelement ISubViewContainer

        /// <summary>
        /// The factory runs only on the first request for a key, and it receives the wrapped
        /// section, not the key. The lock is held while it runs, so two threads asking for the same
        /// key get one instance.
        /// </summary>
        public IViewModel GetCreateSubView(object key, Func<object, IViewModel> factory)
        {
            lock (m_SubViews)
            {
                if (m_SubViews.TryGetValue(key, out var subView))
                    return subView;
                var newSubView = factory(WrappedItem);
                m_SubViews[key] = newSubView;
                return newSubView;
            }
        }

        #endregion
    }
}
