/*
 * Describes the UDP channel kind to the editors, classed as Local unlike TCPChannelTool, with
 * constant text and a fixed kind identifier. It holds one settable instance identifier.
 * VirtualClone returns a new object of the same kind.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.ClientChannels
{
    using System;

    public class UDPChannelTool : IChannelTool
    {
        /// <summary>
        /// This is the only mutable state, and ChannelInstanceGUID reads and writes it directly
        /// without checks.
        /// </summary>
        private Guid m_channel_instance;

        public UDPChannelTool()
        {
        }

        public string Description
        {
            get
            {
                return "UDP channel";
            }
        }

        public string DefaultName
        {
            get
            {
                return "udp";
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
                return new Guid("E6A0EFBB-22D8-479e-8779-D7631F86B878");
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
            // is set.
            UDPChannelTool clone = new UDPChannelTool();
            return clone;
        }

    }
}
