/*
 * Identifies a read request by its variable section and thread id. Because the equality override
 * and hash code both use only these two values, instances can serve as keys in hashed collections.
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
using RALROVO.SharkPLC.IDE.DebugEngine.CommunicationLayer.Channels;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
  internal class ReadChunk
  {
    // Fields
    public VariableSection Section;
    public int ThreadId;

    // Constructors
    public ReadChunk(VariableSection section, int threadId)
    {
			this.Section = section;
			this.ThreadId = threadId;
    }

		// Public methods

		public override bool Equals(object obj)
		{
			if (obj is ReadChunk) {
				ReadChunk RC = obj as ReadChunk;
				// Sections are compared with ==, and thread ids must match as well.
				return RC.Section == this.Section && RC.ThreadId == this.ThreadId;
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// XOR of the section's hash and the thread id. This stays consistent with Equals
			// because equal chunks produce equal hashes.
			return this.Section.GetHashCode() ^ this.ThreadId;
		}
	}
}
