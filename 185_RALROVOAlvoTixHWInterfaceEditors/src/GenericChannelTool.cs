/*
 * Describes the generic channel kind to the editors, with constant text, a Remote classification
 * and a fixed kind identifier. Its only state is one settable instance identifier. VirtualClone
 * hands back a new object of the same kind.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.ClientChannels
{
    using System;

    public class GenericChannelTool : IChannelTool
    {
        private Guid m_ChannelInstance;

        public GenericChannelTool()
        {
        }

        public string Description
        {
            get
            {
                return "Generic channel (SQL, SW drivers)";
            }
        }

        public string DefaultName
        {
            get
            {
                return "generic";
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
                // A new Guid is parsed on every read, and each result compares equal to the
                // others.
                return new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1");
            }
        }

        public Guid ChannelInstanceGUID
        {
            get
            {
                return this.m_ChannelInstance;
            }
            set
            {
                this.m_ChannelInstance = value;
            }
        }

        public IChannelTool VirtualClone()
        {
            // The clone starts with the default instance identifier rather than this object's.
            GenericChannelTool clone = new GenericChannelTool();
            return clone;
        }
    }
}
