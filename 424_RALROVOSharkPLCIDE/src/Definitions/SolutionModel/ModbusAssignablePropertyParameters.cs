/*
 * Defines a Parameters subtype with four persisted, controller-independent, public definitions:
 * starting register and register count as int, an EEPROM flag as bool and a shift value as byte.
 * Each definition is attributed to this type rather than to an item kind, and none has an
 * initializer. Because PrototypeAssignableProperty.AssignedParameters is typed as Parameters, it
 * can hold an instance of this class.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class ModbusAssignablePropertyParameters : Parameters
    {
        [DefinitionAttribute(typeof(ModbusAssignablePropertyParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<int> StartingRegister = PropertyDefinitions.DefineSimple<int>(
            "ModbusAssignableParameters.StartingRegister",
            0,
            null,
            PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);

        [DefinitionAttribute(typeof(ModbusAssignablePropertyParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<int> RegisterCount = PropertyDefinitions.DefineSimple<int>(
            "ModbusAssignableParameters.RegisterCount",
            0,
            null,
            PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);

        [DefinitionAttribute(typeof(ModbusAssignablePropertyParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> StoredInEeprom = PropertyDefinitions.DefineSimple<bool>(
            "ModbusAssignableParameters.StoredInEeprom",
            false,
            null,
            PropertyFlags.AttrPersisent| PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);

        /// <summary>
        /// Typed as byte, so the stored shift is limited to 0..255, whereas
        /// PrototypeAssignableProperty.GetPropertyValue takes its shift argument as an int.
        /// </summary>
        [DefinitionAttribute(typeof(ModbusAssignablePropertyParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<byte> ShiftValue = PropertyDefinitions.DefineSimple<byte>(
            "ModbusAssignableParameters.ShiftValue",
            0,
            null,
            PropertyFlags.AttrPersisent| PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);
    }
}
