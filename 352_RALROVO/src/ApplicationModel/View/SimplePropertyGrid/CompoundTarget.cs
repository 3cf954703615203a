using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    /// <summary>
    /// Several targets the property grid edits at once (a multiple selection, or the values of a
    /// property of each target: ParentTarget and ParentProperty tell where they come from).
    /// </summary>
    public class CompoundTarget
    {
        public object ParentTarget { get; set; }

        public PropertyDefinitionBase ParentProperty { get; set; }

        public object[] Targets { get; set; }

        /// <summary>The targets' common value, or the default when they differ (or there is none).</summary>
        public T EvaluateValueFromTargets<T>(Func<object, T> getter)
        {
            var targets = Targets ?? new object[0];
            if (targets.Length == 0)
                return default(T);

            T candidate = getter(targets[0]);
            for (int i = 1; i < targets.Length; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(getter(targets[i]), candidate))
                    return default(T);
            }
            return candidate;
        }

        /// <summary>The options the rules offer for every one of the targets.</summary>
        public static IEnumerable<T> GetIntersectOfOptions<T>(SimplePropertyGridRules<T> rules, object[] targets)
        {
            if (targets == null || targets.Length == 0)
                return new T[0];

            IEnumerable<T> result = rules.OptionGenerator(targets[0]).ToArray();
            for (int i = 1; i < targets.Length; i++)
                result = result.Intersect(rules.OptionGenerator(targets[i])).ToArray();
            return result;
        }
    }
}
