/*
 * Wraps a project's startup run command as a value type that serializes as a single runCommand
 * attribute in the project-behaviors XML namespace. After construction, ReadFrom is the only way
 * to change it.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Kernel
{
  [SerializationGuid("7D1063A5-1812-4759-B134-7F827F2F9691")]
  public struct RunSettings : IRalrovoSerializable
  {
    private RunCommand m_RunCommand;

    public RunCommand RunCommand
    {
      get
      {
        return m_RunCommand;
      }
    }

    public RunSettings(RunCommand runCommand)
    {
      m_RunCommand = runCommand;
    }
    
    #region IRalrovoSerializable Members

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }

    public string DefaultName
    {
      get { return "runSettings"; }
    }

    public void ReadFrom(IReader reader)
    {
      // A missing attribute reads as RunCommand.Stop, which is the value ProjectBehaviors.Merge
      // lets an incoming LocalStart override.
      m_RunCommand = reader.ReadValueAsAttribute(ProjectBehaviors.ProjectBehaviorsFileXmlNamespace, "runCommand", RunCommand.Stop);
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute(ProjectBehaviors.ProjectBehaviorsFileXmlNamespace, "runCommand", m_RunCommand);
    }

    #endregion

   
  }
}
