/*
 * Power-of-two variable state values; Missing takes the int sign bit through unchecked.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
	public enum VariableFlags
	{
		CommError = 0x01,
		ManualMode = 0x02,
		Writable = 0x04,

		NotExists = 0x40000000,
		Missing = unchecked ((int)0x80000000)
	}
}
