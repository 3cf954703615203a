/*
 * Supplies property-grid validation rules for TorsaRixParameters through a generator registered by
 * the ItemDefinition and Definition attributes on a private static field. The generator gives the
 * username and password properties a rule that rejects values with leading or trailing whitespace.
 * Every other property gets empty rules.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class PropertyGridRulesTorsaRixParameters
    {
        #region Types

        public class TorsaRixParametersPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(TorsaRixParameters.UsernameProperty))
                {
                    // Compares the value with its trimmed copy. " admin" differs from "admin", so
                    // it yields a ValidationException. Null passes, because null?.Trim() is also
                    // null and the two compare equal.
                    return new SimplePropertyGridRules<string>
                    {
                        Validation = (x, val)=> val?.Trim() != val ? new ValidationException(GT._("Value contains leading or trailing whitespace characters")) : null
                    };
                }
                else if (prop.Equals(TorsaRixParameters.PasswordProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        Validation = (x, val) => val?.Trim() != val ? new ValidationException(GT._("Value contains leading or trailing whitespace characters")) : null
                    };
                }
                else
                {
                    // Any property other than the username and password gets EmptyRules, so the
                    // generator adds no constraints to it.
                    return EmptyRules<T>();
                }
            }
        }

        #endregion

        #region Fields

        [ItemDefinition, Definition]
        private static SimplePropertyGridPart m_TorsaRixParametersRules = new TorsaRixParametersPropertyGenerator();

        #endregion
    }
}
