using System;
using System.Linq;
using c = System.Collections.Generic;
using System.IO;
using RALROVO.Core.Persistence.Serialization;
using System.Xml;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.CodeDom;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
  /// <summary>
  /// The Net driver section.
  /// </summary>
  public class NetDriverSection : ClientDriverSection
  {
    #region Properties

    /// <summary>
    /// Gets or sets a flag determining a mode of sending of multiple updated values. 
    /// When not set, updates
    /// are sent over multiple messages if at least one updated value is an array. 
    /// There can only be one array value in one message.
    /// </summary>
    public bool DontDivideUpdaterList
    {
      get { return m_DontDivideUpdaterList; }
      set { m_DontDivideUpdaterList = value; }
    }

    /// <summary>
    /// The net driver guid.
    /// </summary>
    public Guid DriverGuid
    {
      get { return m_DriverGuid; }
    }

    /// <summary>
    /// The net driver parameters.
    /// </summary>
    public IDriverParameters DriverParameters
    {
      get { return m_DriverParameters; }
    }

    #endregion    

    #region Public members

    /// <summary>
    /// The constructor of the Net driver section.
    /// </summary>
    /// <param name="image">Parent image</param>
    /// <param name="commErrorVariableFqName">FQ name of the communication error variable</param>
    /// <param name="prioRefreshVariableFqName">FQ name of the priority refresh variable</param>
    /// <param name="sectionCustomDataLikeVersion">Pseudo Net driver version. It defines the way the driver parameters are stored</param>
    /// <param name="driverGuid">GUID of the net driver or Guid.Empty in case of the Real-Time Net driver</param>
    /// <param name="driverParams">Driver parameters or null in case of the Real-Time Net driver.</param>
    public NetDriverSection(
      SharkExecutableImage image, 
      string commErrorVariableFqName,
      string prioRefreshVariableFqName, 
      UInt64 sectionCustomDataLikeVersion, 
      Guid driverGuid, 
      IDriverParameters driverParams)
      : base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 0x2E4E4554u)
    {
      m_DriverGuid = driverGuid;
      m_DriverParameters = driverParams;
    }
    #endregion
    
    #region Protected or Private members

      
    /// <summary>
    /// Overridden from the ClientDriverSection - writes specific part of the section to the file.
    /// </summary>
    protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
    {
      NetRalrovoSerializer ralrovoSerializer = new NetRalrovoSerializer(bw, m_Image.Endianness);
      // The GUID comes first because the reader uses it to find the factories for the parameters
      // that follow.
      GenericBitConverter.WriteBytes(m_DriverGuid.ToByteArray(), bw);
      GenericBitConverter.WriteBool(m_Image.Endianness, m_DontDivideUpdaterList, bw);
      // Only versions 1 (length-prefixed XML) and 2 (driver serializer) write parameters; any
      // other version writes none, and reading uses the same split.
      switch (m_SectionCustomDataLikeVersion)
      {
        case 1:
          {
            // write the section's values into this array
            byte[] serializedData;
            using (MemoryStream memoryStream = new MemoryStream())
            {
              using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
              {
                if (m_DriverParameters != null) { m_DriverParameters.SaveToXML(xmlWriter); }
              }
              // With no parameters nothing is kept, not even the writer's byte-order mark, giving a
              // length of zero.
              serializedData = m_DriverParameters != null ? memoryStream.ToArray() : new byte[0];
            }
            // write the length of the array
            GenericBitConverter.WriteInt32(m_Image.Endianness, serializedData.Length, bw);
            // write the data
            GenericBitConverter.WriteBytes(serializedData, bw);
          }
          break;

        case 2: // driver params have their own serializer
          {
            // Version 2 assumes the parameters are set; there is no null check here.
            m_DriverParameters.WriteTo(ralrovoSerializer);
          }
          break;
      }

      // The common section content follows the driver-specific part, in the same order as
      // ReadContent.
      base.WriteContent(bw, uidMapper);
    }

    /// <summary>
    /// Content reading - overridden from the ClientDriverSection.
    /// </summary>
    public override void ReadContent(BinaryReader br, UInt32 sectionLength, bool strippedImage)
    {
      NetRalrovoSerializer ralrovoSerializer = new NetRalrovoSerializer(br, m_Image.Endianness);
      // A GUID takes exactly 16 bytes, matching ToByteArray in the writer.
      m_DriverGuid = new Guid(GenericBitConverter.ReadBytes(br, 16));
      m_DontDivideUpdaterList = GenericBitConverter.ReadBool(m_Image.Endianness, br);
      switch (m_SectionCustomDataLikeVersion)
      {
        case 1:
          {
            Int32 serializedDataLength = GenericBitConverter.ReadInt32(m_Image.Endianness, br);
            // A length of zero or less means no parameters were saved; m_DriverParameters keeps
            // its earlier value and the factories are not looked up.
            if (serializedDataLength > 0)
            {
              // read it to the memory stream
              using (MemoryStream memoryStream =
                      new MemoryStream(GenericBitConverter.ReadBytes(br, serializedDataLength)))
              {
                // now we need to load the XML
                var netDriverFactories = NetDriverRegister.GetNetDriverFactories(m_DriverGuid);
                m_DriverParameters = netDriverFactories.CreateEmptyDriverParams();
                if (m_DriverParameters != null)
                {
                  using (XmlReader xmlReader = XmlReader.Create(memoryStream, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                  {
                    m_DriverParameters.LoadFromXML(xmlReader);
                  }
                }
              }
            }
          }
          break;

        case 2:
          {   
            var netDriverFactories = NetDriverRegister.GetNetDriverFactories(m_DriverGuid);
            m_DriverParameters = netDriverFactories.CreateEmptyDriverParams();
            if (m_DriverParameters != null)
            {
              m_DriverParameters.ReadFrom(ralrovoSerializer);
            }
          }
          break;
      }

      base.ReadContent(br, sectionLength, strippedImage);
    }

    /// <summary>
    /// Overridden from the DriverSection.
    /// </summary>
    protected override GroupAddress CreateGroupAddressImplementation(SharkExecutableImage image)
    {
      return new NetGroupAddress(image);
    }

    /// <summary>
    /// Overridden from the DriverSection.
    /// </summary>
    protected override VariableAddress CreateVariableAddressImplementation(SharkExecutableImage image)
    {
      // Needs the driver registered under this section's GUID before any variable address is
      // created.
      var netDriverFactories = NetDriverRegister.GetNetDriverFactories(m_DriverGuid);
      return new NetVariableAddress(image, new FqNameAndOffset(), null, StTargetType.NotAvailable, netDriverFactories.CreateEmptyCommParams(), m_SectionCustomDataLikeVersion);
    }

    private Guid m_DriverGuid;
    private IDriverParameters m_DriverParameters;

    /// <summary>
    /// A flag determining a mode of sending of multiple updated values.
    /// </summary>
    private bool m_DontDivideUpdaterList = false;
    #endregion
  }
}
