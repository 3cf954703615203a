/*
 * Defines the property-grid rules for the GroupType of Daikin ITC groups. The offered types depend
 * on whether the owning group item is read-only. Validation merges the results from registered
 * validators with a warning that appears when datapoints already reference the group. The group
 * item is found by scanning the global solution items for the one holding the given parameters,
 * and its datapoints are read from the enclosing device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRulnorvaTiaDaikinItc
    {
        /// <summary>
        /// Runs lazily. It asks the current ValidationManager for validators in the default group,
        /// keeps only those that validate TValue, and yields results at or above minLevel, which is
        /// Warning by default.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidatePropertyValue<TValue>(
            object target, TValue value, PropertyDefinitionBase property, 
            ValidationResult.Levels minLevel = ValidationResult.Levels.Warning)
        {
            ValidationManager manager = ValidationManager.Current;

            foreach (var validator in manager.GetPropertyValidatorsForTarget(property, target,
                new string[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" }))
            {
                if (validator is PropertyValueValidatorBase<TValue>)
                {
                    var result = validator.Validate(target, value);
                    if (result.Level >= minLevel)
                    {
                        yield return result;
                    }
                }
            }
        }

        public static bool TryGetGroupFromParameters(object groupParameters, out Item group)
        {
            // This is a linear scan over every group in the global solution items. The first group
            // whose GroupParameters equals groupParameters wins, and no match gives false with a
            // null group.
            var globals = GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>();
            foreach (var g in globals.WhereIsItem("group"))
            {
                if(SolutionModel.DataPointProperties.GroupParameters.Get(g) == groupParameters)
                {
                    group = g;
                    return true;
                }
            }
            group = null;
            return false;
        }

        private static IEnumerable<Item> GetGroupDataPoints(Item group,
            DataPointRole? dataOrAttribute = DataPointRole.Data)
        {
            // A null group or a group outside any "device" yields nothing, so callers only see an
            // empty sequence.
            if (group == null) yield break;

            var device = group.ParentsFirstOrDefault("device");
            if (device == null) yield break;

            // Only the device's direct children are examined, so a datapoint nested deeper is not
            // counted even if it references the group.
            foreach (Item dp in device.Children)
            {
                if (dp.IsItem("datapoint"))
                {
                    if (SolutionModel.DataPointProperties.GroupReferenceProperty.Get(dp).Target == group)
                    {
                        // A null role accepts every role. The default Data skips datapoints with
                        // other roles.
                        if (!dataOrAttribute.HasValue ||
                            dataOrAttribute.Value == SolutionModel.DataPointProperties.RoleProperty.Get(dp))
                        {
                            yield return dp;
                        }
                    }
                }
            }
        }

        #region Properties

        /// <summary>
        /// Attached to the "group" definition. Properties other than GroupType get default rules.
        /// </summary>
        [ItemDefinition, Definition("group")]
        private static SimplePropertyGridPart m_DaikinGroupRules = new DaikinGroupRulesGenerator();
        public class DaikinGroupRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {
                if (prop.Equals(DaikinItcGroupParameters.GroupType))
                {
                    return new SimplePropertyGridRules<ItcGroupType>()
                    {
                        OptionGenerator = GetAllowedItcGroupTypesForTarget,
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.ConcatDistinct,
                        Validation = (x, value) =>
                        {
                            Exception exceptionOfMaxLevel = null;
                            foreach (var result in ValidatePropertyValue(x, value, DaikinItcGroupParameters.GroupType))
                            {
                                // The first result at Error level or above stops validation. Among
                                // lower results, only the first one seen is kept.
                                if (result.Level >= Validation.ValidationResult.Levels.Error) return result.ToException();
                                exceptionOfMaxLevel = exceptionOfMaxLevel ?? result.ToException();
                            }

                            // The datapoint warning overrides any validator warning. For example,
                            // with two validator warnings and one Data datapoint in the group, the
                            // result is "Type change will also affect datapoints", not the first
                            // validator warning.
                            if (TryGetGroupFromParameters(x, out Item group) &&
                                GetGroupDataPoints(group).Any())
                            {
                                return new WarningException(RALROVO.Core.Gettext.GT._("Type change will also affect datapoints"));
                            }

                            return exceptionOfMaxLevel;
                        },
                        View = new EditablePropertyViewWrapper<ItcGroupType>(
                            new EnumeratedPropertyViewWrapper<ItcGroupType>(new SimplePropertyView<ItcGroupType>(target, prop)))
                    };
                }
                else return new SimplePropertyGridRules<T>();
            }

            /// <summary>
            /// A group whose GroupTypeProperty is ReadOnly is offered Property and then Status, and
            /// any other group is offered only Status. These options are combined through
            /// ConcatDistinct.
            /// </summary>
            private IEnumerable<ItcGroupType> GetAllowedItcGroupTypesForTarget(object target)
            {
                if (TryGetGroupFromParameters(target, out Item group) &&
                    SolutionModel.DataPointProperties.GroupTypeProperty.Get(group) == GroupTypeEnum.ReadOnly)
                {
                    yield return ItcGroupType.Property;
                }
                yield return ItcGroupType.Status;
            }
        }

        #endregion
    }
}
