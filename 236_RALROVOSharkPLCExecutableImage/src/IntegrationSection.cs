/*
 * Lays out integration driver sections as a list of devices, each carrying its own device address
 * and its own set of variable groups. The section writes a 16-bit device count, then for each
 * device its address followed by the same pointer-and-group block that ClientDriverSectionBase
 * writes for client sections. On read the section builds each device with itself as parent, a
 * fresh address from its factory and empty comm error and priority refresh variables. It passes
 * itself as the driver for group reading. Devices added through either add method are parented to
 * the section first.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage
{
    // This class is needed to add another level to the variable groups
    public class IntegrationDevice : ImagePartBase
    {
        private readonly DeviceAddress m_DeviceAddress;
        private readonly FqNameAndOffset m_CommErrorVariable;
        private readonly FqNameAndOffset m_PriorityRefreshVariable;
        private readonly System.Collections.Generic.List<VariableGroup> m_VariableGroups;

        public DeviceAddress DeviceAddress
        {
            get { return m_DeviceAddress; }
        }

        public System.Collections.Generic.IReadOnlyList<VariableGroup> VariableGroups
        {
            get { return m_VariableGroups.AsReadOnly(); }
        }

        /// <summary>
        /// The two variables are written as pointers in the device's group block, so each must have
        /// a zero offset when Write runs.
        /// </summary>
        public IntegrationDevice(ImagePartBase parent, FqNameAndOffset commErrorVariable, FqNameAndOffset priorityRefreshVariable, DeviceAddress deviceAddress) :
            base(parent)
        {
            m_DeviceAddress = deviceAddress;
            m_CommErrorVariable = commErrorVariable;
            m_PriorityRefreshVariable = priorityRefreshVariable;
            m_VariableGroups = new System.Collections.Generic.List<VariableGroup>();
        }

        public virtual void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            m_DeviceAddress.Write(bw, partInfo);

            ClientDriverSectionBase.WriteGroupsHelper(bw, Image, partInfo, m_CommErrorVariable, m_PriorityRefreshVariable, m_VariableGroups.AsReadOnly());
        }

        /// <summary>
        /// The address supplied at construction is reparented to this device and filled in place;
        /// the variables are not updated by the read, since ReadGroupsHelper does not keep the
        /// pointers.
        /// </summary>
        public virtual void Read(BinaryReader br, ClientDriverSectionBase driver, ImagePartSimpleInfo partInfo)
        {
            this.m_DeviceAddress.SetParent(this);
            this.m_DeviceAddress.Read(br, partInfo);

            ClientDriverSectionBase.ReadGroupsHelper(br, Image, driver, partInfo, m_VariableGroups);
        }

        public void AddVariableGroups(System.Collections.Generic.IEnumerable<VariableGroup> groups)
        {
            ClientDriverSectionBase.AddVariableGroupsAndSetParent(this, m_VariableGroups, groups);
        }
    }

    // This is a Driver object that does not require communication information
    public abstract class IntegrationDriverSection : ClientDriverSectionBase
    {
        private readonly System.Collections.Generic.List<IntegrationDevice> m_Devices;

        // Get the readonly list of devices in this driver section
        public System.Collections.Generic.IReadOnlyList<IntegrationDevice> Devices
        {
            get => this.m_Devices.AsReadOnly();
        }

        // Constructor
        protected IntegrationDriverSection(ImagePartBase parent, FqNameAndOffset commErrorVariable, FqNameAndOffset prioRefreshVariable,
            ulong sectionCustomDataLikeVersion, uint sectionMarker) :
            base(parent, commErrorVariable, prioRefreshVariable, sectionCustomDataLikeVersion, sectionMarker)
        {
            this.m_Devices = new System.Collections.Generic.List<IntegrationDevice>();
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // The device count is 16-bit here, while the group block inside each device uses a
            // 32-bit group count.
            GenericBitConverter.WriteUInt16(Image.Endianness, (System.UInt16)m_Devices.Count, bw);

            foreach (IntegrationDevice device in m_Devices)
            {
                device.Write(bw, new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, m_InfrastructureSubPartsVersion, false));
            }
        }

        public override void ReadContent(System.IO.BinaryReader br, uint sectionLength, bool strippedImage)
        {
            System.UInt16 devCnt = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            this.m_Devices.Clear();
            // The list is cleared first, so reading replaces any devices already held.
            for (int i = 0; i < devCnt; ++i)
            {
                var device = new IntegrationDevice(this, FqNameAndOffset.Empty, FqNameAndOffset.Empty, this.CreateDeviceAddress());
                device.Read(br, this, new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, m_InfrastructureSubPartsVersion, false));
                this.m_Devices.Add(device);
            }
        }

        // Add a single device to the existing set of devices
        public void AddDevice(IntegrationDevice device)
        {
            device.SetParent(this);
            this.m_Devices.Add(device);
        }

        // Add a list of devices to the existing set of devices
        public void AddDevices(System.Collections.Generic.IEnumerable<IntegrationDevice> devices)
        {
            // Copies the input to an array once so the parent pass and AddRange see the same
            // items.
            System.Collections.Generic.IEnumerable<IntegrationDevice> devArr = devices is IntegrationDevice[] ? (IntegrationDevice[])devices : new System.Collections.Generic.List<IntegrationDevice>(devices).ToArray();
            foreach (IntegrationDevice device in devArr)
            {
                device.SetParent(this);
            }
            this.m_Devices.AddRange(devArr);
        }
    }
}
