/*
 * Callback signature that reads from a stream, with no extra state and no result.
 */
namespace RALROVO.Core.RemoteAccess
{
    public delegate void SyncReadFromStreamDelegate(System.IO.Stream stream);
}
