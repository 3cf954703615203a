/*
 * Synchronous callback that writes to the given stream, with no user data.
 */
using System.IO;

namespace RALROVO.Core.RemoteAccess
{
    public delegate void SyncWriteToStreamDelegate(Stream stream);
}
