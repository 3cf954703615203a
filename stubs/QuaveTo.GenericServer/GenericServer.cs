// Stand-in for the managed plug-in base of the OPC DA server toolkit (the toolkit can't be had).
// In the toolkit this base is source built into the plug-in beside the toolkit's own General.cs
// (435), whose callback delegates it takes, so 435's project compiles it. Only the members that
// 435 and 002's DASserverCLR call, written from those callers: the server's managed half hands
// its callbacks over with DefineCallbacks, and AddItem/SetItemValue publish items through them.
using System;

namespace QuaveTo
{
    public class GenericServer
    {
        /// <summary>The status the toolkit's managed half gives for a call it does not implement.</summary>
        const int NotImplemented = -1073478650;

        static QuaveTo.AddItem s_add_item;
        static QuaveTo.SetItemValue s_set_item_value;

        public void DefineCallbacks(QuaveTo.AddItem addItem, DeleteItem deleteItem, ShutDownRequest shutDownRequest, QuaveTo.SetItemValue setItemValue,
            GetRefreshNeed getRefreshNeed, SetServerState setServerState, GetServerInfo getServerInfo, GetItemInfo getItemInfo)
        {
            s_add_item = addItem;
            s_set_item_value = setItemValue;
        }

        public void DefineCallbacks2(GetServerInstanceInfo getServerInstanceInfo)
        {
        }

        /// <summary>Adds an item to the server's cache.</summary>
        public static int AddItem(int appItemHandle, string itemId, int accessRights, object initValue, short quality, DateTime timestamp, int scanRate)
        {
            return s_add_item(appItemHandle, itemId, accessRights, initValue, quality, timestamp, scanRate);
        }

        /// <summary>Sets an item's value in the server's cache.</summary>
        public static int SetItemValue(int appItemHandle, object newValue, short quality, DateTime timestamp)
        {
            return s_set_item_value(appItemHandle, newValue, quality, timestamp);
        }

        // Plug-in handled properties, lookups and browsing; a plug-in that leaves them to the server
        // answers as not implemented.
        public int GetPropertyValue(int itemHandle, int propertyID, ref object value)
        {
            return NotImplemented;
        }

        public string LookupItemID(int clientAppHandle, string fullItemID, int propertyID)
        {
            return null;
        }

        public int BrowseGetFullItemID(string itemDataID, string currentBranch, ref string itemID)
        {
            return NotImplemented;
        }

        public int Browse(string path, int maxElements, int filter, string nameFilter, string vendorFilter, ref string continuationPoint, ref int count, ref BrowseNodeInfo[] elements)
        {
            return NotImplemented;
        }
    }

    /// <summary>A value an OPC client writes to an item.</summary>
    public class DeviceItemValue
    {
        public int Handle;
        public object Value;
        public bool QualitySpecified;
        public short Quality;
        public bool TimestampSpecified;
        public DateTime Timestamp;
    }

    /// <summary>An item of the toolkit's sample configuration.</summary>
    public class ItemDef
    {
        public string ID;
        public object Value;
    }

    /// <summary>One element of a browse answer.</summary>
    public class BrowseNodeInfo
    {
        public string Name;
        public string ItemID;
        public int Flags;
    }
}
