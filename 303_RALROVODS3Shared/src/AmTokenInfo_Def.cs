/*
 * Defines the JSON names and indexes for an AmTokenInfo shape, token at 0 and user at 1, and the
 * read-only map from each name to its index.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
	public static class AmTokenInfo_Def
	{
		public const string Name = "AmTokenInfo";

		public const int Token_Index = 0;
		public const string Token_JsonName = "token";

		public const int User_Index = 1;
		public const string User_JsonName = "user";

		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
	   {
			{ Token_JsonName, Token_Index},
			{ User_JsonName, User_Index},
	   });


	}
}
