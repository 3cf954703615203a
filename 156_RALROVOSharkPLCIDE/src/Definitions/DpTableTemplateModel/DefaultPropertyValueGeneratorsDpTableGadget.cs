/*
 * Supplies default values for the properties of data-point table gadgets as generator objects
 * exported through MEF under the IHmiGadgetPropertyDefaultValueGenerator contract. Each generator
 * is tagged with the gadget kinds it serves and a number. Most properties get two generators for
 * the same kinds. One, tagged 110, is built by LinkedVariableGeneratorFactory from the gadget's
 * VariableLinkProperty and a callback or source property. The other, tagged 10, is a constant. The
 * custom callbacks follow the gadget's link to the linked variable's type. They clamp numeric
 * values into the range that type allows, and they return null when they have nothing to offer.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.IDE.Definitions.TableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.ExportImport.Scada.Model;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    /// <summary>
    /// Holds no instance state. Every generator is a static readonly field built once during type
    /// initialization, so the property descriptors it passes from DpTableGadgetProperties,
    /// DpTableItemProperties and ScadaTemporaryProperties must be usable when this class first
    /// loads.
    /// </summary>
    public static class DefaultPropertyValueGeneratorsDpTableGadget
    {
        /// <summary>
        /// Resolves the numeric range of the variable behind a link as a pair that callers treat as
        /// lower bound (Item1) and upper bound (Item2). The isAnalog output of the range lookup is
        /// discarded.
        /// </summary>
        private static Tuple<double, double> GetVariableRange(IHmiLinkBase link)
        {
            // Stays null when neither the type section nor the variable type can be resolved, and
            // callers take null to mean there is no bound to clamp against.
            Tuple<double, double> result = null;

            DataTypeSection typeSection;
            // The data type section is tried first. When it resolves, the variable-type route
            // below is not tried, even if the range lookup on the section yields nothing.
            if (LinkHelpers.TryGetTypeSection(link, out typeSection))
            {
                bool isAnalog;
                RALROVO.Core.Extensions.TypeExtensions.TryGetVariableNumberRange(typeSection, out result, out isAnalog);
            }
            else
            {
                // Fallback for links that have no type section: the range comes from the
                // compiler's type of the linked variable instead.
                RALROVO.SharkPLC.Compiler.STLib.Type type;
                if (LinkHelpers.TryGetVariableType(link, out type))
                {
                    bool isAnalog;
                    RALROVO.Core.Extensions.TypeExtensions.TryGetVariableNumberRange(type, out result, out isAnalog);
                }
            }

            return result;
        }

        /// <summary>
        /// These relative paths feed the CreateRelative generators further down. Static field
        /// initializers run in textual order, so these fields must stay above those generators; if
        /// they were moved below, the generators would be built while the paths are still null.
        /// </summary>
        public static readonly IIdentifier AlarmResetVariablePath = CasePreservingCompoundIdentifier.Create("MkoRstSw", "In");
        public static readonly IIdentifier AlarmStatusVariablePath = CasePreservingIdentifier.Create("AlrStatus");
        public static readonly IIdentifier AlarmAcknowledgeVariablePath = CasePreservingCompoundIdentifier.Create("MkoAckSw", "In");

        /// <summary>
        /// Returns null for objects that are not IHmiLinkedGadget. A linked gadget may still return
        /// a null Link, which is why every caller checks the result before asking for a range.
        /// </summary>
        private static IHmiLinkBase FindGadgetLink(object gadget)
        {
            var linkedGadget = gadget as IHmiLinkedGadget;
            if (linkedGadget != null)
                return linkedGadget.Link;

            return null;
        }

        /// <summary>
        /// Produces the inherited Decrement value as a pair whose flag is always true. The stored
        /// Decrement of the variable is read first. If the linked variable's type has a range, the
        /// value is forced into [-range, 0], and this happens even when the stored value is only
        /// the property's default. Without a range, a default value yields null, and only an
        /// explicitly set value is passed through unchanged.
        /// </summary>
        public static Tuple<double, bool> GetInheritedDecrement(object gadget, object variable)
        {
            // With no linked variable there is nothing to inherit, so null is returned before any
            // property lookup.
            if (variable == null)
                return null;

            Tuple<double, double> bounds = null;
            // Bounds are only looked up when the gadget actually carries a link; otherwise the
            // method falls through to the stored-value checks.
            IHmiLinkBase link = FindGadgetLink(gadget);
            if (link != null)
                bounds = GetVariableRange(link);

            // Read before the bounds check so that the clamp below also applies to a default
            // value.
            double res = ScadaTemporaryProperties.Decrement.Get(variable);
            if (bounds != null)
            {
                // The width of the range, made non-negative by Math.Abs so that the order of the
                // two bounds does not matter here.
                double range = Math.Abs(bounds.Item1 - bounds.Item2);
                // Keeps a decrement negative and no larger in size than the range. With bounds (0,
                // 100) the range is 100. A stored -150 gives Max(-100, -150) = -100 and Min(-100,
                // 0) = -100, while a stored 5 gives Max(-100, 5) = 5 and Min(5, 0) = 0.
                return new Tuple<double, bool>(Math.Min(Math.Max(-range, res), 0), true);
            }
            // Without bounds, a value still at its default is not offered as inherited.
            if (ScadaTemporaryProperties.Decrement.HasDefaultValue(variable))
                return null;

            return new Tuple<double, bool>(res, true);
        }
        /// <summary>
        /// Wires GetInheritedIncrement, declared below, into the Increment property of analog
        /// outputs. A field initializer can use a method group declared later in the class.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IncrementInheritedGenerator = LinkedVariableGeneratorFactory.CreateCustom<double, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.Increment, GetInheritedIncrement, HmiInheritance.InheritedValue);

        /// <summary>
        /// Mirror of GetInheritedDecrement for the Increment property. With a range, the stored
        /// increment is clamped into [0, range]; without one, a default value gives null and an
        /// explicit value is returned as is.
        /// </summary>
        public static Tuple<double, bool> GetInheritedIncrement(object gadget, object variable)
        {
            if (variable == null)
                return null;

            Tuple<double, double> bounds = null;
            IHmiLinkBase link = FindGadgetLink(gadget);
            if (link != null)
                bounds = GetVariableRange(link);

            double res = ScadaTemporaryProperties.Increment.Get(variable);
            if (bounds != null)
            {
                double range = Math.Abs(bounds.Item1 - bounds.Item2);
                // With bounds (-10, 50) the range is 60. A stored 80 gives Min(60, 80) = 60 and
                // Max(60, 0) = 60, while a stored -3 gives Min(60, -3) = -3 and Max(-3, 0) = 0.
                return new Tuple<double, bool>(Math.Max(Math.Min(range, res), 0), true);
            }
            if (ScadaTemporaryProperties.Increment.HasDefaultValue(variable))
                return null;

            return new Tuple<double, bool>(res, true);
        }
        /// <summary>
        /// Registered for analog outputs only, like the increment generator, with
        /// GetInheritedDecrement as its callback.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DecrementInheritedGenerator = LinkedVariableGeneratorFactory.CreateCustom<double, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.Decrement, GetInheritedDecrement, HmiInheritance.InheritedValue);

        /// <summary>
        /// Inherits the Min metadata of the linked variable. When the variable's type has a range,
        /// the value is clamped between both bounds; otherwise it follows the same
        /// default-gives-null rule as the other callbacks.
        /// </summary>
        public static Tuple<double, bool> GetInheritedMin(object gadget, object variable)
        {
            if (variable == null)
                return null;

            Tuple<double, double> bounds = null;
            IHmiLinkBase link = FindGadgetLink(gadget);
            if (link != null)
                bounds = GetVariableRange(link);

            double res = CommonMetadataProperties.MinProperty.Get(variable);
            // With bounds (0, 255), a stored -20 gives Max(0, -20) = 0 and then Min(0, 255) = 0,
            // and a stored 300 gives Max(0, 300) = 300 and then Min(300, 255) = 255.
            if (bounds != null)
                return new Tuple<double, bool>(Math.Min(Math.Max(bounds.Item1, res), bounds.Item2), true);
            if (CommonMetadataProperties.MinProperty.HasDefaultValue(variable))
                return null;

            return new Tuple<double, bool>(res, true);
        }
        /// <summary>
        /// The same callback serves analog inputs, analog outputs and dp_tpg gadgets.
        /// MinDefaultGenerator covers the same three kinds with the constant 0.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_tpg", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinInheritedGenerator = LinkedVariableGeneratorFactory.CreateCustom<double, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.Min, GetInheritedMin, HmiInheritance.InheritedValue);

        /// <summary>
        /// Inherits the Max metadata of the linked variable. Unlike GetInheritedMin, only the upper
        /// bound of the type's range is applied.
        /// </summary>
        public static Tuple<double, bool> GetInheritedMax(object gadget, object variable)
        {
            if (variable == null)
                return null;

            Tuple<double, double> bounds = null;
            IHmiLinkBase link = FindGadgetLink(gadget);
            if (link != null)
                bounds = GetVariableRange(link);

            double res = CommonMetadataProperties.MaxProperty.Get(variable);
            // With bounds (0, 255), a stored 1000 becomes Min(255, 1000) = 255, but a stored -5
            // stays -5 because Item1 is not consulted.
            if (bounds != null)
                return new Tuple<double, bool>(Math.Min(bounds.Item2, res), true);
            if (CommonMetadataProperties.MaxProperty.HasDefaultValue(variable))
                return null;

            return new Tuple<double, bool>(res, true);
        }
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_tpg", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxInheritedGenerator = LinkedVariableGeneratorFactory.CreateCustom<double, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.Max, GetInheritedMax, HmiInheritance.InheritedValue);

        /// <summary>
        /// Inherits Step without any range lookup: only the variable's own metadata decides. A step
        /// still at its default yields null.
        /// </summary>
        public static Tuple<double, bool> GetInheritedStep(object gadget, object variable)
        {
            if (variable == null)
                return null;

            double res = CommonMetadataProperties.StepProperty.Get(variable);
            if (CommonMetadataProperties.StepProperty.HasDefaultValue(variable))
                return null;

            return new Tuple<double, bool>(res, true);
        }

        /// <summary>
        /// Registered for dp_tpg gadgets only; StepDefaultGenerator supplies 1 for the same kind.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_tpg", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StepInheritedGenerator = LinkedVariableGeneratorFactory.CreateCustom<double, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.Step, GetInheritedStep, HmiInheritance.InheritedValue);

        /// <summary>
        /// Takes the name from DpTableTemplateHelpers.GetDefaultName for the gadget's link.
        /// Non-linked gadgets and blank names yield null.
        /// </summary>
        private static Tuple<string, bool> GetInheritedName(object gadget)
        {
            var linkedGadget = gadget as IHmiLinkedGadget;
            if (linkedGadget != null)
            {
                var defaultName = DpTableTemplateHelpers.GetDefaultName(linkedGadget.Link);
                // Empty and whitespace-only names are rejected, so a blank default name never
                // overrides a name from another generator.
                if (!string.IsNullOrWhiteSpace(defaultName))
                {
                    return Tuple.Create(defaultName, true);
                }
            }

            return null;
        }

        /// <summary>
        /// Alternative name source used by NameDefaultGenerator. It returns the Name of the data
        /// point type stored on the gadget's parent table item, or null if the target is not a
        /// DpTableGadget, has no parent, or the name is blank.
        /// </summary>
        private static Tuple<string, bool> GetNameFromDpType(object target)
        {
            var gadget = target as DpTableGadget;
            if (gadget != null)
            {
                // The data point type lives on the parent item, not on the gadget, so a gadget
                // that is not yet attached to an item gets no name here.
                var dpTableItem = gadget.Parent;
                if (dpTableItem != null)
                {
                    string value = DpTableItemProperties.DataPointTypeProperty.Get(dpTableItem).Name;
                    if(!string.IsNullOrWhiteSpace(value))
                    {
                        return Tuple.Create(value, true);
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Fills DpTableItemProperties.Name for every DpTableGadget from the linked variable. It
        /// uses the single-argument callback form, which receives only the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DpTableGadget), 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator NameInheritedGenerator = LinkedVariableGeneratorFactory.CreateCustom<string, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableItemProperties.Name, GetInheritedName, HmiInheritance.InheritedValue);

        /// <summary>
        /// Builds default state mappings for the gadget's linked variable. When a type section
        /// exists, a descriptor on the section wins, then enum values are listed; if neither
        /// applies, null is returned without trying the variable-type route. Without a section, the
        /// order is: mappings stored on the link's target object, then a descriptor on the variable
        /// type, then a descriptor that needs the underlying type.
        /// </summary>
        private static Tuple<StateMappings<ScadaStateMapping>, bool> CreateDefaultStateMappings(object gadget)
        {
            var linkedGadget = gadget as IHmiLinkedGadget;
            if (linkedGadget != null)
            {
                IHmiLinkBase hmiLinkBase = linkedGadget.Link;

                DataTypeSection typeSection;
                if (LinkHelpers.TryGetTypeSection(hmiLinkBase, out typeSection))
                {
                    IScadaStateMappingsDescriptor descriptor;
                    // Checked before the enum case, so a type that has both a descriptor and enum
                    // values takes the descriptor's defaults.
                    if (typeSection.TryFindDescriptor(out descriptor))
                        return Tuple.Create(descriptor.GetDefaultScadaStateMappings(), true);

                    // Enum types get one Value mapping per named value, with the numeric value
                    // converted to decimal and the name used as the display text.
                    if (typeSection.IsEnumType())
                    {
                        var enumSection = typeSection.FindTypeSection<EnumSection>();

                        // For example, an enum with Off = 0 and On = 1 yields the mappings (Value
                        // 0, "Off") and (Value 1, "On"), wrapped below as StateMappingType.Value.
                        var mappings = enumSection.ValueNames.Select(value => new ScadaStateMapping
                        {
                            MappingType = StateMappingType.Value,
                            Value = (decimal)value.Val,
                            Text = value.Name
                        }).ToArray();

                        return Tuple.Create(new StateMappings<ScadaStateMapping>(StateMappingType.Value, mappings), true);
                    }
                }
                else
                {
                    // The null-conditional keeps this branch from throwing when the gadget has no
                    // link.
                    var targetObject = hmiLinkBase?.TargetObject;
                    if (targetObject != null)
                    {
                        // The empty property pattern matches only a non-null value, so mappings
                        // already stored on the target object take precedence over any
                        // type-derived ones.
                        if (ScadaTemporaryProperties.StateMappings.Get(targetObject) is { } stateMappings)
                            return Tuple.Create(stateMappings, true);
                    }

                    RALROVO.SharkPLC.Compiler.STLib.Type type;
                    if (LinkHelpers.TryGetVariableType(hmiLinkBase, out type))
                    {
                        IScadaStateMappingsDescriptor scadaStateMappingsDescriptor;
                        if (type.TryFindDescriptor(out scadaStateMappingsDescriptor))
                            return Tuple.Create(scadaStateMappingsDescriptor.GetDefaultScadaStateMappings(), true);

                        RALROVO.SharkPLC.Compiler.STLib.Type underlyingType;
                        IStTypeScadaStateMappingsDescriptor stTypeDescriptor;
                        // This descriptor form also returns the underlying type, which its
                        // GetDefaultScadaStateMappings needs in order to build the mappings.
                        if (type.TryFindDescriptor(out underlyingType, out stTypeDescriptor))
                        {
                            return Tuple.Create(stTypeDescriptor.GetDefaultScadaStateMappings(underlyingType), true);
                        }
                    }
                }
            }

            // Reached for non-linked gadgets and for types with no descriptor, no enum values and
            // no stored mappings.
            return null;
        }

        /// <summary>
        /// Covers digital inputs and outputs, alarm points, alarm status and controller connection
        /// status. Each of these kinds also has a constant state-mapping generator tagged 10
        /// further down.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalInput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalOutput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmPoint", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmStatus", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_controllerConnectionStatus", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StateMappingsInheritedGenerator = LinkedVariableGeneratorFactory.CreateCustom<StateMappings<ScadaStateMapping>, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.StateMappings, CreateDefaultStateMappings, HmiInheritance.InheritedValue);

        /// <summary>
        /// Derives the alarm status link from the main variable link by appending
        /// AlarmStatusVariablePath. Only dp_alarmStatus gadgets get this generator, and it has no
        /// constant counterpart.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmStatus", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AlarmStatusVariableGenerator = LinkedVariableGeneratorFactory.CreateRelative<IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.AlarmStatusVariableLinkProperty, AlarmStatusVariablePath);

        /// <summary>
        /// Same relative derivation as above for the acknowledge link, using
        /// AlarmAcknowledgeVariablePath.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmStatus", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AcknowledgeVariableGenerator = LinkedVariableGeneratorFactory.CreateRelative<IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.AcknowledgeVariableLinkProperty, AlarmAcknowledgeVariablePath);

        /// <summary>
        /// Same relative derivation for the reset link, using AlarmResetVariablePath.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmStatus", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ResetVariableGenerator = LinkedVariableGeneratorFactory.CreateRelative<IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.ResetVariableLinkProperty, AlarmResetVariablePath);

        /// <summary>
        /// Copies ScadaTemporaryProperties.TpgStateMappings from the linked variable through the
        /// plain Create form, with no custom callback.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_tpg", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TpgStateMappingsInheritedGenerator = LinkedVariableGeneratorFactory.Create<StateMappings<ScadaTpgStateMapping>, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.TpgStateMappings, ScadaTemporaryProperties.TpgStateMappings);

        /// <summary>
        /// Supplies the Unit property's own declared default, for every DpTableGadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DpTableGadget), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UnitDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(DpTableGadgetProperties.Unit, DpTableGadgetProperties.Unit.DefaultValue);

        /// <summary>
        /// Built once at type initialization and shared by digital input and output gadgets as
        /// their tag-10 state mappings.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalInput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalOutput", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DigitalStateMappingsDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<StateMappings<ScadaStateMapping>>(DpTableGadgetProperties.StateMappings, new StateMappings<ScadaStateMapping>(StateMappingType.Value,
                ScadaStateMapping.DefaultDigitalMappings.CloneTyped()));

        /// <summary>
        /// Constant state mappings for controller connection status gadgets, built from
        /// DefaultControllerConnectionMappings.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_controllerConnectionStatus", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ControllerConnectionErrorDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<StateMappings<ScadaStateMapping>>
            (DpTableGadgetProperties.StateMappings,
                new StateMappings<ScadaStateMapping>(StateMappingType.Value, ScadaStateMapping.DefaultControllerConnectionMappings.CloneTyped()));


        /// <summary>
        /// Alarm points and alarm status share this constant, built from DefaultAlarmMappings.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmPoint", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmStatus", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AlarmStateMappingsDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<StateMappings<ScadaStateMapping>>(DpTableGadgetProperties.StateMappings, new StateMappings<ScadaStateMapping>(StateMappingType.Value,
                ScadaStateMapping.DefaultAlarmMappings.CloneTyped()));

        /// <summary>
        /// Constant counterpart of TpgStateMappingsInheritedGenerator, using the TpgStateMappings
        /// property's declared default.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_tpg", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TpgStateMappingsDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<StateMappings<ScadaTpgStateMapping>>
                (DpTableGadgetProperties.TpgStateMappings, DpTableGadgetProperties.TpgStateMappings.DefaultValue);


        /// <summary>
        /// Copies the CommonMetadataProperties.DecimalPlaces value of the linked variable into the
        /// gadget for analog inputs and outputs.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DecimalPlacesInheritedGenerator = LinkedVariableGeneratorFactory.Create<ushort, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.DecimalPlaces, CommonMetadataProperties.DecimalPlaces);

        /// <summary>
        /// Declared with the concrete generator type, yet still exported under the interface
        /// contract named in the Export attribute. The constant is one decimal place.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 10)]
        public static readonly ConstantDefaultPropertyValueGenerator<ushort> DecimalPlacesDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<ushort>(DpTableGadgetProperties.DecimalPlaces, 1);

        /// <summary>
        /// Six gadget kinds inherit AlarmMemoryEnabled; analog outputs and dp_tpg gadgets are not
        /// among them. The constant generator below covers the same six kinds.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalInput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalOutput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmPoint", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmStatus", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_controllerConnectionStatus", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AlarmMemoryEnabledInheritedGenerator = LinkedVariableGeneratorFactory.Create<bool, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.AlarmMemoryEnabled, ScadaTemporaryProperties.AlarmMemoryEnabled);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmPoint", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmStatus", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalInput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalOutput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_controllerConnectionStatus", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AlarmMemoryEnabledDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(DpTableGadgetProperties.AlarmMemoryEnabled, DpTableGadgetProperties.AlarmMemoryEnabled.DefaultValue);

        /// <summary>
        /// Inherits AlarmDelay for the same six kinds as the alarm memory flag, with a matching
        /// constant generator below.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmPoint", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmStatus", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalInput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalOutput", 110)]
        [HmiPropertyDefaultValueGeneratorExport("dp_controllerConnectionStatus", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AlarmDelayInheritedGenerator = LinkedVariableGeneratorFactory.Create<TimeSpan, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.AlarmDelay, ScadaTemporaryProperties.AlarmDelay);

        /// <summary>
        /// Constant AlarmDelay using the property's declared default, for the same six kinds.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmPoint", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_alarmStatus", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalInput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_digitalOutput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_controllerConnectionStatus", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AlarmDelayDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<TimeSpan>(DpTableGadgetProperties.AlarmDelay, DpTableGadgetProperties.AlarmDelay.DefaultValue);

        /// <summary>
        /// The CheckAlarmMin and CheckAlarmMax flags apply to analog inputs only, each paired with
        /// a constant generator for the same kind.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CheckAlarmMinInheritedGenerator = LinkedVariableGeneratorFactory.Create<bool, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.CheckAlarmMin, ScadaTemporaryProperties.CheckAlarmMin);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CheckAlarmMinDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(DpTableGadgetProperties.CheckAlarmMin, DpTableGadgetProperties.CheckAlarmMin.DefaultValue);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CheckAlarmMaxInheritedGenerator = LinkedVariableGeneratorFactory.Create<bool, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.CheckAlarmMax, ScadaTemporaryProperties.CheckAlarmMax);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CheckAlarmMaxDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(DpTableGadgetProperties.CheckAlarmMax, DpTableGadgetProperties.CheckAlarmMax.DefaultValue);

        /// <summary>
        /// The CheckLowLimit and CheckHighLimit flags apply to analog outputs only, each paired
        /// with a constant generator for the same kind.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CheckLowLimitInheritedGenerator = LinkedVariableGeneratorFactory.Create<bool, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.CheckLowLimit, ScadaTemporaryProperties.CheckLowLimit);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CheckLowLimitDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(DpTableGadgetProperties.CheckLowLimit, DpTableGadgetProperties.CheckLowLimit.DefaultValue);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CheckHighLimitInheritedGenerator = LinkedVariableGeneratorFactory.Create<bool, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.CheckHighLimit, ScadaTemporaryProperties.CheckHighLimit);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CheckHighLimitDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(DpTableGadgetProperties.CheckHighLimit, DpTableGadgetProperties.CheckHighLimit.DefaultValue);

        /// <summary>
        /// The output type and button set of an analog output are copied from the linked variable's
        /// ScadaTemporaryProperties.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnalogOutputTypeInheritedGenerator = LinkedVariableGeneratorFactory.Create<AnalogOutputType, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.AnalogOutputType, ScadaTemporaryProperties.AnalogOutputType);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnalogOutputTypeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<AnalogOutputType>(DpTableGadgetProperties.AnalogOutputType, DpTableGadgetProperties.AnalogOutputType.DefaultValue);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnalogButtonsInheritedGenerator = LinkedVariableGeneratorFactory.Create<AnalogButtons, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.AnalogButtons, ScadaTemporaryProperties.AnalogButtons);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnalogButtonsDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<AnalogButtons>(DpTableGadgetProperties.AnalogButtons, DpTableGadgetProperties.AnalogButtons.DefaultValue);

        /// <summary>
        /// Unit comes from PropertyGridRulesTemporaryProperties rather than
        /// ScadaTemporaryProperties, for every DpTableGadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DpTableGadget), 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UnitInheritedGenerator = LinkedVariableGeneratorFactory.Create<string, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableGadgetProperties.Unit, PropertyGridRulesTemporaryProperties.Unit);

        /// <summary>
        /// Tag-10 name source for every DpTableGadget. Unlike the other tag-10 entries, it is not a
        /// constant: it reads the data point type name through GetNameFromDpType.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DpTableGadget), 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator NameDefaultGenerator = LinkedVariableGeneratorFactory.CreateCustom<string, IHmiLinkBase>(DpTableGadgetProperties.VariableLinkProperty, DpTableItemProperties.Name, GetNameFromDpType, HmiInheritance.InheritedValue);

        /// <summary>
        /// Together with MaxDefaultGenerator, this gives the three range-bearing kinds a default
        /// range of 0 to 100.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_tpg", 10)]
        public static readonly ConstantDefaultPropertyValueGenerator<double> MinDefaultGenerator = new ConstantDefaultPropertyValueGenerator<double>(DpTableGadgetProperties.Min, 0);

        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogInput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 10)]
        [HmiPropertyDefaultValueGeneratorExport("dp_tpg", 10)]
        public static readonly ConstantDefaultPropertyValueGenerator<double> MaxDefaultGenerator = new ConstantDefaultPropertyValueGenerator<double>(DpTableGadgetProperties.Max, 100);

        /// <summary>
        /// Default step of 1 for dp_tpg gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_tpg", 10)]
        public static readonly ConstantDefaultPropertyValueGenerator<double> StepDefaultGenerator = new ConstantDefaultPropertyValueGenerator<double>(DpTableGadgetProperties.Step, 1);

        /// <summary>
        /// Default increment of 1, which already lies in the [0, range] interval that
        /// GetInheritedIncrement enforces.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 10)]
        public static readonly ConstantDefaultPropertyValueGenerator<double> IncrementDefaultGenerator = new ConstantDefaultPropertyValueGenerator<double>(DpTableGadgetProperties.Increment, 1);

        /// <summary>
        /// The default decrement is negative, matching the [-range, 0] interval that
        /// GetInheritedDecrement enforces.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dp_analogOutput", 10)]
        public static readonly ConstantDefaultPropertyValueGenerator<double> DecrementDefaultGenerator = new ConstantDefaultPropertyValueGenerator<double>(DpTableGadgetProperties.Decrement, -1);
    }
}
