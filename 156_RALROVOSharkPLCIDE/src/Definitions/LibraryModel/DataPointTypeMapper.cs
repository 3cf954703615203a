/*
 * Chooses a default data point kind and its data point table gadget for a variable, a type or an
 * image's type section. GetDefaultDataPointTypeForVariable resolves the target to a type and tests
 * it in a fixed order: function blocks, then enumerations, elementary types and strings, and
 * finally NotSet. GetGadgetDefinition turns each kind into a DpTableGadgetDefinitions entry and
 * returns null for any other kind, including NotSet. Type sections skip the kind mapper and test
 * section interfaces directly.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;


namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    public static class DataPointTypeMapper
    {
        public static DataPointType GetDefaultDataPointTypeForVariable(
            object target)
        {
            // The variable type is used first. If that is null the target itself is used when it
            // is a Type. If neither applies, variableType stays null, every is-test below fails
            // and NotSet is returned.
            Type variableType = target.GetVariableType(true) ?? target as Type;

            // A function block maps to Tpg only when a descriptor is registered for it and its
            // value type is bool, float or ushort. Any other function block falls through to the
            // checks below.
            if (variableType is FunctionBlockType)
            {
                var ftyp = PropertyGridDescriptorManager.Current.TryGetDescriptor(variableType);

                if (ftyp != null)
                {
                    if (ftyp is ITpgTypeDescriptor)
                    {
                        var descriptorType = (ftyp as ITpgTypeDescriptor).ValueType;
                        if (descriptorType.Equals(typeof(bool)))
                            return DataPointType.Tpg;
                        else if (descriptorType.Equals(typeof(float)))
                            return DataPointType.Tpg;
                        else if (descriptorType.Equals(typeof(ushort)))
                            return DataPointType.Tpg;
                    }
                }
            }

            if (variableType is EnumeratedType)
                return DataPointType.DigitalInput;

            // The first match wins: bool is digital, real and integer are analog, time of day and
            // time are time spans, and date-time and date are date-times. An elementary type that
            // matches none of these falls through to the string check and then to NotSet.
            if (variableType is ElementaryType)
            {
                if (variableType.IsBoolVariableType())
                    return DataPointType.DigitalInput;

                if (variableType.IsRealVariableType())
                    return DataPointType.AnalogInput;

                if (variableType.IsIntegerVariableType())
                    return DataPointType.AnalogInput;

                if (variableType.IsTimeOfDayVariableType() ||
                    variableType.IsTimeVariableType())
                    return DataPointType.TimeSpanInput;

                if (variableType.IsDateTimeVariableType() ||
                    variableType.IsDateVariableType())
                    return DataPointType.DateTimeInput;
            }

            if (variableType is StringType)
                return DataPointType.StringInput;

            return DataPointType.NotSet;
        }

        // The default gadget (data point table row type) of a linked object, a variable type and an image's
        // type section, as the SCADA temporary properties and the table's helpers ask for it: the data point kind
        // above, as its input gadget

        /// <summary>
        /// The input gadget of the target's default data point kind; null when no rule matches.
        /// </summary>
        public static DpTableGadgetDefinition GetDefaultGadgetDefinition(object target)
        {
            // A null target returns null without calling the mapper. A target whose kind is NotSet
            // also ends in null, through the default case below.
            return target == null ? null : GetGadgetDefinition(GetDefaultDataPointTypeForVariable(target));
        }

        public static DpTableGadgetDefinition GetDefaultGadgetDefinitionForType(Type type)
        {
            return GetDefaultGadgetDefinition(type);
        }

        /// <summary>
        /// An image's type section: a bool or an enumeration is digital, another number analog, a string a string;
        /// others have no default.
        /// </summary>
        public static DpTableGadgetDefinition GetDefaultGadgetDefinitionForTypeSection(DataTypeSection typeSection)
        {
            if (typeSection is StringSection)
                return GetGadgetDefinition(DataPointType.StringInput);
            // This test runs before the numeric one, so a bool section is digital even if it is
            // also numeric. The null-conditional makes sections that are not primitive fail the
            // bool test instead of throwing.
            if (typeSection is EnumSection || (typeSection as IPrimitiveType)?.ClrType == typeof(bool))
                return GetGadgetDefinition(DataPointType.DigitalInput);
            if (typeSection is INumericType)
                return GetGadgetDefinition(DataPointType.AnalogInput);
            return null;
        }

        private static DpTableGadgetDefinition GetGadgetDefinition(DataPointType dataPointType)
        {
            // Output kinds are mapped too, although the mappers above only ever produce input
            // kinds and Tpg.
            switch (dataPointType)
            {
                case DataPointType.DigitalInput: return DpTableGadgetDefinitions.DigitalInput;
                case DataPointType.DigitalOutput: return DpTableGadgetDefinitions.DigitalOutput;
                case DataPointType.AnalogInput: return DpTableGadgetDefinitions.AnalogInput;
                case DataPointType.AnalogOutput: return DpTableGadgetDefinitions.AnalogOutput;
                case DataPointType.StringInput: return DpTableGadgetDefinitions.StringInput;
                case DataPointType.StringOutput: return DpTableGadgetDefinitions.StringOutput;
                case DataPointType.DateTimeInput: return DpTableGadgetDefinitions.DateTimeInput;
                case DataPointType.DateTimeOutput: return DpTableGadgetDefinitions.DateTimeOutput;
                case DataPointType.TimeSpanInput: return DpTableGadgetDefinitions.TimeSpanInput;
                case DataPointType.TimeSpanOutput: return DpTableGadgetDefinitions.TimeSpanOutput;
                case DataPointType.Tpg: return DpTableGadgetDefinitions.Tpg;
                default: return null;
            }
        }
    }
}
