/*
 * A tree-model node that wraps one document item and shows that item's display name as its text.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Base item of tree for device 
    /// </summary>
    public class DeviceTreeItem : TreeModel
    {
        public DeviceTreeItem(Item device)
        {
            m_Device = device;
        }

        private RALROVO.ApplicationModel.Infrastructure.Document.Item m_Device;
        public RALROVO.ApplicationModel.Infrastructure.Document.Item Device
        {
            get { return m_Device; }
            // Goes through DoPropertyChange, so replacing the device raises a change notification
            // for Device.
            set { this.DoPropertyChange(ref m_Device, nameof(Device), value); }
        }

        public override string ToString()
        {
            // A node built with a null device prints "<unknown>" instead of failing.
            if (m_Device == null)
                return "<unknown>";

            return m_Device.GetDisplayName();
        }
    }
}
