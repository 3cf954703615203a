using System.Collections.Generic;

#pragma warning disable CA1707        // Identifiers should not contain underscores

// Nomenclature:
//      scalar ........ int, string, bool, date and time, etc
//      false ......... false
//      others ........ vector, class, yaml elements, other unknown types, ...

namespace RALROVO.Service.Shared.Rest.V3
{
    public class RequestFilters : List<RequestFilterScopeV3>
    {
    }

    public class RequestFilterScopeV3
    {
        private string? m_Scope;
        public string Scope
        {
            // Reads and writes both map null to an empty string, so Scope is never null, even
            // before it is set.
            get => m_Scope ?? string.Empty;
            set => m_Scope = value ?? string.Empty;
        }

        public RequestConditionV3? Condition { get; set; }
        public Dictionary<string, string>? Options { get; set; }
    }
}
