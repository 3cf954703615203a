/*
 * Declares four channel kinds and the channel tool contract: a read-only name, description, kind
 * and type identifier, a settable instance identifier, and a clone returning the same interface.
 */
using System;

namespace RALROVO.AlvoTix.HW.Interface.Editors
{
    public enum ChannelType
    {
        Bus,
        PointToPoint,
        Remote,
        Local
    }

    public interface IChannelTool
    {
        string Description
        {
            get;
        }
        string DefaultName
        {
            get;
        }
        ChannelType Type
        {
            get;
        }
        Guid ChannelTypeGUID
        {
            get;
        }
        Guid ChannelInstanceGUID
        {
            get;
            set;
        }
        IChannelTool VirtualClone();
    }
}
