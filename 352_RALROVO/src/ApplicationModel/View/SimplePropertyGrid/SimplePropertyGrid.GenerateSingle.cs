using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    // issue 17: the form the IDE's list editors call (419's GSM commands, 154, 424…: 43 callers):
    // one cell editing a field of several items at once, through a getter and a setter.
    public partial class SimplePropertyGrid
    {
        /// <summary>
        /// The view of a property named Value, read and written through PropGetter/PropSetter on
        /// every one of the targets together (a compound target whose parent is TargetSource).
        /// The last rules are the property's own; the ones before wrap them, the first outermost.
        /// </summary>
        public static IViewModel GenerateSingle<TSource, TTarget, TValue>(TSource TargetSource, IEnumerable<TTarget> Target, string Value,
            Func<TTarget, TValue> PropGetter, Action<TTarget, TValue> PropSetter, TValue DefaultValue, PropertyFlags Flags,
            params SimplePropertyGridRules[] Rules)
        {
            var property = new GetSetPropertyDefinition<TValue, TTarget>(Value, PropGetter, PropSetter, Flags, DefaultValue);
            var rules = (SimplePropertyGridRules<TValue>)Rules.Last();
            rules.Property = rules.Property ?? property;
            // The targets' common value (the default when they differ); a value set goes to each.
            rules.Getter = rules.Getter ?? (t => new CompoundTarget { Targets = UnwrapTarget(t) }.EvaluateValueFromTargets(x => PropGetter((TTarget)x)));
            rules.Setter = rules.Setter ?? ((t, value) => { foreach (var x in UnwrapTarget(t)) PropSetter((TTarget)x, value); });
            for (int i = Rules.Length - 2; i >= 0; i--)
                rules = Rules[i].Wrap(rules);
            var target = new CompoundTarget { ParentTarget = TargetSource, Targets = Target.Cast<object>().ToArray() };
            return GenerateSingle(target, property, rules);
        }
    }
}
