/*
 * Names and indices for AmUserBlockState's two properties. The constants feed Read's switch and
 * Write, and Properties is what GetDefinition returns.
 */
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.DS3.Shared
{
	public static class AmUserBlockState_Def
	{
		public const string Name = "AmUserBlockState";

		public const int Reasons_Index = 0;
		public const string Reasons_JsonName = "reasons";

		public const int TooManyInvalidLoginsBlockedTo_Index = 1;
		public const string TooManyInvalidLoginsBlockedTo_JsonName = "tooManyInvalidLoginsBlockedTo";

		/// <summary>
		/// Must list the same name and index pairs as the constants above.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
			new Dictionary<string, int>() { { "reasons", 0 }, { "tooManyInvalidLoginsBlockedTo", 1 } }
		);
	}
}
