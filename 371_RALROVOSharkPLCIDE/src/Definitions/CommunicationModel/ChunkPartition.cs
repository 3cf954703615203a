/*
 * Carries one partition of read data: its variable section, its value, the time it was taken, and
 * integer flags. All of these are public mutable fields that the constructor sets without any
 * checks.
 */
using System;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Misc;
using RALROVO.SharkPLC.IDE.Definitions.SourceModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
  public class ChunkPartition
  {
    // Fields
    public VariableSection Section;
    public Value Value;
    public DateTime Timestamp;
    /// <summary>
    /// Raw flag bits are stored unchanged. This type does not interpret them.
    /// </summary>
    public int Flags;

    // Constructors
    public ChunkPartition(VariableSection section, Value value, DateTime timestamp, int flags)
    {
      this.Section = section;
      this.Value = value;
      this.Timestamp = timestamp;
      this.Flags = flags;
    }
  }
}
