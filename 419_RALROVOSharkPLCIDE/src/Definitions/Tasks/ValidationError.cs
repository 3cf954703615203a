/*
 * Validation outcomes; NoError is zero, so the default value means no error.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public enum ValidationError
	{
		NoError = 0,
		Missing = 1,
		Changed = 2,
		IncompatibleType = 3,
		SizeTooSmall = 4,
		SizeTooLarge = 5,
		MissingField = 6,
	}
}
