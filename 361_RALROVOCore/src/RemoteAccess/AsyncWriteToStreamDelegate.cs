/*
 * Write callback that gets a stream and user data and returns nothing.
 */
using System.IO;

namespace RALROVO.Core.RemoteAccess
{
    public delegate void AsyncWriteToStreamDelegate(Stream stream, object userData);
}
