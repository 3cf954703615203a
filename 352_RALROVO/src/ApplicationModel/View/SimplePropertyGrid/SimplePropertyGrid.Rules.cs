using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public partial class SimplePropertyGrid
    {
        /// <summary>
        /// (283's instance-initial-value view: the rules its type descriptor makes): the view of one
        /// property of the target with the given rules.
        /// </summary>
        public static IViewModel GenerateSingle(object target, PropertyDefinitionBase property, SimplePropertyGridRules rules)
        {
            return GenerateSingleTyped(target, property, rules, null);
        }
    }
}
