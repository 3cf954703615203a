/*
 * Holds the Modbus addressing settings that an instance root carries: starting element, function
 * code and byte order. The object is registered under the Modbus protocol key, so an instance
 * keeps at most one of them. Setters go through ChangeProperty of the notifier base, and the
 * object reads, writes and copies these three values as attributes.
 */
using RALROVO.Core.Platforms;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

/// <summary>
/// Per instance Modbus parameters: register, endianness and function code.
/// </summary>
[SerializationGuid("72F32898-4812-46FE-8FF4-B99B48A3D8CE")]
public class InstanceModbusParameters : InstanceParameters
{
    public override Protocol DefiningProtocol => ModbusProtocol.Key;

    public int StartingElement
    {
        get => m_StartingElement;
        set => ChangeProperty(ref m_StartingElement, value);
    }

    public Endianness Endianness
    {
        get => m_Endianness;
        set => ChangeProperty(ref m_Endianness, value);
    }

    public ModbusFunctionCodeEnum Function
    {
        get => m_Function;
        set => ChangeProperty(ref m_Function, value);
    }

    public override string DefaultName => "modbusParameters";

    public override void ReadFrom(IReader reader)
    {
        // An attribute missing from stored data takes the default passed here: element 1,
        // ReadHoldingRegisters and LittleEndian.
        StartingElement = reader.ReadValueAsAttribute(
            "http://dev.vendor.example/shark-ide-2", "StartingElement", 1);

        Function = reader.ReadValueAsAttribute(
            "http://dev.vendor.example/shark-ide-2", "Function",
            ModbusFunctionCodeEnum.ReadHoldingRegisters);

        Endianness = reader.ReadValueAsAttribute(
            "http://dev.vendor.example/shark-ide-2", "Endianness",
            RALROVO.Core.Platforms.Endianness.LittleEndian);
    }

    public override void WriteTo(IWriter writer)
    {
        writer.WriteValueAsAttribute(
            "http://dev.vendor.example/shark-ide-2", "StartingElement", StartingElement);
        writer.WriteValueAsAttribute(
            "http://dev.vendor.example/shark-ide-2", "Function", Function);
        writer.WriteValueAsAttribute(
            "http://dev.vendor.example/shark-ide-2", "Endianness", Endianness);
    }

    public override InstanceParameters Clone()
    {
        // Returns a fresh object with the three values copied; InstanceParametersFactory returns
        // such a copy of its registered prototype.
        return new InstanceModbusParameters
        {
            StartingElement = StartingElement,
            Endianness = Endianness,
            Function = Function
        };
    }

    /// <summary>
    /// A newly constructed object starts at element 1, big endian, with WriteMultipleRegisters.
    /// </summary>
    private int m_StartingElement = 1;
    private Endianness m_Endianness = Endianness.BigEndian;
    private ModbusFunctionCodeEnum m_Function = ModbusFunctionCodeEnum.WriteMultipleRegisters;
}
