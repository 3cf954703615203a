/*
 * Supplies property-grid rules for Mbus "datapoint", "group" and "device" items, with one nested
 * generator per item kind, each registered through a static field. Each generator checks which
 * property is requested, returns rules only for the ones it customizes and falls back to empty
 * rules. Data point offsets show only when the referenced group enables offsets, and telegram
 * numbers only for variable structures with selection. Device medium, manufacturer and secondary
 * address get translated choices or input checks.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Presentation;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class PropertyGridRulesController
    {
        /// <summary>
        /// Registered for items defined as "datapoint".
        /// </summary>
        [ItemDefinition, Definition("datapoint")]
        static SimplePropertyGridPart m_MbusDpRules = new MbusPropertyDpGenerator();

        public class MbusPropertyDpGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(global::RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {
                
                if(prop.Equals(MbusDataPointParameters.OffsetProperty))
                {
                    var rule = new SimplePropertyGridRules<string>
                    { 
                       VisibilityPredicate = x => 
                        { 
                            // The group is reached through targetSource's group reference, not
                            // through the lambda argument x.
                            var item = DataPointProperties.GroupReferenceProperty.Get(targetSource).Target as RALROVO.ApplicationModel.Infrastructure.Document.Item;
                            if (item != null)
                            {
                                var groupParams = DataPointProperties.GroupParameters.Get(item);
                                // The offset is visible only when that group has
                                // UseOffsetForValues set.
                                return MbusGroupParameters.UseOffsetForValuesProperty.Get(groupParams); 
                            }
                            // When no group item can be resolved, the offset stays visible.
                            return true;
                        }
                    };
                   return rule;
                }
                
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
                
            }
            
        }

        /// <summary>
        /// Registered for items defined as "group".
        /// </summary>
        [ItemDefinition, Definition("group")]
        static SimplePropertyGridPart m_MbusGroupRules = new MbusPropertyGroupGenerator();

        public class MbusPropertyGroupGenerator : SimplePropertyGridRulesGenerator
        {

            protected override SimplePropertyGridRules GenerateRulesFor<T>(global::RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {
                if (prop.Equals(MbusDataPointParameters.TelegramNoProperty))
                {
                        var rule = new SimplePropertyGridRules<string>
                        {
                           VisibilityPredicate = x =>
                            {
                                // Shown only when the response structure is
                                // VariableStructureWithSelection; any other structure hides the
                                // telegram number.
                                var group = MbusGroupParameters.ResponseStructureProperty.Get(x) ==
                                       MbusCommunicationType.VariableStructureWithSelection;
                                return group; 
                            }
                        };
                        return rule;
                }

                return SimplePropertyGridRulesGenerator.EmptyRules<T>();;
            }

        }

        /// <summary>
        /// Registered for "device" items; this nested MbusPropertyGenerator is a separate class
        /// from the one in PropertyGridRulesChannel.
        /// </summary>
        [ItemDefinition, Definition("device")]
        static SimplePropertyGridPart m_MbusRules = new MbusPropertyGenerator();

        public class MbusPropertyGenerator : SimplePropertyGridRulesGenerator
        {

            protected override SimplePropertyGridRules GenerateRulesFor<T>(global::RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {

                
                if (prop.Equals(MbusDeviceParameters.MediumProperty))
                {
                    // Medium is edited as a string, and the options, getter and setter all pass
                    // MbusMediumType names through GT._, so the user sees translated text.
                    var rule = new SimplePropertyGridRules<string>
                    {
                        OptionGenerator = x => Enum.GetNames(typeof(MbusMediumType)).Select(y => GT._(y)),
                        Getter = x => 
                        { 
                            var medium = MbusDeviceParameters.MediumProperty.Get(x);
                           
                            return GT._(medium.ToString()); },
                        Setter = (x, val) => 
                        { 
                            // The shown text is matched back to the enum name whose translation
                            // equals it. If two names translate alike, the first wins; if none
                            // match, First throws InvalidOperationException.
                            var mediumName =Enum.GetNames(typeof(MbusMediumType)).Where(y=>GT._(y)==val).First();
                            MbusDeviceParameters.MediumProperty.Set(x, Enum.Parse(typeof(MbusMediumType), mediumName));
                        },
                        Validation = (x, val) => { return null; },
                        View = new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)),
                    };
                    return rule;
                }
                else if (prop.Equals(MbusDeviceParameters.ManufacturerProperty))
                {
                    var rule = new SimplePropertyGridRules<string>
                    {
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)),
                        Validation = (x, val) =>
                        {
                            // Requires exactly three characters that uppercase to themselves, so
                            // "ABC" and "A1C" pass while "AbC" and "ABCD" fail.
                            if (val.Length != 3 || val.ToUpperInvariant() != val)
                            {
                                return new ArgumentException(GT._("Only three uppercase chars"));
                            }

                            return null;
                        }
                    };
                    return rule;
                }
                else if (prop.Equals(MbusDeviceParameters.SecondaryMeterAddressProperty))
                {
                    var rule = new SimplePropertyGridRules<UInt32>
                    {
                        View = new EditablePropertyViewWrapper<UInt32>(new SimplePropertyView<UInt32>(target, prop)),
                        Validation = (x, val) =>
                        {
                            // 99999999 is the largest eight-digit decimal, the most digits
                            // TransformSecondaryAddressToBCD encodes.
                            if (val > 99999999)
                            {
                                return new ArgumentException(GT._("Only 8 decimal digits or less"));
                            }

                            return null;
                        }
                    };
                    return rule;
                }

                // Every other device property gets empty rules.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();;
            }

        }
    }
}
