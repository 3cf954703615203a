using System;
using System.IO;
using System.ServiceModel;

namespace RALROVO.Core.RemoteAccess
{
    // The older WCF callers (server monitoring, alarm/SCADA web access) name no context: they
    // work on the current operation's context.
    public static partial class WebServerUtilities
    {
        public static void SetWebResponseMime(string mimetype) => SetWebResponseMime(OperationContext.Current, mimetype);

        public static Stream CreateWebRequestResultStream() => CreateWebRequestResultStream(OperationContext.Current);

        // Through the operation's web context, whose outgoing headers Mono's web host sends (the alarm server's
        // gzip downloads arrived without their Content-Encoding when set on the plain context's message property)
        public static Stream FinishWebRequestResultStream(Stream resultStream) => FinishWebRequestResultStream(System.ServiceModel.Web.WebOperationContext.Current, resultStream);

        public static Stream GetFileStream(string documentRootPath, string fileMappingRootPath) => GetFileStream(OperationContext.Current, documentRootPath, fileMappingRootPath);

        // The Db server's admin API (289) keeps the web context from before its awaits and finishes
        // the result through it: the same headers, set on that context's outgoing response.
        public static Stream FinishWebRequestResultStream(System.ServiceModel.Web.WebOperationContext context, Stream resultStream)
        {
            Stream result = resultStream;
            if (resultStream is System.IO.Compression.DeflateStream deflate)
            {
                context.OutgoingResponse.Headers.Add(ContentEncodingHeader, "deflate");
                result = deflate.BaseStream;
                deflate.Close();
            }
            else if (resultStream is System.IO.Compression.GZipStream gzip)
            {
                context.OutgoingResponse.Headers.Add(ContentEncodingHeader, "gzip");
                result = gzip.BaseStream;
                gzip.Close();
            }
            else if (!(resultStream is MemoryStream))
                throw new ArgumentNullException();
            context.OutgoingResponse.Headers.Add("RALROVO.contentLength", global::System.Xml.XmlConvert.ToString(result.Length));
            result.Position = 0;
            return result;
        }

    }
}
