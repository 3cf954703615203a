using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public partial class SimplePropertyGrid
    {
        /// <summary>
        /// issue 17 (written from its callers in 419, 282, 330, 368, 375): the view of one value of several
        /// targets at once (a grid cell editing one field across the selected rows), read and written
        /// through getValue/setValue. It shows the targets' common value, or defaultValue when they differ
        /// or there is none; a value set is set on every target. The context is where the targets come
        /// from (the compound target's parent). The typed rules among the given rules (their View and
        /// delegates) are the value's rules, and every given rule wraps them in turn (wrapping rules such as
        /// the IDE's exception-tracing ones).
        /// </summary>
        public static IViewModel GenerateSingle<TContext, TTarget, TValue>(TContext context, IEnumerable<TTarget> targets, string valueName,
            Func<TTarget, TValue> getValue, Action<TTarget, TValue> setValue, TValue defaultValue, PropertyFlags syncFlags,
            params SimplePropertyGridRules[] rules)
        {
            var items = (targets ?? Enumerable.Empty<TTarget>()).ToArray();
            var property = new GetSetPropertyDefinition<TValue, TTarget>(valueName, getValue, setValue, syncFlags);
            var target = new CompoundTarget { ParentTarget = context, Targets = items.Cast<object>().ToArray() };

            var valueRules = new SimplePropertyGridRules<TValue>
            {
                Getter = _ =>
                {
                    if (items.Length == 0)
                        return defaultValue;
                    var first = getValue(items[0]);
                    return items.Skip(1).All(x => EqualityComparer<TValue>.Default.Equals(getValue(x), first)) ? first : defaultValue;
                },
                Setter = (_, value) =>
                {
                    foreach (var item in items)
                        setValue(item, value);
                },
            };
            foreach (var typed in (rules ?? new SimplePropertyGridRules[0]).OfType<SimplePropertyGridRules<TValue>>().Reverse())
                valueRules = typed.Combine(valueRules);
            valueRules.Property = property;

            SimplePropertyView<TValue> view = valueRules.View ?? new SimplePropertyView<TValue>(target, property);
            var effective = valueRules;
            foreach (var rule in rules ?? new SimplePropertyGridRules[0])
                if (rule != null)
                    effective = rule.Wrap(effective);
            effective.ApplyToView(view);
            view.SetTarget(target, property);
            return view;
        }

        /// <summary>issue 27: as above, of one target (424's address-view section values).</summary>
        public static IViewModel GenerateSingle<TContext, TTarget, TValue>(TContext context, TTarget target, string valueName,
            Func<TTarget, TValue> getValue, Action<TTarget, TValue> setValue, TValue defaultValue, PropertyFlags syncFlags,
            params SimplePropertyGridRules[] rules)
        {
            return GenerateSingle(context, new[] { target }, valueName, getValue, setValue, defaultValue, syncFlags, rules);
        }
    }

    /// <summary>
    /// issue 27 (written from its callers, 424's address-view rows and value-replication editors): the editor of one
    /// value of one object a view holds (a value of no document, named by the caller, e.g. "Temporary.X.Value"), the
    /// view being where it comes from.
    /// </summary>
    public static class ViewValueEditorExtensions
    {
        public static IViewModel GenerateSingle<TContext, TTarget, TValue>(this TContext context, TTarget parent, string propertyName,
            Func<TTarget, TValue> getter, Action<TTarget, TValue> setter, TValue defaultValue, PropertyFlags flags,
            params SimplePropertyGridRules[] rules)
        {
            return SimplePropertyGrid.GenerateSingle(context, parent, propertyName, getter, setter, defaultValue, flags, rules);
        }
    }
}
