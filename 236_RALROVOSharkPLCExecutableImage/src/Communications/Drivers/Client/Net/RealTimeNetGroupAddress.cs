using System;
using System.Linq;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
  /// <summary>
  /// <para>
  ///   The <see cref="RealTimeNetGroupAddress" /> class constructs the instance of the special Net driver group address
  ///   used in the executable image produced by the non-Net version of the design tools.
  /// </para>
  /// </summary>
  public class RealTimeNetGroupAddress : GroupAddress
  {
    #region ctors

    /// <summary>
    /// <para>
    ///   The default constructor <see cref="RealTimeNetGroupAddress(SharkExecutableImage,NetGroupAddress)" />.
    /// </para>
    /// </summary>
    public RealTimeNetGroupAddress(SharkExecutableImage image, NetGroupAddress netAddress)
      : base(image)
    {
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// <para>
    ///   The <see cref="Write(BinaryWriter,UInt64)" />  method writes this instance to the
    ///   writer <see cref="BinaryWriter" />.
    /// </para>
    /// </summary>
    /// <param name="bw"> The binary writer. </param>
    /// <param name="driverSectionVersion">Driver section version</param>
    public override void Write(BinaryWriter bw, UInt64 driverSectionVersion)
    {
    }

    /// <summary>
    /// <para>
    ///   The <see cref="Read(BinaryReader,UInt64)" /> method reads from the reader
    ///   <see cref="BinaryReader" />.
    /// </para>
    /// </summary>
    /// <param name="br"> The binary reader. </param>
    /// <param name="driverSectionVersion">Driver section version</param>
    public override void Read(BinaryReader br, UInt64 driverSectionVersion)
    {
    }
    #endregion
  }
}
