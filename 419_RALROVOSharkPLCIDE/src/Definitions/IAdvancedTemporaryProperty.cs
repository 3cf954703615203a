/*
 * Internal contract for a temporary property that is released by calling Cleanup.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal interface IAdvancedTemporaryProperty
	{
		void Cleanup();
	}
}
