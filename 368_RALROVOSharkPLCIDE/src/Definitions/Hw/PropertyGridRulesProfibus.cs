/*
 * Supplies property-grid rules for device and datapoint definitions. Only PeriodOfOscilation_12b
 * gets an editable UInt16 view with range validation from its Limits metadata; every other
 * property gets EmptyRules.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System.ComponentModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
  static class PropertyGridRulesProfibus
  {
    /// <summary>
    /// The attributes tie the single static generator instance to device and datapoint definitions.
    /// </summary>
    [ItemDefinition, Definition("device"), Definition("datapoint")]
    static SimplePropertyGridPart propgen3 = new RulesGenerator();

    public class RulesGenerator : SimplePropertyGridRulesGenerator
    {
      protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
      {
        if (prop.Equals(Kbus_Properties.PeriodOfOscilation_12b))
        {
          return new SimplePropertyGridRules<UInt16>()
          {
            View = new EditablePropertyViewWrapper<UInt16>(new SimplePropertyView<UInt16>(target, prop)),
            Validation = (x, val) =>
          {
            // Limits are read on each validation, and a property without Limits accepts any value.
            var limits = AssignableMetaProperties.Limits.Get(prop);

            if (limits != null)
            {
              // The bounds are inclusive. With Minimal 10 and Maximal 100, both 10 and 100 pass,
              // while 101 yields a warning.
              if (val < limits.Minimal || val > limits.Maximal)
              {
                // The exception is returned, not thrown, to report the invalid value. A null
                // return means the value is valid.
                return new WarningException(SH.Format("{0} should be in range {1}..{2}", prop.GetMetadataDisplayName(), limits.Minimal, limits.Maximal));
              }
            }

            return null;
          }
          };
        }

        return EmptyRules<T>();
      }
    }
  }
}
