/*
 * Supplies property grid validation for history profile parameters. The generator checks which
 * property definition it is given: for User and Password it returns string rules that reject
 * values with leading or trailing whitespace, and every other property gets EmptyRules.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class PropertyGridRulesHistoryProfileParameters
    {

        [ItemDefinitionAttribute]
        [DefinitionAttribute]
        static SimplePropertyGridPart m_HistoryProfileParametersRules = new HistoryProfileParametersPropertyGenerator();

        public class HistoryProfileParametersPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The property is matched with Equals against the definition objects. User and
                // Password get identical rules, built separately.
                if (prop.Equals(HistoryProfileParameters.User))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        Validation = (x, val) =>
                        {
                            // Trimming changes a string only when whitespace sits at either end.
                            // For example, " abc" trims to "abc", so the values differ and
                            // validation fails. A null value gives null on both sides and passes.
                            if (val?.Trim() != val)
                                return new ValidationException(GT._("Value contains leading or trailing whitespace characters"));
                            // Returning null means the value is accepted.
                            return null;
                        }
                    };
                }
                else if (prop.Equals(HistoryProfileParameters.Password))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        Validation = (x, val) =>
                        {
                            if (val?.Trim() != val)
                                return new ValidationException(GT._("Value contains leading or trailing whitespace characters"));
                            return null;
                        }
                    };
                }
                else
                    return EmptyRules<T>();
            }
        }
    }
}
