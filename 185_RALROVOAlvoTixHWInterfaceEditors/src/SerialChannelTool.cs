/*
 * Describes the serial channel kind to the editors as a Local channel, with constant text, a fixed
 * kind identifier and one settable instance identifier. VirtualClone returns a new object of the
 * same kind.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.ClientChannels
{
    using System;

    public class SerialChannelTool : IChannelTool
    {
        private Guid m_channel_instance;

        public SerialChannelTool()
        {
        }

        public string Description
        {
            get
            {
                return "Serial channel";
            }
        }

        public string DefaultName
        {
            get
            {
                // InternalChannelTool returns the same name, so tell the two kinds apart by
                // ChannelTypeGUID, not by this name.
                return "bus";
            }
        }

        public ChannelType Type
        {
            get
            {
                return ChannelType.Local;
            }
        }

        public Guid ChannelTypeGUID
        {
            get
            {
                return new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
            }
        }

        public Guid ChannelInstanceGUID
        {
            get
            {
                return this.m_channel_instance;
            }
            set
            {
                this.m_channel_instance = value;
            }
        }

        public IChannelTool VirtualClone()
        {
            // The instance identifier is not copied, so the clone holds the default value until it
            // is assigned.
            SerialChannelTool clone = new SerialChannelTool();
            return clone;
        }

    }
}
