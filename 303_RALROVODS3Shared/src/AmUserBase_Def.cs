/*
 * Holds the JSON names and positions of AmUserBase's four properties. The const names serve as
 * case labels in Read's switch, the indices are passed by Write, and the lookup table is what
 * GetDefinition returns.
 */
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.DS3.Shared
{
	public static class AmUserBase_Def
	{
		public const string Name = "AmUserBase";

		public const int Guid_Index = 0;
		public const string Guid_JsonName = "guid";

		public const int Login_Index = 1;
		public const string Login_JsonName = "login";

		public const int NativeDomain_Index = 2;
		public const string NativeDomain_JsonName = "nativeDomain";

		public const int RelationType_Index = 3;
		public const string RelationType_JsonName = "relationType";

		/// <summary>
		/// The literals here repeat the constants above, so a rename or renumbering has to change
		/// both places.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
			new Dictionary<string, int>() { { "guid", 0 }, { "login", 1 }, { "nativeDomain", 2 }, { "relationType", 3 } }
		);
	}
}
