/*
 * Holds only the JSON name constants and the name-to-index table for the prefixes request.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.DS3.Shared
{
    public static class UpdateDomainPrefixesRequest_Def
    {
        public const string Name = "UpdateDomainPrefixesRequest";
        
        public const int Prefixes_Index = 0;
        public const string Prefixes_JsonName = "prefixes";
        
        /// <summary>
        /// The value 0 must match Prefixes_Index, and the wrapper keeps this table read-only.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { "prefixes" , 0 }
        });
    }
}
