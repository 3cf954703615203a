/*
 * Holds the per-project database settings as a list and persists it as one dbSettingsGroup list of
 * item entries in the vision-proxy namespace.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisionSettings
{
  [SerializationGuid("25837D7D-E10B-49BB-AD36-E0DDDF8BF176")]
  public class TorsaRixSettingsGroup : IRalrovoSerializable
  {
    public string DefaultName => "torsaRixSettingsGroup";
    public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

    private List<JalmeDorProjectDbSettings> m_ProjectsDbSettings;

    public List<JalmeDorProjectDbSettings> ProjectsDbSettings
    {
      get { return m_ProjectsDbSettings; }
      set { m_ProjectsDbSettings = value; }
    }

    public void ReadFrom(IReader reader)
    {
      var projectsDbSettings = reader.ReadListOfObjects<JalmeDorProjectDbSettings>("http://dev.vendor.example/vision-proxy", "dbSettingsGroup", "item", null);

      // The entries are copied into a fresh List, so the field never shares the collection the
      // reader returned.
      m_ProjectsDbSettings = new List<JalmeDorProjectDbSettings>(projectsDbSettings);
    }
    public void WriteTo(IWriter writer)
    {
      // A null list writes nothing at all, whereas an empty list still goes through
      // WriteListOfObjects.
      if (m_ProjectsDbSettings == null) return;

      writer.WriteListOfObjects<JalmeDorProjectDbSettings>("http://dev.vendor.example/vision-proxy", "dbSettingsGroup", "item", m_ProjectsDbSettings);
    }
  }
}
