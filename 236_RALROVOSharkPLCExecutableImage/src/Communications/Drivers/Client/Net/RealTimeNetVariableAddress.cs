using System;
using System.Linq;
using System.IO;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
  /// <summary>
  /// <para>
  ///   The <see cref="RealTimeNetVariableAddress"/> class constructs the instance of the special Net driver variable
  ///   address - used in the executable image produced by the non-Net version of the tools.
  /// </para>
  /// </summary>
  public class RealTimeNetVariableAddress : VariableAddress
  {
    #region Constructors

    /// <summary>
    /// <para>
    ///   The public constructor <see cref="RealTimeNetVariableAddress"/>.
    /// </para>
    /// </summary>
    /// <param name="image">The parrent instance of the executable image </param>
    /// <param name="variableAndOffset">FQ name and offset of a variable (in DPM) that this instance of variable address represents</param>
    /// <param name="netAddress">The Net driver variable address providing the mapped variables and the target type</param>
    public RealTimeNetVariableAddress(SharkExecutableImage image, FqNameAndOffset variableAndOffset, NetVariableAddress netAddress)
      :base(image, variableAndOffset, netAddress.UserMappedVariables)
    {
      // Only the mapped variables and target type are taken from the Net address; its
      // communication parameters are not carried over.
      m_TargetType = netAddress.TargetType;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// <para>
    ///   The <see cref="Write(BinaryWriter,UidMapper,UInt64)" />  method writes this instance to the
    ///   writer <see cref="BinaryWriter" />.
    /// </para>
    /// </summary>
    /// <param name="bw"> The binary writer. </param>
    /// <param name="uidMapper"> The Uid mapper. </param>
    /// <param name="driverSectionVersion"> The version of the driver section. </param>
    public override void Write(BinaryWriter bw, UidMapper uidMapper, UInt64 driverSectionVersion)
    {
      // The layout is the base fields plus a single target type byte; there is no parameter block,
      // unlike NetVariableAddress.
      base.Write(bw, uidMapper, driverSectionVersion);

      GenericBitConverter.WriteUInt8(m_Image.Endianness, (byte)m_TargetType, bw);
    }

    /// <summary>
    /// <para>
    ///   The <see cref="Read(BinaryReader,UInt64)" /> method reads from the reader
    ///   <see cref="BinaryReader" />.
    /// </para>
    /// </summary>
    /// <param name="br"> The binary reader. </param>
    /// <param name="driverSectionVersion">Version of serialized driver section</param>
    public override void Read(BinaryReader br, UInt64 driverSectionVersion)
    {
      base.Read(br, driverSectionVersion);

      // Read mirrors Write: the base fields first, then the one-byte target type.
      m_TargetType = (StTargetType)GenericBitConverter.ReadUInt8(m_Image.Endianness, br);
    }
    #endregion

    #region Private members
    /// <summary>
    /// Values format in target address
    /// </summary>
    private StTargetType m_TargetType;
    #endregion
  }
}
