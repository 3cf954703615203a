/*
 * Lists six commands whose implicit values run from 0 for Stop to 5 for Unload, so reordering the
 * members changes their stored numbers.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public enum ProjectStateCommand
    {
        Stop,
        ReloadDataAndStart,
        ReloadProperties,
        ReloadData,
        Start,
        Unload
    }
}
