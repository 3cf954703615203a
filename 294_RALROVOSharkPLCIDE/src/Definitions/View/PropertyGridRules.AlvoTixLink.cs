/*
 * Adds AlvoTix Link entries to the property grid: two exported validators for the protocol's
 * telegram timings and a rules generator for data points. The validators accept zero and positive
 * TimeSpans and reject negative ones. The generator gives the linked variable GUID a selection
 * dialog; picking a variable writes its GUID and full name to the data point parameters and, when
 * the variable has a type reference, also sets the parent's value type and type. All other data
 * point properties get default rules.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Solution;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.ExecutableImage;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
  public static class PropertyGridRules
  {
     /// <summary>
     /// Exported through MEF as a validator for AlvoTixLinkProtocol; a duration of zero ticks
     /// passes, and only negative values get the error.
     /// </summary>
     [Export(typeof(PropertyValueValidatorBase))]
     [PropertyValueValidatorMetadata(typeof(AlvoTixLinkProtocol))]
     private static readonly PropertyValueValidatorBase<TimeSpan> m_AlvoTixLinkProtocol_MaxTelegramDurationValidation = new ValidatorImplementation<TimeSpan>(AlvoTixLinkProtocol.MaxTelegramDurationProperty,
      (target, value) => value.Ticks >= 0
        ? ValidationResult.OK : ValidationResult.CreateError("Value must be greater than zero."), false);

    /// <summary>
    /// Same rule as the validator above, applied to the pause between telegrams.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(AlvoTixLinkProtocol))]
    private static readonly PropertyValueValidatorBase<TimeSpan> m_AlvoTixLinkProtocol_PauseBetweenTelegramsPropertyValidation = new ValidatorImplementation<TimeSpan>(AlvoTixLinkProtocol.PauseBetweenTelegramsProperty,
          (target, value) => value.Ticks >= 0
            ? ValidationResult.OK : ValidationResult.CreateError("Value must be greater than zero."), false);

    /// <summary>
    /// Registered for the "datapoint" definition, so data point property grids are built through
    /// this generator.
    /// </summary>
    [ItemDefinition]
    [Definition("datapoint")]
    private static SimplePropertyGridPart m_AlvoTixLinkDataPointRules = new AlvoTixLinkDataPoint_RulesPropertyGenerator();

    private class AlvoTixLinkDataPoint_RulesPropertyGenerator : SimplePropertyGridRulesGenerator
    {
      protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
      {
        // Only the GUID property gets the dialog view; every other property falls through to
        // default rules.
        if (prop.Equals(AlvoTixLinkDataPointParameters.GuidOfSplcVariableProperty))
        {
          return new SimplePropertyGridRules<Guid>
          {
            View = new OpenDialogPropertyViewWrapper<Guid, IEnumerable<Tuple<string, Guid, RALROVO.SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference>>>(
              new SimplePropertyView<Guid>(target, prop), false,

              (o, r) => new RALROVO.SharkPLC.IDE.Views.Dialog.VariableGuidFromAlvoTixProjDialog(DataGridSelectionMode.Single),

              (t, rules, result) =>
              {
                // The dialog allows single selection, so the first tuple is the chosen variable:
                // Item1 holds its full name, Item2 its GUID and Item3 its type reference. First
                // throws if the result is empty.
                var firstResult = result.First();
                rules.Setter(t, firstResult.Item2); // provede se setter, ktery nastavi hodnotu ve vlastnosti AlvoTixLinkDataPointParameters.GuidOfSplcVariableProperty
                // UnwrapTarget yields each underlying parameters object, so when several data
                // points are selected each gets the same full name.
                foreach (var parameters in SimplePropertyGrid.UnwrapTarget(t))
                  AlvoTixLinkDataPointParameters.FullNameOfSplcVariableProperty.Set(parameters, firstResult.Item1);

                foreach (var i in SimplePropertyGrid.UnwrapTarget(SimplePropertyGrid.TryGetParentTarget(t).Item2))   // IN or OUT from project binding structure; t - target - je cilova polozka, kterou vidime v PropertyGridu
                {
                  // we need to check if there is an anonymous binding: if (firstResult.Item3 != null)
                  if (firstResult.Item3 != null)
                  {
                    // These two are set only when Item3 is present; a null Item3 leaves the value
                    // type and type as they were.
                    DataPointProperties.CommValueTypeProperty.Set(i, IOBinaryParsingBaseParameters.VariableType.BuiltIn);
                    DataPointProperties.TypeProperty.Set(i, firstResult.Item3);  // here we support only anonymous bindings with type. we do not support  anonymous bindings without type (DataPointProperties.TypeProperty.Set(i, null)
                  }
                }
              },
              (o, rules) => { },
              GT._("Select Variable GUID")
            )
          };
        }

        // Any property other than the GUID gets empty default rules.
        return new SimplePropertyGridRules<T>();
      }
    }

  };

}
