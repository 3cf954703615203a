/*
 * Holds only the constant table for a response type: its alias, the JSON names domains and members
 * with the indexes 0 and 1, and a read-only map from name to index built from them.
 */
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.SerializationStj;
using System.Text.Json;
using RALROVO.Core.Extensions;

namespace RALROVO.DS3.Shared
{
    public static class GetFullEntityIdentificationsResponse_Def
    {
        public const string Name = "GetFullEntityIdentificationsResponse";

        public const int Domains_Index = 0;
        public const string Domains_JsonName = "domains";

        public const int Members_Index = 1;
        public const string Members_JsonName = "members";

        /// <summary>
        /// Built once at type initialization, so a duplicated name would make that initialization
        /// throw.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { Domains_JsonName, Domains_Index },
            { Members_JsonName, Members_Index },
        });
    }
}
