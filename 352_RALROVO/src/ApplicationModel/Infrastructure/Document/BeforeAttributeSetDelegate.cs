/*
 * Callback before a property set, given old and new Option values, that returns a meta value.
 */
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public delegate Y BeforeAttributeSet<T, Y>
    (PropertyDefinitionBase property, object target, Option<T> oldValue, Option<T> newValue, Y meta);
}
