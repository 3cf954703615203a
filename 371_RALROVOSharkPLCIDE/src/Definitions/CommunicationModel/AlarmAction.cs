/*
 * Pairs an alarm command with the alarm image definition it applies to. The constructor sets both
 * values, and the setters let either one be replaced later. Neither the constructor nor the
 * setters check their input, so null values are stored unchanged.
 */
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Misc;
using RALROVO.SharkPLC.IDE.Definitions.SourceModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Behavior;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
  internal class AlarmAction
  {
    // Fields
    private AlarmCommand m_Command;
    /// <summary>
    /// Holds the definition taken from the parsed image that the command targets.
    /// </summary>
    private AlarmImageDefinition m_Definition;

    // Constructors
    public AlarmAction(AlarmCommand command, AlarmImageDefinition definition)
    {
			this.m_Command = command;
			this.m_Definition = definition;
    }

		// Properties
		public AlarmCommand Command {
			get { return this.m_Command; }
			set { this.m_Command = value; }
		}

		public AlarmImageDefinition Definition {
			get { return this.m_Definition; }
			set { this.m_Definition = value; }
		}
  }
}
