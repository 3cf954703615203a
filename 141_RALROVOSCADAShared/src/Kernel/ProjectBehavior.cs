/*
 * Pairs a project ID with the run settings that project starts with, and persists both in the
 * project-behaviors namespace: the ID as a "projId" attribute and the settings as a nested
 * "startupRun" object. ProjectBehaviors keys its dictionary by ProjectId, which has no setter, so
 * only ReadFrom replaces it.
 */
#define SCADA_ST__LOCK_AT_SAVE

using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.Kernel
{
  [SerializationGuid("ECD1603D-8FE2-44dd-9D28-7BA76B8088AF")]
  public class ProjectBehavior : IRalrovoSerializable
  {
    private Guid m_ProjectId;
    private RunSettings m_StartupRunSettings;

    public ProjectBehavior()
    {

    }

    public ProjectBehavior(Guid projectId, RunSettings startupRunSettings)
    {
      m_ProjectId = projectId;
      m_StartupRunSettings = startupRunSettings;
    }

    public Guid ProjectId { get { return m_ProjectId; } }
    public RunSettings StartupRunSettings
    {
      get { return m_StartupRunSettings; }
      // Settable because ProjectBehaviors.Merge overwrites the startup settings of a stored
      // behavior in place. RunSettings is a struct, so the whole value is copied.
      set { m_StartupRunSettings = value; }
    }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }
    public string DefaultName { get { return "projectBehavior"; } }
    public void ReadFrom(IReader reader)
    {
      m_ProjectId =
        reader.ReadValueAsAttribute<Guid>(
        ProjectBehaviors.ProjectBehaviorsFileXmlNamespace,
        "projId",
        System.Guid.Empty);

      m_StartupRunSettings =
        reader.ReadObject<RunSettings>(ProjectBehaviors.ProjectBehaviorsFileXmlNamespace, "startupRun");
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<Guid>(
        ProjectBehaviors.ProjectBehaviorsFileXmlNamespace,
        "projId",
        m_ProjectId);

      writer.WriteObject(
        ProjectBehaviors.ProjectBehaviorsFileXmlNamespace,
        "startupRun",
        m_StartupRunSettings);
    }
  }
}
