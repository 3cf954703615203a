/*
 * Parses condition names into a condition type and carries a typed condition with a text value and
 * a Guid. A comparer orders conditions by type.
 */
using System;
using System.Collections.Generic;
namespace RALROVO.Core.Nt.Access.Authentication.Extended;

public enum AppConditionType
{
    None = 0,
    DomainGuid = 1,
    DomainName = 2,
    ProjectGuid = 3,
    ProjectPath = 4,
    DpGuid = 5,
}

public readonly struct AppCondition
{
    public readonly AppConditionType Type;
    public readonly string Value;
    public readonly Guid Guid;

    public AppCondition(AppConditionType type, string value, Guid guid)
    {
        this.Type = type;
        this.Value = value;
        this.Guid = guid;
    }

    /// <summary>
    /// True only when Value is neither null nor empty.
    /// </summary>
    public bool HasText { get { return !string.IsNullOrEmpty(Value); } }

    public static bool TryGetConditionType(string conditionName, out AppConditionType conditionType)
    {
        // The match is exact and case-sensitive, so any other string, such as "domain.guid", maps
        // to None and the method returns false.
        conditionType = conditionName switch
        {
            "Domain.Guid" => AppConditionType.DomainGuid,
            "Domain.Name" => AppConditionType.DomainName,
            "Project.Guid" => AppConditionType.ProjectGuid,
            "Project.Path" => AppConditionType.ProjectPath,
            "DP.Guid" => AppConditionType.DpGuid,
            _ => AppConditionType.None,
        };

        return conditionType != AppConditionType.None;
    }

    /// <summary>
    /// Counts how often seek occurs in Value and returns 0 when Value is null; for example, Value
    /// "a/b/c" with '/' gives 2.
    /// </summary>
    public int CountChar(char seek)
    {
        int ret = 0;
        if (Value != null)
        {
            foreach (char ch in Value)
            {
                if (ch == seek) ret++;
            }
        }

        return ret;
    }

    public override string ToString()
    {
        return $"{Type} = {Value}";
    }
}


public class AppConditionTypeComparer : IComparer<AppCondition>
{
    /// <summary>
    /// Explicit interface implementation, reached through IComparer&lt;AppCondition&gt; (for
    /// example, the Default instance passed to a sort). Ordering follows the enum numbers, from
    /// DomainGuid (1) through DpGuid (5).
    /// </summary>
    int IComparer<AppCondition>.Compare(AppCondition x, AppCondition y)
    {
        return x.Type.CompareTo(y.Type);
    }

    public static readonly AppConditionTypeComparer Default = new AppConditionTypeComparer();
}
