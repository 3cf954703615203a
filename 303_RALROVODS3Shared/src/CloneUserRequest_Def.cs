/*
 * Declares the JSON layout named CloneUserRequest as constants: eleven properties, each with a
 * camelCase JSON name and a fixed index from 0 to 10, plus a read-only map from name to index.
 * Nothing here reads or writes JSON itself.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
	public static class CloneUserRequest_Def
	{
		public const string Name = "CloneUserRequest";

		/// <summary>
		/// sourceUserGuid takes index 0. The index and JSON name constants come in pairs, and the
		/// map below repeats every pair.
		/// </summary>
		public const int SourceUserGuid_Index = 0;
		public const string SourceUserGuid_JsonName = "sourceUserGuid";

		public const int Login_Index = 1;
		public const string Login_JsonName = "login";

		public const int Firstname_Index = 2;
		public const string Firstname_JsonName = "firstname";

		public const int Surname_Index = 3;
		public const string Surname_JsonName = "surname";

		public const int Description_Index = 4;
		public const string Description_JsonName = "description";

		public const int ValidFrom_Index = 5;
		public const string ValidFrom_JsonName = "validFrom";

		public const int ValidTo_Index = 6;
		public const string ValidTo_JsonName = "validTo";

		public const int Email_Index = 7;
		public const string Email_JsonName = "email";

		public const int Phone_Index = 8;
		public const string Phone_JsonName = "phone";

		public const int Language_Index = 9;
		public const string Language_JsonName = "language";

		public const int Auth_Index = 10;
		public const string Auth_JsonName = "auth";

		/// <summary>
		/// Wrapping in ReadOnlyDictionary stops callers from changing the map after initialization.
		/// Adding an entry means a new name constant, the next index (11) and a line here, and a
		/// duplicate name throws during type initialization.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>
		(
			new System.Collections.Generic.Dictionary<string, int>
			{
				//order by index
				{ SourceUserGuid_JsonName, SourceUserGuid_Index },
				{ Login_JsonName, Login_Index },
				{ Firstname_JsonName, Firstname_Index },
				{ Surname_JsonName, Surname_Index },
				{ Description_JsonName, Description_Index },
				{ ValidFrom_JsonName, ValidFrom_Index },
				{ ValidTo_JsonName, ValidTo_Index },
				{ Email_JsonName, Email_Index },
				{ Phone_JsonName, Phone_Index },
				{ Language_JsonName, Language_Index },
				{ Auth_JsonName, Auth_Index },
			}
		);
	}
}
