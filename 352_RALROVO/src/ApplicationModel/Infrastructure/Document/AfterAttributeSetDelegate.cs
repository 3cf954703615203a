/*
 * Callback after a property is set, with the target, new Option value, and meta.
 */
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public delegate void AfterAttributeSet<T, Y>(PropertyDefinitionBase property, object target, Option<T> newValue, Y meta);
}
