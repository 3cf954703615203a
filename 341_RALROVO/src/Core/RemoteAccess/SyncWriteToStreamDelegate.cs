/*
 * Callback signature that writes to a stream, with no extra state and no result.
 */
namespace RALROVO.Core.RemoteAccess
{
    public delegate void SyncWriteToStreamDelegate(System.IO.Stream stream);
}
