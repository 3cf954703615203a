/*
 * Content-type mapper that makes WCF read every incoming body as raw, whatever its content type,
 * plus a helper giving the JSON response type.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;


namespace RALROVO.Domain2.Engine
{
    public class Ds2ContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Raw;
        }

        public static string GetDS2ResponseMessageFormat()
        {
            return "application/json";
        }
    }
}
