/*
 * Holds the per-group Modbus settings (starting register, function code and element quantity) as
 * persisted static property definitions. It ties the group to ModbusProtocol.Key, and to
 * ModbusDataPointParameters as the matching data point parameter type.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class ModbusGroupParameters : GroupParameters
    {
        [ItemDefinition, Definition(typeof(ModbusGroupParameters))]
        public static readonly PropertyDefinitionBase<UInt32> StartingRegisterProperty = PropertyDefinitions.DefineSimple<UInt32>(
            "Group.Modbus.StartingRegister", 0, null,
            PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);

        /// <summary>
        /// A group defaults to ReadHoldingRegisters until another function is set.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusGroupParameters))]
        public static readonly PropertyDefinitionBase<ModbusFunctionCodeEnum> ModbusFunctionProperty = PropertyDefinitions.DefineSimple<ModbusFunctionCodeEnum>(
            "Group.Modbus.ModbusFunction", ModbusFunctionCodeEnum.ReadHoldingRegisters, null,
            PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);

        /// <summary>
        /// The field name differs from its key string, which still says ReadQuantity. The key is
        /// the identifier passed to DefineSimple, so changing it renames the property.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusGroupParameters))]
        public static readonly PropertyDefinitionBase<UInt16> ElementQuantityProperty = PropertyDefinitions.DefineSimple<UInt16>(
            "Group.Modbus.ReadQuantity", 0, null,
            PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);

        public override Protocol DefiningProtocol => ModbusProtocol.Key;

        /// <summary>
        /// Names the data point parameter type paired with this group type.
        /// </summary>
        public override Type MatchParameterType => typeof(ModbusDataPointParameters);
    }
}
