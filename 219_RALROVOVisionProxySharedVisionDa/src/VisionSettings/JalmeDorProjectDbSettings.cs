/*
 * Pairs a project identifier with a TorsaRixSettings object and persists both through the
 * serialization reader and writer: the id as an attribute, the settings as a nested object.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisionSettings
{
  [SerializationGuid("65549F7E-F5CC-45C7-ADAE-879D3D8D7F33")]
  public class JalmeDorProjectDbSettings : IRalrovoSerializable
  {
    public string DefaultName => "jalmeDorProjectDbSettings";
    /// <summary>
    /// The type id is looked up from the SerializationGuid attribute on the runtime type, not on
    /// this declared class.
    /// </summary>
    public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

    private Guid m_ProjectId;
    private TorsaRixSettings m_DbSettings;

    public Guid ProjectId
    {
      get { return m_ProjectId; }
      set { m_ProjectId = value; }
    }

    public TorsaRixSettings DbSettings
    {
      get { return m_DbSettings; }
      set { m_DbSettings = value; }
    }

    public void ReadFrom(IReader reader)
    {
      // A missing projectId attribute reads as Guid.Empty.
      m_ProjectId = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "projectId", Guid.Empty);
      m_DbSettings = reader.ReadObject<TorsaRixSettings>("http://dev.vendor.example/vision-proxy", "dbSettings");
    }
    public void WriteTo(IWriter writer)
    {
      // Without settings nothing is written, not even the project id, so reading that output back
      // yields Guid.Empty for ProjectId.
      if (m_DbSettings == null) return;

      writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "projectId", m_ProjectId);
      writer.WriteObject("http://dev.vendor.example/vision-proxy", "dbSettings", m_DbSettings);
    }
  }
}
