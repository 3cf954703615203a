/*
 * Defines the JSON property names and indices 0 to 7 for an AmUserDevice object, following the
 * same pattern as the other _Def classes. It provides const strings usable as switch case labels,
 * const indices, and a read-only name-to-index table.
 */
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.DS3.Shared
{
	public static class AmUserDevice_Def
	{
		public const string Name = "AmUserDevice";

		public const int DeviceIdentifier_Index = 0;
		public const string DeviceIdentifier_JsonName = "deviceIdentifier";

		public const int DeviceGuid_Index = 1;
		public const string DeviceGuid_JsonName = "deviceGuid";

		public const int User_Index = 2;
		public const string User_JsonName = "user";

		public const int Enable_Index = 3;
		public const string Enable_JsonName = "enable";

		public const int Description_Index = 4;
		public const string Description_JsonName = "description";

		public const int Application_Index = 5;
		public const string Application_JsonName = "application";

		public const int Platform_Index = 6;
		public const string Platform_JsonName = "platform";

		public const int ValidTill_Index = 7;
		public const string ValidTill_JsonName = "validTill";

		/// <summary>
		/// Built from literal copies of the names and indices above. Keeping the two in step is
		/// manual, since nothing here derives one from the other.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
			new Dictionary<string, int>() { { "deviceIdentifier", 0 }, { "deviceGuid", 1 }, { "user", 2 }, { "enable", 3 }, { "description", 4 }, { "application", 5 }, { "platform", 6 }, { "validTill", 7 } }
		);
	}
}
