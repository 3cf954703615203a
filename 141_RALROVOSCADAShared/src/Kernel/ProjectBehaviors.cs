/*
 * Keeps one kernel's behaviors in a dictionary keyed by project ID and serializes them as a
 * "projectBehaviors" root that holds a kernelId attribute and a "behaviors" list. AddBehavior, the
 * indexer, Merge, CropToProject and SaveBehaviors lock on the dictionary itself, while ReadFrom
 * takes no lock. Cropping can leave a null entry, and a later Merge replaces it.
 */
#define SCADA_ST__LOCK_AT_SAVE

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;


namespace RALROVO.SCADA.Shared.Kernel
{
  [SerializationGuid("65F44DB8-466F-4887-9BD0-8D3ED6B43FE4")]
  public class ProjectBehaviors : IRalrovoSerializable
  {
    public const string ProjectBehaviorsFileXmlNamespace = "http://dev.vendor.example/scada/project-behaviors";
    private Dictionary<Guid, ProjectBehavior> m_Behaviors;
    private Guid m_KernelId;

    public ProjectBehaviors()
    {
      m_Behaviors = new Dictionary<Guid, ProjectBehavior>();
      m_KernelId = System.Guid.Empty;
    }

    public ProjectBehaviors(Guid kernelId)
    {
      m_Behaviors = new Dictionary<Guid, ProjectBehavior>();
      m_KernelId = kernelId;
    }

    /// <summary>
    /// Keyed by ProjectId. When that ID is already present, the new behavior is silently dropped,
    /// so the first one added wins.
    /// </summary>
    public void AddBehavior(ProjectBehavior behavior)
    {
      lock (m_Behaviors)
      {
        if (!m_Behaviors.ContainsKey(behavior.ProjectId))
        {
          m_Behaviors.Add(behavior.ProjectId, behavior);
        }
      }
    }

    /// <summary>
    /// Returns null both for an unknown project and for an ID that CropToProject mapped to null.
    /// </summary>
    public ProjectBehavior this[Guid projectGuid]
    {
      get
      {
        lock (m_Behaviors)
        {
          ProjectBehavior result;
          if (m_Behaviors.TryGetValue(projectGuid, out result))
          {
            return result;
          }
        }

        return null;
      }
    }

    /// <summary>
    /// Adds projects that only the other set knows. For shared ones it keeps the local entry unless
    /// that entry is Stop and the incoming one is LocalStart. Example: local Stop with incoming
    /// LocalStart becomes LocalStart, but local LocalStart with incoming Stop stays LocalStart. New
    /// entries reference the other set's ProjectBehavior instances.
    /// </summary>
    public void Merge(ProjectBehaviors otherBehaviors)
    {
      if (otherBehaviors == null)
      {
        return;
      }

      lock (m_Behaviors)
      {
        foreach (KeyValuePair<Guid, ProjectBehavior> proj in otherBehaviors.m_Behaviors)
        {
          ProjectBehavior pb;
          // A key mapped to null counts as absent, so the else branch overwrites it with the
          // incoming behavior.
          if (m_Behaviors.TryGetValue(proj.Key, out pb) && pb != null)
          {
            if (pb.StartupRunSettings.RunCommand == RALROVO.SCADA.Shared.Data.RunCommand.Stop)
            {
              if (proj.Value.StartupRunSettings.RunCommand == RALROVO.SCADA.Shared.Data.RunCommand.LocalStart)
              {
                pb.StartupRunSettings = proj.Value.StartupRunSettings;
              }
            }
          }
          else
          {
            m_Behaviors[proj.Key] = proj.Value;
          }
        }
      }
    }

    /// <summary>
    /// Leaves exactly one entry. If projectId was not present, TryGetValue sets pb to null and the
    /// ID is stored mapped to null.
    /// </summary>
    public void CropToProject(Guid projectId)
    {
      ProjectBehavior pb;
      lock (m_Behaviors)
      {
        m_Behaviors.TryGetValue(projectId, out pb);
        m_Behaviors.Clear();
        m_Behaviors.Add(projectId, pb);
      }
    }

    public byte[] SaveBehaviorsToBuffer()
    {
      return SaveBehaviors(true);
    }

    public void SaveBehaviors()
    {
      SaveBehaviors(false);
    }

    /// <summary>
    /// The lock spans serialization, so the locked methods cannot change the dictionary while it is
    /// being written. Only the buffer path returns bytes, and the other path throws
    /// NotSupportedException after serializing.
    /// </summary>
    private byte[] SaveBehaviors(bool saveToBuffer)
    {
      using (var stream = new MemoryStream())
      {
        var serializer = new RalrovoXmlSerializer(stream);
        lock (m_Behaviors)
        {
          serializer.WriteRoot(
            ProjectBehaviorsFileXmlNamespace,
            "projectBehaviors",
            this);

          byte[] buffer = stream.ToArray();
          if (saveToBuffer)
          {
            return buffer;
          }
        }

        throw new NotSupportedException("Saving behaviors is only supported to a buffer.");
      }
    }

    #region IRalrovoSerializable Member
    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }
    public string DefaultName { get { return "projectBehaviors"; } }
    public void ReadFrom(IReader reader)
    {
      Guid kernelId = reader.ReadValueAsAttribute<Guid>(
        ProjectBehaviorsFileXmlNamespace,
        "kernelId",
        System.Guid.Empty);

      m_KernelId = kernelId;
      if (m_KernelId == kernelId)
      {
        IList<ProjectBehavior> behaviors =
          reader.ReadListOfObjects<ProjectBehavior>(
            ProjectBehaviorsFileXmlNamespace,
            "behaviors",
            "behavior");

        if (behaviors != null)
        {
          foreach (ProjectBehavior behavior in behaviors)
          {
            // The dictionary is not cleared first, so an ID added before reading also counts as a
            // duplicate and aborts the read with ArgumentException.
            if (m_Behaviors.ContainsKey(behavior.ProjectId))
            {
              throw new ArgumentException(
                string.Format(
                  CultureInfo.InvariantCulture,
                  "Project with ID {0} is duplicated in the behavior configuration.",
                  behavior.ProjectId));
            }

            m_Behaviors.Add(behavior.ProjectId, behavior);
          }
        }
      }
      else
      {
        m_Behaviors = null; // need restart of the kernel
      }
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<Guid>(
        ProjectBehaviorsFileXmlNamespace,
        "kernelId",
        m_KernelId);

      writer.WriteListOfObjects<ProjectBehavior>(
        ProjectBehaviorsFileXmlNamespace,
        "behaviors",
        "behavior",
        m_Behaviors.Values);
    }
    #endregion IRalrovoSerializable Member
  }
}
