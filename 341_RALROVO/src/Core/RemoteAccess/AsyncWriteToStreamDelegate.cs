/*
 * Callback signature that writes to a stream using caller-supplied state, returning nothing.
 */
namespace RALROVO.Core.RemoteAccess
{ 
    public delegate void AsyncWriteToStreamDelegate(System.IO.Stream stream, object userData);
}
