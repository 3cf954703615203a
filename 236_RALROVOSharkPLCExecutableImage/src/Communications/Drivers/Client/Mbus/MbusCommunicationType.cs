/*
 * M-Bus communication types, stored as a byte and numbered from 0.
 */
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus
{
	public enum MbusCommunicationType : byte
	{
		VariableStructure,
		VariableStructureWithSelection,
		RequestSelection
	}
}
