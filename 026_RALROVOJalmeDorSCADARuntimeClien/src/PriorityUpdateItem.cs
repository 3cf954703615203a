/*
 * A plain holder that groups a GUID, an UpdaterItem and a DateTime named ExpireTime; its
 * constructor only copies the three arguments into public fields.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.ClientUpdater
{
	using System;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

    internal class PriorityUpdateItem
    {
        public Guid ItemGuid;
        public DateTime ExpireTime;
        public UpdaterItem Item;
        public PriorityUpdateItem(Guid itemGuid, 
            DateTime expireTime, UpdaterItem item)
        {
            ItemGuid = itemGuid;
            ExpireTime = expireTime;
            Item = item;
        }
    }
}
