/*
 * Stores, for each project GUID, the run command to apply at startup, and serializes the whole set
 * together with a kernel id under one XML namespace. ProjectBehavior pairs a project id with its
 * RunSettings. ProjectBehaviors keeps these in a dictionary, locking on that dictionary for
 * adding, lookup, merging and saving. Merging lets a local start from another set override a
 * stopped project but never replaces a start with a stop, and reading rejects a project id that
 * appears twice.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.License;
using RALROVO.SCADA.Shared.Data;
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Persistence.Xml;
using System.Globalization;

namespace RALROVO.SCADA.Shared.Kernel
{
  [SerializationGuid("ECD1603D-8FE2-44dd-9D28-7BA76B8088AF")]
  public class ProjectBehavior: IRalrovoSerializable
  {
    protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    private Guid m_ProjectId;

    private RunSettings m_StartupRunSettings;

    public Guid ProjectId
    {
      get { return m_ProjectId; }
    }
  
    public RunSettings StartupRunSettings
    {
      get { return m_StartupRunSettings; }
      set { m_StartupRunSettings = value; }
    }

    public ProjectBehavior()
    {
    }

    public ProjectBehavior(Guid projectId, RunSettings startupRunSettings)
    {
      m_ProjectId = projectId;
      m_StartupRunSettings = startupRunSettings;
    }

    #region IRalrovoSerializable Members

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }

    public string DefaultName
    {
      get { return "projectBehavior"; }
    }

    public void ReadFrom(IReader reader)
    {
      // Without the attribute, the project id reads as Guid.Empty.
      m_ProjectId = reader.ReadValueAsAttribute<Guid>(ProjectBehaviors.ProjectBehaviorsFileXmlNamespace, "projId", Guid.Empty);
      m_StartupRunSettings = reader.ReadObject<RunSettings>(ProjectBehaviors.ProjectBehaviorsFileXmlNamespace, "startupRun");
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute(ProjectBehaviors.ProjectBehaviorsFileXmlNamespace, "projId", m_ProjectId);
      writer.WriteObject(ProjectBehaviors.ProjectBehaviorsFileXmlNamespace, "startupRun", m_StartupRunSettings);
    }

    #endregion
  }

  [SerializationGuid("65F44DB8-466F-4887-9BD0-8D3ED6B43FE4")]
  public class ProjectBehaviors: IRalrovoSerializable
  {
    protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    public const string ProjectBehaviorsFileXmlNamespace = "http://dev.jalmedor.eu/scada/project-behaviors";
    /// <summary>
    /// Keyed by ProjectId, with one behavior object per key; after Merge, the same object can also
    /// be held by another set.
    /// </summary>
    private Dictionary<Guid, ProjectBehavior> m_Behaviors;
    private Guid m_KernelId;

    public ProjectBehaviors()
    {
      m_Behaviors = new Dictionary<Guid, ProjectBehavior>();
      m_KernelId = Guid.Empty;
    }

    public ProjectBehaviors(Guid kernelId)
    {
      m_Behaviors = new Dictionary<Guid, ProjectBehavior>();
      m_KernelId = kernelId;
    }

    /// <summary>
    /// The first behavior for a project wins; later ones with the same id are ignored without
    /// notice.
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
    /// Returns null instead of throwing when the project is unknown.
    /// </summary>
    public ProjectBehavior this[Guid projectGuid]
    {
      get
      {
        lock (m_Behaviors)
        {
          ProjectBehavior result;
          if(m_Behaviors.TryGetValue(projectGuid, out result))
          {
            return result;
          }
          else
          {
            return null;
          }
        }
      }
    }

    /// <summary>
    /// Only this set's dictionary is locked; otherBehaviors is enumerated without taking its lock.
    /// Projects new to this set are added by reference. For a known project the entry changes only
    /// from Stop to LocalStart: an existing Stop meeting an incoming LocalStart takes the incoming
    /// settings, and every other pair keeps the existing ones.
    /// </summary>
    public void Merge(ProjectBehaviors otherBehaviors)
    {
      if(otherBehaviors == null)
        return;
      lock (m_Behaviors)
      {
        foreach (KeyValuePair<Guid, ProjectBehavior> item in otherBehaviors.m_Behaviors)
        {
          ProjectBehavior existingBehavior;
          if(m_Behaviors.TryGetValue(item.Key, out existingBehavior))
          {
            if(existingBehavior.StartupRunSettings.RunCommand == RunCommand.Stop)
            {
              if(item.Value.StartupRunSettings.RunCommand == RunCommand.LocalStart)
              {
                // existingBehavior is the object stored in the dictionary, so this assignment
                // updates the entry in place; RunSettings is a struct and is copied.
                existingBehavior.StartupRunSettings = item.Value.StartupRunSettings;
              }
            }
          }
          else
          {
            m_Behaviors.Add(item.Key, item.Value);
          }
        }
      }
    }

    /// <summary>
    /// Leaves exactly one entry keyed by projectId, holding whatever TryGetValue found for it.
    /// </summary>
    public void CropToProject(Guid projectId)
    {
      ProjectBehavior projBehaviour;
      m_Behaviors.TryGetValue(projectId, out projBehaviour);
      m_Behaviors.Clear();
      m_Behaviors.Add(projectId, projBehaviour);
    }


    /// <summary>
    /// Serializes this set as a projectBehaviors root element into memory and returns the bytes.
    /// </summary>
    public byte[] SaveBehaviorsToBuffer()
    {
      return SaveBehaviors(true);
    }

    public void SaveBehaviors()
    {
      SaveBehaviors(false);
    }

    private byte[] SaveBehaviors(bool saveToBuffer)
    {
      using(MemoryStream behMs = new MemoryStream())
      {
        RalrovoXmlSerializer behaviorSerializer = new RalrovoXmlSerializer(behMs, null);
        lock(m_Behaviors)
        {
          // Writing under the lock keeps the dictionary from changing while WriteTo enumerates it.
          behaviorSerializer.WriteRoot(ProjectBehaviorsFileXmlNamespace, "projectBehaviors", this);
          byte[] resultSerialized = behMs.ToArray();
          if(saveToBuffer)
          {
            return resultSerialized;
          }
          else
          {
            throw new System.NotImplementedException();
          }
        }
      }
    }

    #region IRalrovoSerializable Members

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }

    public string DefaultName
    {
      get { return "projectBehaviors"; }
    }

    /// <summary>
    /// Entries are added to whatever the dictionary already holds. A project id that is already
    /// present, whether from this file or from earlier, throws an ArgumentException naming that id.
    /// </summary>
    public void ReadFrom(IReader reader)
    {
      var kernelId = reader.ReadValueAsAttribute<Guid>(ProjectBehaviorsFileXmlNamespace, "kernelId", Guid.Empty);
      m_KernelId = kernelId;
      if(m_KernelId == kernelId)
      {
        var projectBehaviorsList = reader.ReadListOfObjects<ProjectBehavior>(ProjectBehaviorsFileXmlNamespace, "behaviors", "behavior");

        if(projectBehaviorsList != null)
        {
          foreach (ProjectBehavior prjBehav in projectBehaviorsList)
          {
            if(m_Behaviors.ContainsKey(prjBehav.ProjectId))
            {
              throw new ArgumentException(
                string.Format(CultureInfo.InvariantCulture, "Project with ID {0} is duplicated in the behavior configuration.", prjBehav.ProjectId));
            }
            else
            {
              m_Behaviors.Add(prjBehav.ProjectId, prjBehav);
            }
          }
        }
      }
      else
      {
        m_Behaviors = null;
      }
    }

    /// <summary>
    /// Mirrors ReadFrom: the kernel id attribute is written first, then the behaviors in dictionary
    /// enumeration order.
    /// </summary>
    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute(ProjectBehaviorsFileXmlNamespace, "kernelId", m_KernelId); 
      writer.WriteListOfObjects(ProjectBehaviorsFileXmlNamespace, "behaviors", "behavior", m_Behaviors.Values);
    }

    #endregion
  }
}
