/*
 * Describes the internal channel kind to the editors, with constant text, a Remote classification
 * and a fixed kind identifier. It holds one settable instance identifier. VirtualClone produces a
 * fresh object of the same kind.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.ClientChannels
{
    using System;

    public class InternalChannelTool : IChannelTool
    {
        private Guid m_ChannelInstance;

        public InternalChannelTool()
        {
        }

        public string Description
        {
            get
            {
                return "Internal channel (SharkPLC internal variables)";
            }
        }

        public string DefaultName
        {
            get
            {
                // SerialChannelTool returns the same default name, so this value alone does not
                // tell the two kinds apart; ChannelTypeGUID does.
                return "bus";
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
                return new Guid("3EFC7F60-E017-468b-A875-1B6DD94674D7");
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
            // Only the constant kind-level values carry over, and the instance identifier is left
            // at its default.
            InternalChannelTool clone = new InternalChannelTool();
            return clone;
        }
    }
}
