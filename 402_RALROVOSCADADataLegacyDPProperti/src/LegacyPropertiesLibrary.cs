/*
 * Registers the two legacy data-point property descriptions, the addressing value and the user
 * script action, in a module library with a fixed identifier, and holds the XML namespace under
 * which both write and read their serialized content.
 */
using System;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Data.LegacyDPProperties.ValueProperties;
using RALROVO.SCADA.Data.LegacyDPProperties.ActionProperties;

namespace RALROVO.SCADA.Data.LegacyDPProperties
{
  public class LegacyPropertiesLibrary : ModuleLibrary<DPPropertyDescription>
  {
    public LegacyPropertiesLibrary()
      : base("Legacy properties library")
    {
      m_ModuleDescriptions.Add(new LegacyRcAddressingValuePropertyDescription());
      m_ModuleDescriptions.Add(new LegacyUserScriptActionPropertyDescription());
    }

    public override Guid LibraryGuid
    {
      get { return m_LibraryGuid; }
    }
    internal readonly static Guid m_LibraryGuid = new Guid("C79CA481-67C7-4E1F-AF34-C746D7CAE1F3");
    public const string LegacyPropertiesXmlNamespace = "http://dev.jalmedor.eu/scada/legacy-props";
  }
}
