using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace QuaveTo
{
	/// <summary>
	/// Description of variable
	/// </summary>
	[Serializable()]
	public class ItemData
	{
		public string name;			// variable name 
		public object Value;
		public OPCQuality Quality;
		public DateTime Timestamp;
		public int handle;	// client handle
		public ConfigDefs itemDefs;
	}

	/// <summary>
	/// Description of defaults
	/// </summary>
	[Serializable()]
	public class ConfigDefs
	{
		public OPCAccess accRight;
		public UInt16 dataType;
	}

	/// <summary>
	/// Description of data set
	/// </summary>
	public class ConfigData
	{
		public ItemData[] Items;

		public ConfigData(int numItems)
		{
			// Slots start null and must all be filled before findIndexOf runs, which reads each
			// entry's name.
			Items = new ItemData[numItems];
		}

		public ConfigData(ItemDef[] itms)
		{
			Items = new ItemData[itms.Length];
			// Each item's handle equals its array index, and every item starts read-writeable with
			// good quality.
			for (int j = 0; j < itms.Length; j++)
				Items[j] = NewItem(itms[j].ID, j, OPCAccess.READWRITEABLE, itms[j].Value, OPCQuality.GOOD);
		}

		/// <summary>
		/// Help function to create new items
		/// </summary>
		public ItemData NewItem(string Name, int appHandle, OPCAccess aMode, object val, OPCQuality qual)
		{
			ItemData item = new ItemData();
			// dataType is never set here, so it stays 0.
			item.itemDefs = new ConfigDefs();

			item.name = Name;
			item.handle = appHandle;
			item.itemDefs.accRight = aMode;

			item.Value = val;
			item.Quality= qual;
			item.Timestamp = System.DateTime.Now;

			return item;
		}

		public int findIndexOf(string name)
		{
			// Exact, case-sensitive match; the first match wins and -1 means not found.
			for (int j = 0; j < Items.Length; j++)
				if (Items[j].name == name)
					return j;
			return -1;
		}
	}
}
