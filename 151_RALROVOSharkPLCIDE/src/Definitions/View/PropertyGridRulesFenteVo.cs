/*
 * Supplies property-grid entries and display rules for VariableModel selections. The generated
 * part works only in the default editing mode. There it returns one server-inclusion property and
 * one assigned-device property for each Item in the global "controllers" lookup, followed by six
 * fixed temporary properties. The nested rules generator then shapes those properties. Device
 * selectors offer only server devices under the controller and appear only when the variable's
 * metadata includes that controller. The bit-names editor appears only for binary
 * communication-object types. Every other property gets default rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls.Primitives;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Data;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Document.Composite;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FenteVoServerModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Extensions;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.FenteVo.UnitConfiguration;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// Represents a static class that contains field of type SimplePropertyGridPart. 
    /// </summary>
    public static class PropertyGridRulesFenteVo
    {
        #region Fields

        /// <summary>
        /// Shared empty result for every case where nothing applies, so no new array is built per
        /// request.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_EmptyProperties = new PropertyDefinitionBase[0];
        /// <summary>
        /// These six properties are appended after the per-controller ones on every default-mode
        /// request, whatever controllers exist.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_AllFenteVoFixProperties =
            [
                PropertyGridRulesFenteVoProperties.ComObjTypeTemp,
                PropertyGridRulesFenteVoProperties.ComObjNumberTemp,
                PropertyGridRulesFenteVoProperties.VarAccessTemp,
                PropertyGridRulesFenteVoProperties.DecimalPlacesTemp,
                PropertyGridRulesFenteVoProperties.UserFriendlyNameTemp,
                PropertyGridRulesFenteVoProperties.BitsUserFriendlyNameTemp
            ];

        [ItemDefinition, Definition(typeof(VariableModel))]
        private static SimplePropertyGridPart m_FenteVoEntries = SimplePropertyGridEntryGenerator.Create((targetsource, target) =>
        {
            // All is true for an empty sequence, so an empty selection passes this check. Any
            // single non-variable target yields no properties.
            if (!target.All(t => t is VariableModel))
                return m_EmptyProperties;

            // Outside the default editing mode the grid shows none of these entries.
            if (EditingModes.Default.IsCurrent())
            {
                // With controllers A and B this builds inclusion A, inclusion B, device A, device
                // B, then the six fixed properties: ten in total. The lookup sequence is
                // enumerated once for each Select.
                var all = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>();
                var properties = all.Select(p => PropertyGridRulesFenteVoProperties.GetFenteVoServerInclusion(p.GetRef())).ToArray();
                properties = properties.Concat(all.Select(p => PropertyGridRulesFenteVoProperties.GetFenteVoAssignedDevice(p.GetRef()))).ToArray();
                return properties.Concat(m_AllFenteVoFixProperties);
            }
            return m_EmptyProperties;
        });

        [ItemDefinition, Definition(typeof(VariableModel))]
        private static SimplePropertyGridPart m_ValuePropertyRules = new ValuePropertyRulesPropertyGenerator();

        private class ValuePropertyRulesPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Rules are chosen in three steps: a name-prefix match for per-controller device
            /// properties, then identity with the bits property, else default rules for type T.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The prefix catches every per-controller device property. Their Metadata is cast
                // to an ItemReference for the controller in the options, visibility and
                // sensitivity callbacks alike.
                if (prop.Name.StartsWith("FenteVoAssignedDevice.Temporary"))
                {
                    return new SimplePropertyGridRules<ItemReference>
                    {
                        OptionGenerator = x =>
                        {
                            // An unresolved controller reference leaves the device list empty.
                            var channel = (ItemReference)prop.Metadata;
                            if (channel.IsResolved)
                            {
                                // Only children typed "hw.server.channel" whose communication
                                // protocol is exactly FenteVoServerProtocol count; the exact type
                                // comparison means a subclass of that protocol is not matched.
                                var allItemsInChannel = channel.Element.Children.OfType<Item>().Where(y => y.TypeId == "hw.server.channel" && y.Get(ChannelProperties.CommunicationProtocol).GetType() == typeof(FenteVoServerProtocol));
                                // Options are the grandchildren typed "hw.server.device" beneath
                                // each matched channel, offered as references.
                                return allItemsInChannel.SelectMany(y => y.Children).OfType<Item>().Where(y => y.TypeId == "hw.server.device")
                                                        .Select(y => y.GetRef());
                            }
                            return [];
                        },
                        VisibilityPredicate = x =>
                        {
                            var devRef = (ItemReference)prop.Metadata;
                            if (devRef.IsResolved)
                            {
                                var varRef = x as VariableModel;
                                // Visibility is read from the variable's metadata, not from the
                                // temporary property values.
                                var varMetadta = varRef.GetRef().GetMetadata();
                                // A variable without metadata never shows a device selector.
                                if (varMetadta is null)
                                    return false;
                                var selectedControllers = varMetadta.Get(MetadataPropertiesFenteVo.IncludePlcInFenteVoServer);
                                // The controller reference carried in the property metadata must
                                // appear in the variable's IncludePlcInFenteVoServer array; when
                                // it does not, the device selector for that controller stays
                                // hidden.
                                var index = Array.IndexOf(selectedControllers, devRef);
                                if (index>-1)
                                    return true;
                            }
                            return false;
                        },
                        View = new EnumeratedPropertyView<ItemReference>(target, prop),
                        Sensitivity = (x, action) =>
                        {
                            // Visibility is re-evaluated whenever the variable raises a change for
                            // this controller's inclusion property, whose name ends with the
                            // controller's ItemId. So toggling inclusion shows or hides the
                            // matching device selector.
                            var value = (ItemReference)prop.Metadata;
                            return (x as INotifyPropertyChanged)!.AddPropertyChangedHandler(_ => action(),
                                                                                             "IncludePlcInFenteVoServer.Temporary" + value.ItemId);
                        }
                    };
                }
                else if (prop.Equals(PropertyGridRulesFenteVoProperties.BitsUserFriendlyNameTemp))
                {
                    // Bit naming only makes sense for bit-field types, so this property is tied to
                    // the communication-object type.
                    return new SimplePropertyGridRules<IEnumerable<string>>
                    {
                        VisibilityPredicate = x =>
                        {
                            var comObj = PropertyGridRulesFenteVoProperties.ComObjTypeTemp.Get(x);
                            // Only Binary8, Binary16 and Binary32 show the editor. Any other type,
                            // or no value, hides it. The sensitivity below re-checks this whenever
                            // ComObjTypeTemp changes.
                            return comObj is FenteVoComObjType.Binary8 or FenteVoComObjType.Binary16 or FenteVoComObjType.Binary32;
                        },
                        Sensitivity = (x, action) => (x as INotifyPropertyChanged)!.AddPropertyChangedHandler(_ => action(),
                            PropertyGridRulesFenteVoProperties.ComObjTypeTemp.Name),
                        View = new ResetPropertyViewWrapper<IEnumerable<string>>(
                                new OpenDialogPropertyViewWrapper<IEnumerable<string>>(new SimplePropertyView<IEnumerable<string>>(null, null), (x, rules) =>
                                {
                                    // The dialog is seeded from the first unwrapped target only,
                                    // so in a multi-selection it opens with the first variable's
                                    // type and names.
                                    var obj = ((object[])SimplePropertyGrid.UnwrapTarget(x)).FirstOrDefault();
                                    var comObjType = PropertyGridRulesFenteVoProperties.ComObjTypeTemp.Get(obj);
                                    var bitsUserFriendlyName = PropertyGridRulesFenteVoProperties.BitsUserFriendlyNameTemp.Get(obj);
                                    return new BitsUserFriendlyNameDialog(comObjType, bitsUserFriendlyName);
                                }, (x, rules, result) =>
                                {
                                    // The dialog result is written inside a ChangeContext named
                                    // after this property, which brackets the Set call.
                                    using (new ChangeContext(prop!.Name))
                                        PropertyGridRulesFenteVoProperties.BitsUserFriendlyNameTemp.Set(x, result);
                                }, (x, rules) => Debug.WriteLine("Cancel"), GT._("Bits User Friendly Name"), null, null, false))

                    };
                }
                else
                    return new SimplePropertyGridRules<T>(); // Default rules!;
            }

            static ValuePropertyRulesPropertyGenerator()
            {
                m_RuleCreator = new(10);
            }

            private static List<Tuple<PropertyDefinitionBase, Func<PropertyDefinitionBase, object, object, SimplePropertyGridRules>>> m_RuleCreator;
        }

        #endregion
    }
}
