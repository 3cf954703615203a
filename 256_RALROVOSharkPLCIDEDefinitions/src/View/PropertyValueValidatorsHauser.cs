/*
 * Exports one validator for the group type property, bound to both "group" and "datapoint" items
 * in the default validator group. It first decides whether the item's group or data point
 * parameters report HauserProtocol.Key, and returns Ignored for everything else. For Hauser items,
 * WriteOnly is an error whose message reads "Hauser (.NET) is read-only", while every other group
 * type passes.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
  /// <summary>
  /// Rejects the write-only group type (the one reading the program's variables) on groups and
  /// data points whose parameters belong to this protocol.
  /// </summary>
  internal static class PropertyValueValidatorsHauser
  {
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(Item), "group", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(Item), "datapoint", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    static readonly PropertyValueValidatorBase m_GroupTypeValidator =
      new ValidatorImplementation<GroupTypeEnum>(DataPointProperties.GroupTypeProperty, (target, value) =>
      {
        bool isValidTarget = false;
        if (target is Item item)
        {
          if (item.IsItem<object>("group"))
          {
            // Groups are matched on their group parameters and data points on their data point
            // parameters, so each item type is judged by its own parameter object.
            if (DataPointProperties.GroupParameters.Get(target).DefiningProtocol == HauserProtocol.Key)
            {
              isValidTarget = true;
            }
          }
          else
          {
            if (item.IsItem<object>("datapoint"))
            {
              if (DataPointProperties.DataPointParameters.Get(target).DefiningProtocol == HauserProtocol.Key)
              {
                isValidTarget = true;
              }
            }
          }
        }

        if (!isValidTarget)
        {
          return ValidationResult.Ignored;
        }

        // ReadOnly and any other value fall through to OK, so only WriteOnly is refused.
        if (value == GroupTypeEnum.WriteOnly)
        {
          return ValidationResult.CreateError(
            SH.Format(GT.@_("{0} is read-only"), (HauserProtocol.Key as Protocol).Name));
        }

        return ValidationResult.OK;
      }, true);
  }
}
