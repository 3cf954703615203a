/*
 * Shared item fields: a type string plus optional project and item ids.
 */
using System;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public abstract class GetNewVersionInfoItemBase
    {
        public String ItemType;

        public Guid? ProjectId;
        public Guid? ItemId;

    }

}
