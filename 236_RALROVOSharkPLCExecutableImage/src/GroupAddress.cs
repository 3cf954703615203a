/*
 * Base for a group's driver-specific address: it is parented to its VariableGroup, may link to a
 * DeviceAddress, and leaves its binary layout to the subclass's Write and Read.
 */
using System.IO;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class GroupAddress : ImagePartBase
    {
        private DeviceAddress m_DeviceAddress;

        public abstract void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo);

        public abstract void Read(BinaryReader br, ImagePartSimpleInfo partInfo);

        public DeviceAddress DeviceAddress
        {
            get => this.m_DeviceAddress;
            set => this.m_DeviceAddress = value;
        }

        public GroupAddress(VariableGroup group) : base(group) {}
    }
}
