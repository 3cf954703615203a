/*
 * Declares the per-data-point settings of the Modbus server model as typed property definitions on
 * top of DataPointParameters. Each definition has a dotted string key, a default value and the
 * same three flags, and DefiningProtocol ties these parameters to the Modbus server protocol.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel
{
    public class ModbusDataPointParameters : DataPointParameters
    {
        /// <summary>
        /// Register is a ushort, so it covers 0 to 65535, the full 16-bit Modbus address space, and
        /// it defaults to 0.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> RegisterProperty =
            PropertyDefinitions.DefineSimple<ushort>(
                "ServerDataPoint.Modbus.Register",
                0,
                flags: PropertyFlags.ProjectLocalMutable | PropertyFlags.ProjectPersistent | PropertyFlags.InternalEditor);

        /// <summary>
        /// The variable kind defaults to HoldingRegister; its display label comes from
        /// ModbusDataPointMetadata.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusDataPointParameters))]
        public static readonly PropertyDefinitionBase<ModbusVariableType> ModbusFunctionProperty =
            PropertyDefinitions.DefineSimple<ModbusVariableType>(
                "ServerDataPoint.Modbus.ModbusFunction",
                ModbusVariableType.HoldingRegister,
                flags: PropertyFlags.ProjectLocalMutable | PropertyFlags.ProjectPersistent | PropertyFlags.InternalEditor);

        /// <summary>
        /// The null default means a new data point starts with no variable mapped, so readers of
        /// this property must handle null.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusDataPointParameters))]
        public static readonly PropertyDefinitionBase<VariableModelReference> MappedVariableProperty =
            PropertyDefinitions.DefineSimple<VariableModelReference>(
                "ServerDataPoint.Modbus.MappedVariable",
                null,
                flags: PropertyFlags.ProjectLocalMutable | PropertyFlags.ProjectPersistent | PropertyFlags.InternalEditor);

        /// <summary>
        /// The default is Identity, which ModbusDataPointMetadata labels "Convert to Int", not
        /// None.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusDataPointParameters))]
        public static readonly PropertyDefinitionBase<ModbusDataPointSimpleTransform> SimpleTransformProperty =
            PropertyDefinitions.DefineSimple(
                "ServerDataPoint.Modbus.SimpleTransform",
                 ModbusDataPointSimpleTransform.Identity,
                 flags: PropertyFlags.ProjectLocalMutable | PropertyFlags.ProjectPersistent | PropertyFlags.InternalEditor);

        public override Protocol DefiningProtocol => ModbusServerProtocol.Key;
    }
}
