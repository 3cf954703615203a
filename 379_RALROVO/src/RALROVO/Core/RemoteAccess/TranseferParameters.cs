/*
 * Bundles raw bytes, a callback that writes to a stream, and caller data for a transfer.
 */
using System.IO;

namespace RALROVO.Core.RemoteAccess
{
    internal struct TranseferParameters
    {
        public byte[] RawData;
        public WriteToStreamDelegate Writer;
        public object UserData;

        public TranseferParameters(byte[] rawData, WriteToStreamDelegate writer, object userData)
        {
            RawData = rawData;
            Writer = writer;
            UserData = userData;
        }
    }

    /// <summary>
    /// The callback receives the target stream together with the user data it was bundled with.
    /// </summary>
    public delegate void WriteToStreamDelegate(Stream stream, object userData);
}
