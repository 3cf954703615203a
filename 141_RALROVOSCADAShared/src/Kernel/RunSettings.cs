/*
 * Wraps the single RunCommand a project starts with and serializes it as a "runCommand" attribute
 * in the project-behaviors namespace, the same namespace its owner ProjectBehavior writes in.
 */
#define SCADA_ST__LOCK_AT_SAVE

using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Kernel
{
  [SerializationGuid("7D1063A5-1812-4759-B134-7F827F2F9691")]
  public struct RunSettings : IRalrovoSerializable
  {
    /// <summary>
    /// RunCommand can be set only here or by ReadFrom, because the struct has no other setter.
    /// </summary>
    public RunSettings(RunCommand runCommand)
    {
      m_RunCommand = runCommand;
    }

    private RunCommand m_RunCommand;
    public RunCommand RunCommand { get { return m_RunCommand; } }


    #region IRalrovoSerializable Member
    public System.Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }
    public string DefaultName { get { return "runSettings"; } }
    public void ReadFrom(IReader reader)
    {
      // A missing attribute reads as RunCommand.Stop, the fallback argument passed here.
      m_RunCommand =
        reader.ReadValueAsAttribute<RunCommand>(
          RALROVO.SCADA.Shared.Kernel.ProjectBehaviors.ProjectBehaviorsFileXmlNamespace,
          "runCommand",
          RunCommand.Stop);
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<RunCommand>(
        RALROVO.SCADA.Shared.Kernel.ProjectBehaviors.ProjectBehaviorsFileXmlNamespace,
        "runCommand",
        m_RunCommand);
    }
    #endregion IRalrovoSerializable Member
  }
}
