/*
 * View model for one editable routing table row, exposing a RoutingTableItem's fields with change
 * notifications for dialog bindings. InitializeView stores the known network interfaces, which the
 * Interface setter reads, so it must run before Interface is assigned. Flags are kept in one bit
 * field and exposed as two boolean properties. GetRoutingTableItem builds a fresh RoutingTableItem
 * from the edited values.
 */
namespace RALROVO.SharkPLC.IDE.View.Dialog.RoutingTableDialog
{
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using System.Collections.Generic;
    using System.Linq;
    public class RoutingTableItemView : ViewModelBase, ISelectable, IOrderIndex
    {
        IPAddressValue m_Destination;
        IPAddressValue m_Mask;
        IEnumerable<string> m_NetworkInterfaces;
        IEnumerable<string> m_Interfaces;
        string m_Interface;
        IPAddressValue m_Gateway;
        int m_Metric;
        RoutingTableFlags m_Flags;
        int m_OrderIndex;
        public IPAddressValue Destination
        {
            get => m_Destination;
            set => DoPropertyChange(ref m_Destination, nameof(Destination), value);
        }
        public IPAddressValue Mask
        {
            get => m_Mask;
            set => DoPropertyChange(ref m_Mask, nameof(Mask), value);
        }
        public IEnumerable<string> Interfaces
        {
            get => m_Interfaces;
            set => DoPropertyChange(ref m_Interfaces, nameof(Interfaces), value);
        }
        public string Interface
        {
            get => m_Interface;
            set
            {
                DoPropertyChange(ref m_Interface, nameof(Interface), value);
                // This keeps the offered choices consistent with the current value. For example,
                // "eth9" against {"eth0","eth1"} gives {"eth0","eth1","eth9"}. The list is rebuilt
                // from m_NetworkInterfaces each time, so at most one extra entry is shown.
                if (m_NetworkInterfaces.Contains(value))
                {
                    Interfaces = m_NetworkInterfaces;
                }
                else
                {
                    Interfaces = m_NetworkInterfaces.Concat(new string[] { value }).ToList();
                }
            }
        }
        public IPAddressValue Gateway
        {
            get => m_Gateway;
            set => DoPropertyChange(ref m_Gateway, nameof(Gateway), value);
        }
        public int Metric
        {
            get => m_Metric;
            set => DoPropertyChange(ref m_Metric, nameof(Metric), value);
        }
        public bool Flag_Default
        {
            get => m_Flags.HasFlag(RoutingTableFlags.Default);
            set
            {
                // Only the Default bit is set or cleared here; Implicit and any other bits are
                // left as they were.
                m_Flags = value
                    ? m_Flags | RoutingTableFlags.Default
                    : m_Flags & ~RoutingTableFlags.Default;
                RaiseFlagsPropertyChanged();
            }
        }
        public bool Flag_Implicit
        {
            get => m_Flags.HasFlag(RoutingTableFlags.Implicit);
            set
            {
                m_Flags = value
                    ? m_Flags | RoutingTableFlags.Implicit
                    : m_Flags & ~RoutingTableFlags.Implicit;
                RaiseFlagsPropertyChanged();
            }
        }
        public int OrderIndex
        {
            get => m_OrderIndex;
            set => DoPropertyChange(ref m_OrderIndex, nameof(OrderIndex), value);
        }
        /// <summary>
        /// Both boolean properties read the same m_Flags field, so both are notified whenever
        /// either one changes.
        /// </summary>
        private void RaiseFlagsPropertyChanged()
        {
            RaisePropertyChanged(nameof(Flag_Default));
            RaisePropertyChanged(nameof(Flag_Implicit));
        }
        public RoutingTableItemView()
        {

        }
        public void InitializeView(RoutingTableItem routingTableItem, IEnumerable<string> interfaces, int orderIndex = 0)
        {
            // Fields are assigned directly, bypassing the Interfaces setter, and the notification
            // is raised once by hand.
            m_NetworkInterfaces = interfaces;
            m_Interfaces = interfaces;
            RaisePropertyChanged(nameof(Interfaces));
            OrderIndex = orderIndex;
            // With a null item, only the interface list and order index are set; the other
            // properties keep their current values.
            if (routingTableItem == null) return;
            Destination = new IPAddressValue(routingTableItem.Destination);
            Mask = new IPAddressValue(routingTableItem.Mask);
            // Assigning through the setter extends the interface list when the stored interface is
            // not among those passed in.
            Interface = routingTableItem.Interface;
            Gateway = new IPAddressValue(routingTableItem.Gateway);
            Metric = routingTableItem.Metric;
            // The whole flag set is copied at once, then both boolean views are notified.
            m_Flags = routingTableItem.Flags;
            RaiseFlagsPropertyChanged();
        }
        public RoutingTableItem GetRoutingTableItem()
        {
            // Values are read out of the IPAddressValue wrappers into a new object on each call,
            // so the item given to InitializeView is not altered.
            return new RoutingTableItem
            {
                Destination = Destination.ValueProperty,
                Mask = Mask.ValueProperty,
                Interface = Interface,
                Gateway = Gateway.ValueProperty,
                Metric = Metric,
                Flags = m_Flags
            };
        }
    }
}
