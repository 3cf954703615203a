using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public abstract partial class SimplePropertyGridRulesGenerator
    {
        /// <summary>
        /// (369's variable-model proxy forwards a node's property to the generators of the variable it
        /// stands for): the rules the generators make for the property of the target, the first generator's
        /// first and the others filling what it leaves unset, as GenerateSingle combines them; Item2 tells
        /// whether any generator made some (when none did, Item1 is null).
        /// </summary>
        protected static Tuple<SimplePropertyGridRules, bool> GenerateRulesFor(IEnumerable<SimplePropertyGridRulesGenerator> generators, PropertyDefinitionBase prop, object targetSource, object target)
        {
            SimplePropertyGridRules rules = null;
            foreach (var generator in generators)
            {
                var generated = generator.GenerateRulesFor(prop, targetSource, target);
                rules = rules == null ? generated : rules.Combine(generated);
            }
            return Tuple.Create(rules, rules != null);
        }
    }
}
