using System;
using System.Linq;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
  /// <summary>
  /// <para>
  ///   The Net driver section used when client driver is unsupported in AV Runtime version.
  /// </para>
  /// </summary>
  public class RealTimeNetDriverSection : ClientDriverSection
  {
    #region Public members

    /// <summary>
    /// <para>
    ///   The constructor of the base class <see cref="ClientDriverSection" />.
    /// </para>
    /// </summary>
    public RealTimeNetDriverSection(
      SharkExecutableImage image, 
      string commErrorVariableFqName,
      string prioRefreshVariableFqName, 
      UInt64 sectionCustomDataLikeVersion)
      : base(image, commErrorVariableFqName, prioRefreshVariableFqName, 
      sectionCustomDataLikeVersion, 0x2E4E4554u)
    {
    }
    #endregion

    #region Protected or Private members

    /// <summary>
    /// <para>
    ///   Serializes the specific properties in the sequence defined in the
    ///   json schema. 
    ///   Overriden in the child class from MemSection.
    /// </para>
    /// </summary>
    /// <param name="bw"> The binary writer. </param>
    /// <param name="uidMapper"> The Uid mapper. </param>
    protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
    {
      // Writes no driver-specific prefix, only the common content, unlike NetDriverSection. Images
      // from the two classes are laid out differently.
      base.WriteContent(bw, uidMapper);
    }

    /// <summary>
    /// <para>
    ///   Deserializes the content of the MemSection part in Image - overridden.
    /// </para>
    /// </summary>
    /// <param name="br"> The binary reader. </param>
    /// <param name="sectionLength">length of the Image section</param>
    /// <param name="strippedImage">whether the image is stripped</param>
    public override void ReadContent(BinaryReader br, UInt32 sectionLength, bool strippedImage)
    {
      base.ReadContent(br, sectionLength, strippedImage);
    }

    /// <summary>
    /// <para>
    ///   Creates the instance of the Net driver group address.
    /// </para>
    /// </summary>
    /// <returns> GroupAddress </returns>
    protected override GroupAddress CreateGroupAddressImplementation(SharkExecutableImage image)
    {
      return new NetGroupAddress(image);
    }

    /// <summary>
    /// <para>
    ///   Creates the instance of the Net driver variable address.
    /// </para>
    /// </summary>
    /// <returns> VariableAddress </returns>
    protected override VariableAddress CreateVariableAddressImplementation(SharkExecutableImage image)
    {
      // The section's addresses are real-time ones (base fields and the target type byte, no
      // communication parameters); the Net address only gives them their empty fields.
      return new RealTimeNetVariableAddress(image, new FqNameAndOffset(), new NetVariableAddress(image, new FqNameAndOffset(), null, StTargetType.NotAvailable, null, m_SectionCustomDataLikeVersion));
    }    
    #endregion
  }
}
