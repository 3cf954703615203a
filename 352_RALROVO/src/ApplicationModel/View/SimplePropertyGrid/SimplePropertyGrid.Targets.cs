using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public partial class SimplePropertyGrid
    {
        /// <summary>
        /// (written from its callers in 419, 282, 330, 368, 375): the view of one value of several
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
            return GenerateFromRules(target, property, valueRules, rules);
        }

        /// <summary>
        /// The typed rules among the given rules combined over valueRules (earlier ones win), every given rule
        /// wrapping the result, applied to the rules' view (a simple one when they name none) pointed at the target.
        /// </summary>
        private static IViewModel GenerateFromRules<TValue>(object target, PropertyDefinitionBase<TValue> property,
            SimplePropertyGridRules<TValue> valueRules, SimplePropertyGridRules[] rules)
        {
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

        /// <summary>
        /// (312's dataset-editor cells and commissioning values): the view of one property of the target
        /// made from several rules, as the compound form above takes them (the typed ones combined, every one wrapping).
        /// </summary>
        public static IViewModel GenerateSingle(object target, PropertyDefinitionBase property, params SimplePropertyGridRules[] rules)
        {
            var generate = typeof(SimplePropertyGrid).GetMethod(nameof(GenerateFromRules), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .MakeGenericMethod(property.PropertyValueType);
            var valueRules = Activator.CreateInstance(typeof(SimplePropertyGridRules<>).MakeGenericType(property.PropertyValueType));
            try
            {
                return (IViewModel)generate.Invoke(null, new[] { target, property, valueRules, rules });
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>As above, of one target (424's address-view section values).</summary>
        public static IViewModel GenerateSingle<TContext, TTarget, TValue>(TContext context, TTarget target, string valueName,
            Func<TTarget, TValue> getValue, Action<TTarget, TValue> setValue, TValue defaultValue, PropertyFlags syncFlags,
            params SimplePropertyGridRules[] rules)
        {
            return GenerateSingle(context, new[] { target }, valueName, getValue, setValue, defaultValue, syncFlags, rules);
        }
    }

    /// <summary>
    /// (written from its callers, 424's address-view rows and value-replication editors): the editor of one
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
