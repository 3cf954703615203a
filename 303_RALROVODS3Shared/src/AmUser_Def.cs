/*
 * Supplies AmUser's 31 JSON property names and their indices 0 to 30. AmUser.Read uses the const
 * names as switch case labels, which C# requires to be constants. AmUser.Write passes each name
 * with its index, and GetDefinition returns the Properties table, which maps each name to the same
 * index. The index order matches the order in which Write emits the properties.
 */
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.DS3.Shared
{
	public static class AmUser_Def
	{
		/// <summary>
		/// AmUser.Read passes this to RethrowException to name the type in errors; it is the same
		/// text that GetAlias returns.
		/// </summary>
		public const string Name = "AmUser";

		/// <summary>
		/// JSON names are camelCase while the C# properties are PascalCase, for example Guid and
		/// guid or BlockState and blockState. Read compares the JSON names exactly.
		/// </summary>
		public const int Guid_Index = 0;
		public const string Guid_JsonName = "guid";

		public const int Login_Index = 1;
		public const string Login_JsonName = "login";

		public const int NativeDomain_Index = 2;
		public const string NativeDomain_JsonName = "nativeDomain";

		public const int Firstname_Index = 3;
		public const string Firstname_JsonName = "firstname";

		public const int Surname_Index = 4;
		public const string Surname_JsonName = "surname";

		public const int State_Index = 5;
		public const string State_JsonName = "state";

		public const int BlockState_Index = 6;
		public const string BlockState_JsonName = "blockState";

		public const int ValidFrom_Index = 7;
		public const string ValidFrom_JsonName = "validFrom";

		public const int ValidTo_Index = 8;
		public const string ValidTo_JsonName = "validTo";

		public const int Description_Index = 9;
		public const string Description_JsonName = "description";

		public const int Email_Index = 10;
		public const string Email_JsonName = "email";

		public const int Phone_Index = 11;
		public const string Phone_JsonName = "phone";

		public const int Language_Index = 12;
		public const string Language_JsonName = "language";

		public const int Created_Index = 13;
		public const string Created_JsonName = "created";

		public const int Creator_Index = 14;
		public const string Creator_JsonName = "creator";

		public const int LastUpdate_Index = 15;
		public const string LastUpdate_JsonName = "lastUpdate";

		public const int LastUpdater_Index = 16;
		public const string LastUpdater_JsonName = "lastUpdater";

		public const int LastLogin_Index = 17;
		public const string LastLogin_JsonName = "lastLogin";

		public const int LastAccess_Index = 18;
		public const string LastAccess_JsonName = "lastAccess";

		public const int Auth_Index = 19;
		public const string Auth_JsonName = "auth";

		/// <summary>
		/// Each count (20, 22, 24, 26) sits directly before its list (21, 23, 25, 27), the same
		/// order Write uses.
		/// </summary>
		public const int ExternalDomainCount_Index = 20;
		public const string ExternalDomainCount_JsonName = "externalDomainCount";

		public const int ExternalDomains_Index = 21;
		public const string ExternalDomains_JsonName = "externalDomains";

		public const int DirectGroupCount_Index = 22;
		public const string DirectGroupCount_JsonName = "directGroupCount";

		public const int DirectGroups_Index = 23;
		public const string DirectGroups_JsonName = "directGroups";

		public const int IndirectGroupCount_Index = 24;
		public const string IndirectGroupCount_JsonName = "indirectGroupCount";

		public const int IndirectGroups_Index = 25;
		public const string IndirectGroups_JsonName = "indirectGroups";

		public const int ImplicitGroupCount_Index = 26;
		public const string ImplicitGroupCount_JsonName = "implicitGroupCount";

		public const int ImplicitGroups_Index = 27;
		public const string ImplicitGroups_JsonName = "implicitGroups";

		public const int AllowedEffectivePermissions_Index = 28;
		public const string AllowedEffectivePermissions_JsonName = "allowedEffectivePermissions";

		public const int AppPermissions_Index = 29;
		public const string AppPermissions_JsonName = "appPermissions";

		/// <summary>
		/// This is the highest index, 30. Another property would take 31 here and would need a
		/// matching entry in Properties.
		/// </summary>
		public const int RelationType_Index = 30;
		public const string RelationType_JsonName = "relationType";

		/// <summary>
		/// Thirty-one entries that repeat the constants above as literals. A mismatch between a
		/// constant and its entry would make Properties disagree with the names and indices that
		/// Read and Write use.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
			new Dictionary<string, int>() { { "guid", 0 }, { "login", 1 }, { "nativeDomain", 2 }, { "firstname", 3 }, { "surname", 4 }, { "state", 5 }, { "blockState", 6 }, { "validFrom", 7 }, { "validTo", 8 }, { "description", 9 }, { "email", 10 }, { "phone", 11 }, { "language", 12 }, { "created", 13 }, { "creator", 14 }, { "lastUpdate", 15 }, { "lastUpdater", 16 }, { "lastLogin", 17 }, { "lastAccess", 18 }, { "auth", 19 }, { "externalDomainCount", 20 }, { "externalDomains", 21 }, { "directGroupCount", 22 }, { "directGroups", 23 }, { "indirectGroupCount", 24 }, { "indirectGroups", 25 }, { "implicitGroupCount", 26 }, { "implicitGroups", 27 }, { "allowedEffectivePermissions", 28 }, { "appPermissions", 29 }, { "relationType", 30 } }
		);
	}
}
