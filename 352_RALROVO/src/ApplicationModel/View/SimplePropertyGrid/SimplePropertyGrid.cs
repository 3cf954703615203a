using System;
using System.Linq;
using System.Reflection;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    /// <summary>
    /// The property grid's helpers for its targets.
    /// </summary>
    public partial class SimplePropertyGrid
    {
        /// <summary>
        /// The view of one property of a target, outside a grid: the rules' view (a simple view when
        /// they name none) given the rules, wrapped by the wrapping rules when given, then pointed at
        /// the target.
        /// </summary>
        public static IViewModel GenerateSingle<T>(object target, PropertyDefinitionBase<T> property, SimplePropertyGridRules<T> rules, SimplePropertyGridRules wrappingRules = null)
        {
            if (rules.Property == null)
                rules.Property = property;
            SimplePropertyView<T> view = rules.View ?? new SimplePropertyView<T>(target, property);
            var effective = wrappingRules != null ? wrappingRules.Wrap(rules) : rules;
            effective.ApplyToView(view);
            view.SetTarget(target, property);
            return view;
        }

        /// <summary>
        /// As above, with the rules (and the wrapping rules) the generators make for the property
        /// of the target.
        /// </summary>
        public static IViewModel GenerateSingle(object target, PropertyDefinitionBase property, SimplePropertyGridRulesGenerator generator, SimplePropertyGridRulesGenerator wrappingGenerator = null)
        {
            var rules = generator.GenerateRulesFor(property, target, target);
            var wrapping = wrappingGenerator == null ? null : wrappingGenerator.GenerateRulesFor(property, target, target);
            return GenerateSingleTyped(target, property, rules, wrapping);
        }

        /// <summary>GenerateSingle&lt;T&gt; for a property whose value type is known at run time only (no rules: empty ones).</summary>
        private static IViewModel GenerateSingleTyped(object target, PropertyDefinitionBase property, SimplePropertyGridRules rules, SimplePropertyGridRules wrapping)
        {
            var typed = typeof(SimplePropertyGrid).GetMethods()
                .First(x => x.Name == "GenerateSingle" && x.IsGenericMethodDefinition && x.GetParameters().Length == 4)
                .MakeGenericMethod(property.PropertyValueType);
            try
            {
                return (IViewModel)typed.Invoke(null, new object[] { target, property, rules ?? Activator.CreateInstance(typeof(SimplePropertyGridRules<>).MakeGenericType(property.PropertyValueType)), wrapping });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Where a compound target was reached from: the property and the (parent) target whose
        /// value it is; null for a target that is not reached through a property.
        /// </summary>
        public static Tuple<PropertyDefinitionBase, object> TryGetParentTarget(object target)
        {
            var compound = target as CompoundTarget;
            if (compound == null || compound.ParentTarget == null)
                return null;
            return Tuple.Create(compound.ParentProperty, compound.ParentTarget);
        }

        /// <summary>
        /// The targets the compound target was reached from through the given property, looked for
        /// up its chain of parents; none when the chain has no such step.
        /// </summary>
        public static object[] GetParentTargets(object target, PropertyDefinitionBase parentProperty)
        {
            var compound = target as CompoundTarget;
            while (compound != null && compound.ParentTarget != null)
            {
                if (compound.ParentProperty != null && parentProperty != null && compound.ParentProperty.BaseProperty == parentProperty.BaseProperty)
                    return UnwrapTarget(compound.ParentTarget);
                compound = compound.ParentTarget as CompoundTarget;
            }
            return new object[0];
        }

        /// <summary>
        /// The targets reached by going up through parentProperty1, then from there up through
        /// parentProperty2; none when the chain has no such steps.
        /// </summary>
        public static object[] GetParentTargets(object target, PropertyDefinitionBase parentProperty1, PropertyDefinitionBase parentProperty2)
        {
            var compound = target as CompoundTarget;
            while (compound != null && compound.ParentTarget != null)
            {
                if (compound.ParentProperty != null && parentProperty1 != null && compound.ParentProperty.BaseProperty == parentProperty1.BaseProperty)
                    return GetParentTargets(compound.ParentTarget, parentProperty2);
                compound = compound.ParentTarget as CompoundTarget;
            }
            return new object[0];
        }

        /// <summary>
        /// (424's generic parser rules look for the data points a parser belongs to): the first targets up the
        /// compound target's chain of parents that the predicate takes, with the property they were left through;
        /// null when none does.
        /// </summary>
        public static object[] FindTargetsUpwards(object target, Func<object[], PropertyDefinitionBase, bool> predicate)
        {
            var compound = target as CompoundTarget;
            while (compound != null && compound.ParentTarget != null)
            {
                var targets = UnwrapTarget(compound.ParentTarget);
                if (predicate(targets, compound.ParentProperty))
                    return targets;
                compound = compound.ParentTarget as CompoundTarget;
            }
            return null;
        }

        /// <summary>As above; index is where item stands among the compound target's targets (the found targets are
        /// in the same order), -1 when it is not one of them.</summary>
        public static object[] FindTargetsUpwards(object target, object item, Func<object[], PropertyDefinitionBase, bool> predicate, out int index)
        {
            index = Array.IndexOf(UnwrapTarget(target), item);
            return FindTargetsUpwards(target, predicate);
        }

        /// <summary>The targets a (possibly compound) target stands for.</summary>
        public static object[] UnwrapTarget(object target)
        {
            var compound = target as CompoundTarget;
            if (compound != null)
                return compound.Targets ?? new object[0];
            return new[] { target };
        }
    }
}
