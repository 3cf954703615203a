using System;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
  /// <summary>
  /// Ties Modbus drivers to the client driver base. Its sections (TCP, RTU) write the driver's own fields,
  /// then the devices, then the client driver content; they are written, not read back, so they make no addresses.
  /// </summary>
  public abstract class ModbusSection : ClientDriverSection
  {
    protected ModbusSection(SharkExecutableImage image, FqNameAndOffset commErrorVariable, FqNameAndOffset prioRefreshVariable, ulong sectionCustomDataLikeVersion, uint sectionMarker):
        base(image, commErrorVariable, prioRefreshVariable, sectionCustomDataLikeVersion, sectionMarker)
    {
    }

    /// <summary>The fields of the driver that come before its devices.</summary>
    protected abstract void WriteDriverFields(BinaryWriter bw, UidMapper uidMapper);

    protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
    {
      WriteDriverFields(bw, uidMapper);
      WriteDevices(bw, new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, m_InfrastructureSubPartsVersion, false));
      base.WriteContent(bw, uidMapper);
    }

    public override DeviceAddress CreateDeviceAddress()
    {
      throw new NotImplementedException();
    }

    public override GroupAddress CreateGroupAddress(VariableGroup group)
    {
      throw new NotImplementedException();
    }

    public override VariableAddress CreateVariableAddress(VariableGroup group)
    {
      throw new NotImplementedException();
    }
  }
}
