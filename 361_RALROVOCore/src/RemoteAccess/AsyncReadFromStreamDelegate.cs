/*
 * Read callback that gets a stream and user data and returns an object.
 */
using System.IO;

namespace RALROVO.Core.RemoteAccess
{
    public delegate object AsyncReadFromStreamDelegate(Stream stream, object userData);
}
