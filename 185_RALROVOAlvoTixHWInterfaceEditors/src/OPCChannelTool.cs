/*
 * Describes the OPC channel kind to the editors, and unlike the Remote kinds it reports Local. It
 * keeps its kind identifier in a field instead of parsing it on every read. It also holds one
 * settable instance identifier, and VirtualClone builds a fresh object of the same kind.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.ClientChannels
{
    using System;

    public class OPCChannelTool : IChannelTool
    {
        private Guid m_channel_instance;
        /// <summary>
        /// This is set per object at construction and never reassigned in this class, so every
        /// instance reports the same kind identifier.
        /// </summary>
        private Guid OPCUpdateChannelGUID = new Guid("829F8848-20B9-41aa-B3AD-2EB9E5531E49");

        public OPCChannelTool()
        {
        }

        public string Description
        {
            get
            {
                return "OPC channel";
            }
        }

        public string DefaultName
        {
            get
            {
                return "opc";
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
                return this.OPCUpdateChannelGUID;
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
            // The new object's instance identifier is the default value, not this object's.
            OPCChannelTool clone = new OPCChannelTool();
            return clone;
        }
    }
}
