/*
 * Selects whether SmaNet detection covers all devices or only newly added ones.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public enum SmaNetDetectionType
	{
		AllDevices,
		NewAddedDevices
	}
}
