/*
 * Represents one serial bus address as a row in the replicate-value dialog's target list, carrying
 * only the address byte and no solution item. It shares the row behaviour of the device rows:
 * CommEnabled marks the address as a replication target and Status holds its result. The Select
 * command toggles this row or sets the whole selection through the owning list, and selection
 * attaches this row's lookup to a parent's lookup.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    internal sealed class ReplicateSerialTargetView
         : ViewModelBase,
        IReplicateTargetView
    {
        public ValueStatus Status
        {
            get => m_Status;
            set => ChangeProperty(ref m_Status, value);
        }


        public bool CommEnabled
        {
            get => m_CommEnabled;
            set => ChangeProperty(ref m_CommEnabled, value);
        }

        public bool IsEditable =>
          this.GetPredecessor<IReplicateTargetsListView>()?.IsEditable ?? false;

        /// <summary>
        /// Set once in the constructor; ReplicateSerialTargetsView passes the values 1 to 255.
        /// </summary>
        public byte SerialAddress { get; private set; }
        public ReplicateSerialTargetView(byte serialAddress)
        {
            SerialAddress = serialAddress;
            ParentInfo = new ParentInfo();
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            m_Lookup.SetValue(nameof(ISelectable), this);

            ContextsList.Add(this);

            CommandList.Add(new RoutedCommandModel<object>(AddressViewCommands.Select,
                           _ =>
                           {
                               // Fetched before branching but used only when the row is selected.
                               // The IsEditable guard means a parent is present whenever the
                               // command can run.
                               var parent = this.GetPredecessor<IReplicateTargetsListView>();
                               // Example: three rows are selected and this one is enabled.
                               // SelectionSetEnabled(false) then disables every selected row that
                               // is still enabled and leaves unselected rows untouched.
                               if (!IsSelected)
                               {
                                   CommEnabled = !CommEnabled;
                               }
                               else
                               {
                                   parent.SelectionSetEnabled(!CommEnabled);
                               }
                           },
                           (_) => IsEditable));


          
        }
        private ValueStatus m_Status;

        private bool m_CommEnabled;


        public IParentInfo<object> ParentInfo { get; private set; }

        private LookupBase m_Lookup;

        protected override void OnSelected()
        {
            var lookup = m_Lookup;
            if (lookup == null)
            {
                return;
            }

            // Attaches only when a ReplicateDeviceTargetsView is found above this row; otherwise
            // selection leaves every lookup unchanged.
            var parent = this.GetPredecessor<ReplicateDeviceTargetsView>();
            if (parent != null)
            {
                GlobalContext.LookupManager.GetLookup(parent, true)?.AddChild(lookup);
            }


        }

        protected override void OnDeselected()
        {
            var lookup = m_Lookup;
            if (lookup == null)
            {
                return;
            }

            // Undoes OnSelected under the same predecessor condition.
            var parent = this.GetPredecessor<ReplicateDeviceTargetsView>();
            if (parent != null)
            {
                GlobalContext.LookupManager.GetLookup(parent, true)?.RemoveChild(lookup);
            }


        }
    }
}
