/*
 * Supplies the property-grid rules for Daikin ITC datapoint parameters. The property kind is shown
 * only when the parent group's type is Property, and the status kind only when it is Status. The
 * address is edited as text and converted through ItcVariableAddress. Both visibility and
 * sensitivity walk the same chain: from the grid target to its datapoint item, then through the
 * group reference to that group's DaikinItcGroupParameters. The sensitivity handlers watch the
 * datapoint's group reference and the group's type, so the grid is told when visibility may have
 * changed.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesDataPointDaikinItc
    {

        #region Properties

        /// <summary>
        /// The generator instance is attached to the "datapoint" definition through the composition
        /// attributes, and it is built once when the static class initializes.
        /// </summary>
        [ItemDefinition, Definition("datapoint")]
        private static SimplePropertyGridPart m_DaikinDatapointRules = new DaikinDataPointRulesGenerator();
        public class DaikinDataPointRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {

                // Each matched property returns its rules at once. Only the Address test has an
                // else, so every property other than these three ends at EmptyRules.
                if (prop.Equals(DaikinItcDataPointParameters.PropertyKind))
                {
                    return new SimplePropertyGridRules<ItcPropertyKind>()
                    {
                        VisibilityPredicate = x =>
                        {
                            // The row is visible only if the whole chain resolves. A missing
                            // datapoint, group or Daikin group parameters gives null here, which
                            // hides the property kind.
                            var groupParams = GetParentGroupParemeters(x, targetSource);
                            return groupParams != null && DaikinItcGroupParameters.GroupType.Get(groupParams) ==
                                   ItcGroupType.Property;
                        },
                        Sensitivity = (x, sensitivityCallback) =>
                        {
                            // StatusKind uses the same factory, because both rows depend on the
                            // same two facts: which group the datapoint references and what type
                            // that group has.
                            return GroupTypeSensitivityFactory(x, targetSource, sensitivityCallback);
                        }
                    };
                }
                if(prop.Equals(DaikinItcDataPointParameters.StatusKind))
                {
                    return new SimplePropertyGridRules<ItcStatusKind>()
                    {
                        VisibilityPredicate = x =>
                        {
                            var groupParams = GetParentGroupParemeters(x, targetSource);
                            return groupParams != null && DaikinItcGroupParameters.GroupType.Get(groupParams) ==
                                   ItcGroupType.Status;
                        },
                        Sensitivity = (x, sensitivityCallback) =>
                        {
                            return GroupTypeSensitivityFactory(x, targetSource, sensitivityCallback);
                        }
                    };
                }
                if (prop.Equals(DaikinItcDataPointParameters.Address))
                {
                    // The grid shows and edits a string, while the stored value comes from
                    // ItcVariableAddress.GetAddress. Getter and Setter convert in opposite
                    // directions.
                    return new SimplePropertyGridRules<string>()
                    {
                        Setter = (x, value) =>
                        {
                            DaikinItcDataPointParameters.Address.Set(x, ItcVariableAddress.GetAddress(value));
                        },
                        Getter = (x) =>
                        {
                            return ItcVariableAddress
                                .StringFromAddress(DaikinItcDataPointParameters.Address
                                    .Get(x));
                        },
                        Validation = (x, value) =>
                        {
                            byte address;
                            // Returning null marks the text as valid. Text that TryGetAddress
                            // rejects gives an exception with a translated message showing the
                            // expected pattern. The parsed byte is not kept, because Setter parses
                            // the text again.
                            if (!ItcVariableAddress.TryGetAddress(value, out address))
                            {
                                return new Exception(RALROVO.Core.Gettext.GT._("[1-2]:[0-4]-[00-15] is expected"));
                            }
                            else return null;
                        },
                        View = new EditablePropertyViewWrapper<string>(
                            new SimplePropertyView<string>(target, prop))
                    };
                }
                else
                {
                    return EmptyRules<T>();
                }
            }

            #region Helpers

            /// <summary>
            /// When no datapoint is found this returns null and attaches nothing. Otherwise the
            /// datapoint's group reference is watched, and the group's GroupType is also watched if
            /// that group has Daikin parameters; both handlers call sensitivityCallback. The group
            /// handler stays bound to the group that was referenced at subscription time.
            /// </summary>
            private IDisposable GroupTypeSensitivityFactory(object target, object targetSource, Action sensitivityCallback)
            {
                var parentDataPoint = GetParentDataPoint(target, targetSource);
                if (parentDataPoint == null)
                {
                    return null;
                }
                IDisposable forDataPoint = parentDataPoint.AddPropertyChangedHandler(dp =>
                {
                    sensitivityCallback();
                }, SolutionModel.DataPointProperties.GroupReferenceProperty.Name);
                IDisposable forGroup = null;
                var groupParameters = SolutionModel.DataPointProperties.GroupReferenceProperty.Get(parentDataPoint).Target as Item;
                if(groupParameters != null)
                {
                    var daikinGroupParameters = SolutionModel.DataPointProperties.GroupParameters.Get(groupParameters) as DaikinItcGroupParameters;
                    if (daikinGroupParameters != null)
                    {
                        forGroup = daikinGroupParameters
                            .AddPropertyChangedHandler(gp =>
                            {
                                sensitivityCallback();
                            }, DaikinItcGroupParameters.GroupType.Name);
                    }
                }
                // Disposing the combined result releases both subscriptions. forGroup stays null
                // when the group or its Daikin parameters are absent.
                return Core.Utility.CompoundDisposable.Create(forDataPoint, forGroup);
            }

            /// <summary>
            /// Follows the same chain as the sensitivity factory but subscribes to nothing. It
            /// returns null if any step fails or if the parameters are not
            /// DaikinItcGroupParameters.
            /// </summary>
            private DaikinItcGroupParameters GetParentGroupParemeters(object x, object targetSource)
            {
                var parentDataPoint = GetParentDataPoint(x, targetSource);
                if (parentDataPoint != null)
                {
                    var groupParameters = SolutionModel.DataPointProperties.GroupReferenceProperty.Get(parentDataPoint).Target as Item;
                    if(groupParameters != null)
                    {
                        return SolutionModel.DataPointProperties.GroupParameters.Get(groupParameters) as DaikinItcGroupParameters;
                    }
                }
                return null;
            }

            /// <summary>
            /// Get the parent datapoint for a DaikinItcDataPointParameters and its parameters "parent"
            /// </summary>
            /// <param name="target">the DaikinItcDataPointParameters</param>
            /// <param name="targetSource">the parent</param>
            private Item GetParentDataPoint(object target, object targetSource)
            {
                // target is the parameters object shown in the grid, and targetSource is the item
                // it was reached from. If the datapoint's own parameters are not target (compared
                // by reference), the search moves to the nearest "channel" ancestor and takes the
                // first descendant datapoint holding target.
                if (!(target is DataPointParameters)) return null;
                if (targetSource is Item && targetSource.IsItem("datapoint"))
                {
                    Item datapoint = (Item)targetSource;
                    if (SolutionModel.DataPointProperties.DataPointParameters.Get(datapoint) != target)
                    {
                        var channel = datapoint.ParentsFirstOrDefault("channel");
                        if (channel != null)
                        {
                            datapoint = channel.Descendants().OfType<Item>().WhereIsItem("datapoint")
                                .FirstOrDefault(dp => SolutionModel.DataPointProperties.DataPointParameters.Get(dp) == target);
                        }
                    }
                    // With no channel ancestor, the original datapoint is returned even when its
                    // parameters differ. If the channel holds no matching datapoint,
                    // FirstOrDefault makes this null.
                    return datapoint;
                }
                return null;
            }

            #endregion
        }

        #endregion
    }
}
