using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
  /// <summary>
  /// <para>
  ///   The <see cref="NetVariableAddress"/> class constructs the instance of the Net driver variable address.
  /// </para>
  /// </summary>
  public class NetVariableAddress : VariableAddress
  {
    #region Properties
    /// <summary>
    /// <para>
    /// The <see cref="CommParams"/> property gets the Net communication parameters.
    /// </para>
    /// </summary>
    public ICommunicationParameters CommParams
    {
      get
      {
        return m_CommParams;
      }
    }

    /// <summary>
    /// <para>
    /// The <see cref="TargetType"/> property gets the Net target value type.
    /// </para>
    /// </summary>
    public StTargetType TargetType
    {
      get
      {
        return m_TargetType;
      }
    }

    /// <summary>
    /// <para>
    /// The <see cref="MappedVariableUids"/> gets UID numbers of mapped user variables.
    /// </para>
    /// </summary>
    public UInt32[] MappedVariableUids
    {
      get
      {
        // A null set of mapped UIDs stays null instead of becoming an empty array.
        if (m_UserMappedVariablesAsUid == null)
        {
          return null;
        }

        // Returns a copy, so callers cannot change the internal list.
        return m_UserMappedVariablesAsUid.ToArray();
      }
    }
    #endregion

    #region Constructors

    /// <summary>
    /// <para>
    ///   The public constructor <see cref="NetVariableAddress(SharkExecutableImage,FqNameAndOffset,IEnumerable{String},StTargetType,ICommunicationParameters,UInt64)"/>.
    /// </para>
    /// </summary>
    /// <param name="image">The parrent instance of the executable image </param>
    /// <param name="variableAndOffset">FQ name and offset of a variable (in DPM) that this instance of variable address represents</param>
    /// <param name="userMappedVariables">All user variables mapped to the variable address</param>
    /// <param name="targetType">Values format in target address</param>
    /// <param name="commParams">Net communication parameters</param>
    /// <param name="sectionCustomDataLikeVersion">Version of serialized comunication parameters</param>
    public NetVariableAddress(SharkExecutableImage image, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, StTargetType targetType, ICommunicationParameters commParams, UInt64 sectionCustomDataLikeVersion) 
      : base(image, variableAndOffset, userMappedVariables)
    {
      m_TargetType = targetType;
      m_CommParams = commParams;
      m_DriverSectionVersion = sectionCustomDataLikeVersion;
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
      NetRalrovoSerializer ralrovoSerializer = new NetRalrovoSerializer(bw, m_Image.Endianness);

      // The base fields come before the parameters and the target type; Read follows the same
      // order.
      base.Write(bw, uidMapper, driverSectionVersion);
      
        // The version given at construction decides the format, not the driverSectionVersion
        // argument. Versions other than 1 and 2 write no parameters.
        switch (m_DriverSectionVersion)
        {
          case 1:
          {
            using (MemoryStream memoryStream = new MemoryStream())
            {
              using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
              {
                m_CommParams.SaveCommunicationParametersToXML(xmlWriter);
              }
              byte[] serializedData = memoryStream.ToArray();
              // The length prefix lets the reader cut out exactly the XML bytes before parsing.
              GenericBitConverter.WriteInt32(m_Image.Endianness, serializedData.Length, bw);
              GenericBitConverter.WriteBytes(serializedData, bw);
            }
            break;
          }

          case 2:
          {
            m_CommParams.WriteTo(ralrovoSerializer);
            break;
          }
        }

      // The target type is stored in one byte, so the enum values must fit in 0 to 255.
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
      NetRalrovoSerializer ralrovoSerializer = new NetRalrovoSerializer(br, m_Image.Endianness);

      base.Read(br, driverSectionVersion);
      
      switch (m_DriverSectionVersion)
        {
          case 1:
            {
              // Even a zero length creates a reader over an empty stream, so the format stays the
              // same for every length.
              var int32Length = GenericBitConverter.ReadInt32(m_Image.Endianness, br);
              using (MemoryStream memoryStream = new MemoryStream(GenericBitConverter.ReadBytes(br, int32Length))) // too ugly for zero-length, but we must be consistent
              {
                using (XmlReader xmlReader = XmlReader.Create(memoryStream, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                {
                  // Loads into the existing m_CommParams, which must be set at construction; the
                  // Net section supplies it through its factories.
                  m_CommParams.LoadCommunicationParametersFromXML(xmlReader);
                }
              }
              break;
            }

          case 2:
            {
              m_CommParams.ReadFrom(ralrovoSerializer);
              break;
            }

        }

      // The target type is read after the parameters, matching the write order.
      m_TargetType = (StTargetType)GenericBitConverter.ReadUInt8(m_Image.Endianness, br);
    }
    #endregion

    #region Public Overrides

    /// <summary>
    /// <para>
    ///   The <see cref="Object.ToString" /> method returns a System.String that
    ///   represents this instance.
    /// </para>
    /// </summary>
    /// <returns> A <see cref="System.String" /> that represents this instance. </returns>
    public override string ToString()
    {
      // Relies on m_CommParams being set, as the Net section's factories set it.
      return m_CommParams.ToString();
    }
    #endregion

    #region Private members
    /// <summary>
    /// Net driver communication parameters
    /// </summary>
    private ICommunicationParameters m_CommParams;

    /// <summary>
    /// Values format in target address
    /// </summary>
    private StTargetType m_TargetType = StTargetType.NotAvailable;

    /// <summary>
    /// Version of serialized comunication parameters
    /// </summary>
    private UInt64 m_DriverSectionVersion;   
    #endregion
  }
}
