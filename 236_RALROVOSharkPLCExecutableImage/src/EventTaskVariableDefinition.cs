/*
 * Pairs a variable's fully qualified name with the condition that fires its event.
 */
using RALROVO.Core.Platforms;
using System.Buffers.Binary;

namespace RALROVO.SharkPLC.ExecutableImage
{
	public struct EventTaskVariableDefinition
	{
		public string FqName;
		public EventTaskTriggerCondition TriggerCondition;
	}
}
