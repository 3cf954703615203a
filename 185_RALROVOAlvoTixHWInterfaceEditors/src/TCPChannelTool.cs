/*
 * Describes the TCP channel kind to the editors, classed as Remote, with constant text and a fixed
 * kind identifier. Its only state is one settable instance identifier. VirtualClone returns a new
 * object of the same kind.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.ClientChannels
{
    using System;

    public class TCPChannelTool : IChannelTool
    {
        private Guid m_channel_instance;

        public TCPChannelTool()
        {
        }

        public string Description
        {
            get
            {
                return "TCP channel";
            }
        }

        public string DefaultName
        {
            get
            {
                return "tcp";
            }
        }

        public ChannelType Type
        {
            get
            {
                return ChannelType.Remote;
            }
        }

        public Guid ChannelTypeGUID
        {
            get
            {
                // A new Guid is parsed on every read, so two reads are separate objects that
                // always compare equal.
                return new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8");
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
            // The clone's instance identifier starts at the default value, and callers that need
            // one must set it.
            TCPChannelTool clone = new TCPChannelTool();
            return clone;
        }
    }
}
