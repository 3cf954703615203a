using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public partial class SimplePropertyGrid
    {
        /// <summary>
        /// Written from its callers (419's value views, 265's data point cells, 320's
        /// evaluator views: GenerateSingle(source, target, property)): the view of one property of a
        /// target outside a grid, with the rules the grid parts defined for the target's type make
        /// for it (the target reached from targetSource). The first generator's rules come first,
        /// the others fill what it leaves unset; with none, the property's default view.
        /// </summary>
        public static IViewModel GenerateSingle(object targetSource, object target, PropertyDefinitionBase property)
        {
            object[] parts = null;
            var definition = target == null ? null : DefinitionManager.Current.GetDefinition(target);
            if (definition == null || !definition.Metadata.TryGetValue(typeof(SimplePropertyGridPart).ToString(), out parts))
                parts = new object[0];

            SimplePropertyGridRules rules = null;
            foreach (var generator in parts.OfType<SimplePropertyGridRulesGenerator>())
            {
                var generated = generator.GenerateRulesFor(property, targetSource, target);
                rules = rules == null ? generated : rules.Combine(generated);
            }

            return GenerateSingleTyped(target, property, rules, null);
        }
    }
}
