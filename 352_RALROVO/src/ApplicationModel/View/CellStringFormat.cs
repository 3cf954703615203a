/*
 * Builds Func<object, string> getters that turn an object into cell text, either from a property
 * definition or from a typed delegate. GetCellStringFormat then applies a rules object's getter to
 * a target. Each getter yields null for null input. The first two overloads also yield null when
 * skipUndefined is set and the property is not defined for the object.
 */
using System;
using static RALROVO.Core.Extensions.LocalizationExtensions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.ApplicationModel.View
{
    public static class CellStringFormat
    {
        public static Func<object, string> Create(PropertyDefinitionBase property, bool skipUndefined = false) => x =>
        {
            if (x != null)
            {
                if (skipUndefined && !property.IsDefinedFor(x))
                    return null;

                var value = property.Get(x);
                if (value != null)
                {
                    // Strings pass through unchanged and enum values go through GetLocalized; any
                    // other non-null value falls back to ToString.
                    if (value is string s)
                        return s;
                    else if (value is Enum e)
                        return e.GetLocalized();

                    return value.ToString();
                }
            }

            return null;
        };

        public static Func<object, string> Create<T>(PropertyDefinitionBase<T> property, Func<T, string> formatter, bool skipUndefined = false) => x =>
        {
            if (x != null)
            {
                if (skipUndefined && !property.IsDefinedFor(x))
                    return null;

                var value = property.Get(x);
                return formatter(value);
            }

            return null;
        };

        public static Func<object, string> Create<TTarget>(Func<TTarget, string> typedGetter, Func<object, string> fallbackGetter = null) => x =>
        {
            // A target of another type, including null, goes to fallbackGetter when one is given
            // and otherwise yields null.
            if (x is TTarget t)
                return typedGetter(t);

            if (fallbackGetter != null)
                return fallbackGetter(x);

            return null;
        };

        public static string GetCellStringFormat(ResourceColumnDataGridRules rules, object target)
        {
            // A getter that returns null shows as an empty string; only a missing getter produces
            // the GT._("N/A") result.
            if (rules.CellStringFormat != null)
                return rules.CellStringFormat(target) ?? string.Empty;

            return GT._("N/A");
        }
    }
}
