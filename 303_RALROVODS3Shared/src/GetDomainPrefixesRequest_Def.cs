/*
 * Declares only the naming data for the domain prefixes request: its type name and an empty
 * name-to-index table, so no JSON properties are defined for it.
 */
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    public static class GetDomainPrefixesRequest_Def
    {
        public const string Name = "GetDomainPrefixesRequest";

        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
            });
    }
}
