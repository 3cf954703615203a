/*
 * Wraps a device item from the solution model as one row in the replicate-value dialog's target
 * list. The row exposes the item's name and Modbus address, and the TCP address and port read from
 * the item's link properties. CommEnabled marks the row as a replication target and Status holds
 * its result. The Select command flips the flag for this row alone or, when the row is part of a
 * selection, for every selected row through the owning list. Selecting the row attaches its lookup
 * to the parent list's lookup, and deselecting it detaches it again.
 */
using RALROVO.ApplicationModel;

using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;

using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    internal sealed class ReplicateDeviceTargetView
        : ModelViewModel<Item>,
        IReplicateTargetView
    {
        public bool CommEnabled
        {
            get => m_CommEnabled;
            set => ChangeProperty(ref m_CommEnabled, value);
        }

        public ValueStatus Status
        {
            get => m_Status;
            set => ChangeProperty(ref m_Status, value);
        }

        /// <summary>
        /// False when no IReplicateTargetsListView sits above this row, so commands gated by it
        /// stay disabled for a row without a list.
        /// </summary>
        public bool IsEditable =>
           this.GetPredecessor<IReplicateTargetsListView>()?.IsEditable ?? false;


        private ModbusDeviceParameters DeviceParameters =>
                  DeviceProperties.DeviceParameters.Get(WrappedItem) as ModbusDeviceParameters;

        private DeviceTcpLinkParameters LinkParameters =>
                   DeviceProperties.DeviceLinkParameters.Get(WrappedItem) as DeviceTcpLinkParameters;

        public string Name => ItemProperties.NameProperty.Get(WrappedItem);

        public byte DeviceAddress => DeviceParameters.DeviceAddress;

        public string DeviceIpAddress => LinkParameters.DeviceIpAddress;

        public uint DevicePort => LinkParameters.DevicePort;

        public ReplicateDeviceTargetView(Item device)
            : base("default", device)
        {
            ParentInfo = new ParentInfo();
            // The row's own lookup publishes it as the ISelectable; this is the lookup that
            // OnSelected and OnDeselected attach to and detach from the parent's lookup.
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            m_Lookup.SetValue(nameof(ISelectable), this);

            ContextsList.Add(this);


            CommandList.Add(new RoutedCommandModel<object>(AddressViewCommands.Select,
                           _ =>
                           {
                               // An unselected row toggles only itself. A selected row instead
                               // pushes the inverse of its own flag onto the whole selection: if
                               // this row is off, SelectionSetEnabled(true) turns on every
                               // selected row that is off, so a mixed selection ends up uniform.
                               if (!IsSelected)
                               {
                                   CommEnabled = !CommEnabled;
                               }
                               else
                               {
                                   this.GetPredecessor<IReplicateTargetsListView>().SelectionSetEnabled(!CommEnabled);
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
            if (lookup == null) { return; }

            // Nothing is attached when there is no lookup or no ReplicateDeviceTargetsView above
            // this row.
            var parent = this.GetPredecessor<ReplicateDeviceTargetsView>();
            if (parent != null) { GlobalContext.LookupManager.GetLookup(parent, true)?.AddChild(lookup); }
        }

        protected override void OnDeselected()
        {
            var lookup = m_Lookup;
            if (lookup == null) { return; }

            // Mirrors OnSelected, so the parent lookup holds this row's lookup only while the row
            // is selected.
            var parent = this.GetPredecessor<ReplicateDeviceTargetsView>();
            if (parent != null) { GlobalContext.LookupManager.GetLookup(parent, true)?.RemoveChild(lookup); }
        }

    }
}
