/*
 * Describes one channel kind to the editors through IChannelTool, with constant text, the Remote
 * classification and a fixed kind identifier. It also holds one settable instance identifier as
 * its only mutable state. VirtualClone returns a new object of the same kind, on which callers can
 * set a separate instance identifier.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.ClientChannels
{
    using System;

    /// <summary>
    /// Native AlvoTix channel kind, reported as Remote, with a fixed kind identifier and a settable
    /// instance identifier.
    /// </summary>
    public class AlvoTixChannelTool : IChannelTool
    {
        /// <summary>
        /// This is the sole mutable state, and it holds the default Guid until ChannelInstanceGUID
        /// is assigned.
        /// </summary>
        private Guid m_channel_instance;

        public AlvoTixChannelTool()
        {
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

        public string Description
        {
            get
            {
                return "AlvoTix Native channel";
            }
        }

        public string DefaultName
        {
            get
            {
                return "splc";
            }
        }

        public Guid ChannelTypeGUID
        {
            get
            {
                // A new Guid is parsed on each read, but every result compares equal.
                return new Guid("BE810838-29BE-448d-A15B-F972A5D1E561");
            }
        }

        public ChannelType Type
        {
            get
            {
                return ChannelType.Remote;
            }
        }

        public IChannelTool VirtualClone()
        {
            // The clone starts with the default instance identifier, not this object's.
            AlvoTixChannelTool clone = new AlvoTixChannelTool();
            return clone;
        }

    }
}
