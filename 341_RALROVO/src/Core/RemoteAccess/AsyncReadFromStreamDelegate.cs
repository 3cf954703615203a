/*
 * Callback signature that reads from a stream using caller-supplied state and returns an object.
 */
namespace RALROVO.Core.RemoteAccess
{
    public delegate object AsyncReadFromStreamDelegate(System.IO.Stream stream, object userData);
}
