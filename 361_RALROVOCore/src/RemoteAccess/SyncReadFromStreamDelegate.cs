/*
 * Synchronous callback that reads from the given stream, with no user data.
 */
using System.IO;

namespace RALROVO.Core.RemoteAccess
{
    public delegate void SyncReadFromStreamDelegate(Stream stream);
}
