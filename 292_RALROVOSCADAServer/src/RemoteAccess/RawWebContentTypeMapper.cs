/*
 * Makes WCF web endpoints read every incoming message body as raw bytes by returning Raw for any
 * content type, ignoring the value passed.
 */
using System.ServiceModel.Channels;

namespace RALROVO.SCADA.Server.RemoteAccess
{
    //http://msdn.microsoft.com/en-us/library/ee763420.aspx
    public class RawWebContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Raw;
        }
    }
}
