/*
 * Enumerations for shaping data requests: include or exclude selection, sort direction, which
 * property set to return, and condition operators grouped by operand shape (scalar with scalar,
 * scalar with a list, list with a list), plus And, Or and Not for combining conditions.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core2.Rest.Validation;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALROVO.Core2.Rest.RemoteData {
  public enum DefaultRequestSelectOperation {
    Include,
    Exclude
  }

    public enum RequestOrderDirection {
        Asc,
        Desc
    }

    public enum RequestSelectPropertySet {
        DefaultProperties,
        NoProperties,
        AllProperties
    }

    public enum RequestConditionOperatorScalarWithScalarV3 {
        /// <summary>
        /// Later members number upward in declared order, so inserting one shifts every value after
        /// it.
        /// </summary>
        IsNull = 0,
        IsNotNull,

        Eq,
        Neq,
        Lt,
        Lte,
        Gt,
        Gte,

        Contains,
        IsNullOrEmpty,
        Regex,
        StartsWith,
        EndsWith,
        HasFlag,
        HasNotFlag
    }

    public enum RequestConditionOperatorScalarWithScalarsV3 {
        In = 0,
        NotIn
    }

    public enum RequestConditionOperatorScalarsWithScalarsV3 {
        ContainsAll = 0,
        ContainsAny,
        ContainsExactSet,
    }

    public enum RequestConditionOperatorLogicV3
    {
        And = 0,
        Or,
        Not
    }
}
