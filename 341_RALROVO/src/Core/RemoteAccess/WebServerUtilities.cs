using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Web;

namespace RALROVO.Core.RemoteAccess
{
    /// <summary>
    /// Static helpers that read the incoming request and shape the outgoing response for the
    /// current WCF operation; every method taking an OperationContext expects a non-null one.
    /// </summary>
    public static class WebServerUtilities
    {
        public const string FileTransferExceptionHeader = "RALROVO.exception";
        public const string ContentEncodingHeader = "Content-Encoding";
        public const string AcceptEncodingHeader = "Accept-Encoding";
        public const string CacheControlHeader = "Cache-Control";
        public const string LastModifiedHeader = "Last-Modified";
        public const string IfModifiedSinceHeader = "If-Modified-Since";
        /// <summary>
        /// Browsers may reuse a response for 600 seconds without asking, then serve the stale copy
        /// for up to 259200 seconds (three days) while revalidating in the background.
        /// </summary>
        public const string CacheControlHeaderValue = "private, no-transform, max-age=600, stale-while-revalidate=259200";
        /// <summary>
        /// Lookup ignores case, so ".PNG" and ".png" map to the same content type.
        /// </summary>
        private static readonly Dictionary<string, string> m_ContentTypeByFileExtension =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {".htm", "text/html" },
                {".html", "text/html" },
                {".png", "image/png" },
                {".jpg", "image/jpeg"},  // tady je ještě jeden seznam https://stackoverflow.com/questions/23714383/what-are-all-the-possible-values-for-http-content-type-header
                {".txt", "text/plain" },
                {".xml", "text/xml" },
                {".js" , "text/javascript"},
                {".css", "text/css" },
                {".svg", "image/svg+xml" },
				// seznam "content types": https://technet.microsoft.com/en-us/library/cc725608%28v=office.15%29.aspx?f=255&MSPPError=-2147217396
                {".xap", "application/x-silverlight-app" }  // tohle je soubor Silverlight aplikace
            };

        /// <summary>
        /// Built lazily on first call to IsFileCompressibleByFileExt and never changed afterwards.
        /// </summary>
        private static HashSet<string> m_UncompressibleFileExtensions;

        /// <summary>
        /// Tries to guess content type based on passed in file name (or extension).
        /// </summary>
        /// <param name="fileName">All we need to try to guess the content type is (the end of) the file's extension.</param>
        /// <returns>Content type as a string. If not found in known content types, returns "application/octet-stream" value - see: http://www.iana.org/assignments/media-types/index.html</returns>
        /// <remarks>Prostě hodíš jí normální jméno souboru</remarks>
        public static string GetContentTypeByFileName(string fileName)
        {
            // Path.GetExtension keeps the leading dot, which is the form the table keys use; a
            // name without an extension gives an empty string and falls through to the default
            // type.
            return GetContentTypeByFileExt(Path.GetExtension(fileName));
        }

        /// <summary>
        /// Tries to guess content type based on passed in file extension.
        /// </summary>
        /// <param name="fileExt">Include the "." in the extension. For example: ".png", not "png"</param>
        /// <returns>Content type as a string. If not found in known content types, returns "application/octet-stream" value - see: http://www.iana.org/assignments/media-types/index.html</returns>
        public static string GetContentTypeByFileExt(string fileExt)
        {
            if (fileExt != null && m_ContentTypeByFileExtension.TryGetValue(fileExt, out var ct))
            {
                return ct;
            }

            // Generic binary type for null, empty or unknown extensions.
            return "application/octet-stream";
        }

        /// <summary>
        /// Compression is a bad idea when dealing with already compressed formats. Know which extensions cause this issue.
        /// </summary>
        public static bool IsFileCompressibleByFileExt(string fileExt)
        {
            if (fileExt == null)
            {
                // A missing extension is treated as not compressible rather than guessed at.
                return false;
            }

            // Two threads arriving here together may each build a set; both hold the same entries,
            // so either result gives the same answer.
            if (m_UncompressibleFileExtensions == null)
            {
                m_UncompressibleFileExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                m_UncompressibleFileExtensions.Add(".jpg");
                m_UncompressibleFileExtensions.Add(".jpeg");
                m_UncompressibleFileExtensions.Add(".png");
                m_UncompressibleFileExtensions.Add(".bmp");
                m_UncompressibleFileExtensions.Add(".gif");
                m_UncompressibleFileExtensions.Add(".ico");
                m_UncompressibleFileExtensions.Add(".mp3");
                m_UncompressibleFileExtensions.Add(".wav");
                m_UncompressibleFileExtensions.Add(".zip");
                m_UncompressibleFileExtensions.Add(".rar");
            }

            // Anything not on the list, including unknown extensions, counts as compressible.
            return !m_UncompressibleFileExtensions.Contains(fileExt);
        }

        public static HttpResponseMessageProperty GetHttpResponseMessageProperty(OperationContext context)
        {
            // Reuses the property if an earlier call already attached one, so headers and status
            // set by different helpers end up on one response.
            HttpResponseMessageProperty pr = context.OutgoingMessageProperties.ContainsKey(HttpResponseMessageProperty.Name) ? (HttpResponseMessageProperty) context.OutgoingMessageProperties[HttpResponseMessageProperty.Name] : null;
            if (pr == null)
            {
                pr = new HttpResponseMessageProperty();
                context.OutgoingMessageProperties.Add(HttpResponseMessageProperty.Name, pr);
            }

            return pr;
        }

        public static Stream XmlStringToStream(OperationContext context, string xmlString)
        {
            HttpResponseMessageProperty httpResponseMessageProperty = GetHttpResponseMessageProperty(context);
            // Headers.Add appends, so calling this after another Content-Type was set leaves two
            // values on the header.
            httpResponseMessageProperty.Headers.Add(HttpResponseHeader.ContentType, "text/xml");
            return new MemoryStream(Encoding.UTF8.GetBytes(xmlString));
        }

        /// <summary>
        /// Nastaví odpovědi MIME-Type
        /// </summary>
        public static void SetWebResponseMime(OperationContext context, string mimetype)
        {
            HttpResponseMessageProperty httpResponseMessageProperty = GetHttpResponseMessageProperty(context);
            httpResponseMessageProperty.Headers.Add(HttpResponseHeader.ContentType, mimetype);
        }

        public static string ConvertToSafeBase64(string text)
        {
            // Plain Base64 of the UTF-8 bytes, so text of any script can travel in an ASCII-only
            // header; "é" becomes "w6k=".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string ConvertFromSafeBase64(string safeBase64Text)
        {
            // Throws FormatException when the input is not valid Base64.
            return Encoding.UTF8.GetString(Convert.FromBase64String(safeBase64Text));
        }

        public static string GetHeaderFromBase64(OperationContext context, string header)
        {
            string base64Header = GetHeader(context, header);
            // A missing header gives null rather than an exception.
            return base64Header == null ? null : ConvertFromSafeBase64(base64Header);
        }

        public static string GetHeader(OperationContext context, string header)
        {
            HttpRequestMessageProperty pr = context.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name) ? (HttpRequestMessageProperty) context.IncomingMessageProperties[HttpRequestMessageProperty.Name] : null;
            // Null when the message carries no HTTP request property or the header is absent.
            return pr?.Headers[header];
        }

        public static string GetHeader(OperationContext context, HttpRequestHeader header)
        {
            HttpRequestMessageProperty pr = context.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name) ? (HttpRequestMessageProperty)context.IncomingMessageProperties[HttpRequestMessageProperty.Name] : null;
            return pr?.Headers[header];
        }

        [Obsolete("Pouzivame chybove kody")]
        public static Stream SerializeExceptionAndSetHeader(OperationContext context, Exception exc)
        {
            HttpResponseMessageProperty httpResponseMessageProperty = GetHttpResponseMessageProperty(context);
            httpResponseMessageProperty.Headers.Add(FileTransferExceptionHeader, "true");
            return SerializeExceptionAndSetHeader(exc);
        }

        [Obsolete("Pouzivame chybove kody")]
        private static Stream SerializeExceptionAndSetHeader(Exception exc)
        {
            if (exc == null)
            {
                return null;
            }
            // The initial capacity of 100 is only a starting size; the stream grows as the message
            // is written.
            MemoryStream memoryStream = new MemoryStream(100);
            byte[] messageBytes = Encoding.UTF8.GetBytes(exc.Message ?? string.Empty);
            memoryStream.Write(messageBytes, 0, messageBytes.Length);
            // Rewound so the caller can send the stream from its start.
            memoryStream.Position = 0L;
            return memoryStream;
        }

        public static void DeserializeExceptionAndThrow(Stream stream)
        {
            string message = null;
            if (stream != null)
            {
                // The last argument leaves the stream open, so the caller still owns and disposes
                // it.
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
                {
                    message = reader.ReadToEnd();
                }
            }

            // This method never returns normally; it throws either the transmitted message or an
            // ArgumentException for a null or empty stream.
            if (!string.IsNullOrEmpty(message))
            {
                throw new Exception(message);
            }

            throw new ArgumentException("No exception in the stream.");
        }

        public static Stream CreateWebRequestResultStream(OperationContext context)
        {
            return CreateWebRequestResultStream(context, true);
        }

        public static Stream CreateWebRequestResultStream(OperationContext context, bool allowCompression)
        {
            string acceptEncoding = null;
            HttpRequestMessageProperty httpRequestMessageProperty = context.IncomingMessageProperties.ContainsKey(
                HttpRequestMessageProperty.Name)
                ? (HttpRequestMessageProperty) context.IncomingMessageProperties[
                    HttpRequestMessageProperty.Name]
                : null;
            // With compression off, Accept-Encoding is ignored and the result stream stays
            // uncompressed.
            if (allowCompression)
            {
                // Browsers (Chrome, FireFox) will do `Accept-Encoding: gzip..` request, but IE will do `Accept-Encoding: identity`, which is probably meaning no compression requested!
                if (!string.IsNullOrEmpty(httpRequestMessageProperty?.Headers[AcceptEncodingHeader]))
                {
                    acceptEncoding = httpRequestMessageProperty.Headers[AcceptEncodingHeader];
                }
            }

            // The Content-Encoding response header is not set here, so the caller must set it to
            // match the encoding chosen.
            return CreateWebRequestResultStream(acceptEncoding, allowCompression);
        }

        private static Stream CreateWebRequestResultStream(string acceptEncoding, bool allowCompression)
        {
            Stream stream = new MemoryStream();
            TransferCompression compression = TransferCompression.None;
            // Deflate is checked first, so "gzip, deflate" picks deflate; the match is a
            // case-sensitive substring test, and a value such as "identity" picks neither.
            if (acceptEncoding != null && acceptEncoding.Contains("deflate"))
            {
                compression = TransferCompression.Deflate;
            }
            else if (acceptEncoding != null && acceptEncoding.Contains("gzip"))
            {
                compression = TransferCompression.GZip;
            }
            // leaveOpen is true, so disposing the compressing wrapper flushes its last block but
            // keeps the MemoryStream readable for the caller.
            return CreatePossiblyCompressedStream(stream, compression, CompressionMode.Compress, true);
        }

        private static Stream DecompressStream(string encoding, Stream stream)
        {
            TransferCompression compression;
            // Only the exact lowercase strings "deflate" and "gzip" are recognised; any other
            // value returns the stream unchanged.
            switch (encoding)
            {
                case "deflate":
                    compression = TransferCompression.Deflate;
                    break;
                case "gzip":
                    compression = TransferCompression.GZip;
                    break;
                default:
                    compression = TransferCompression.None;
                    break;
            }
            // leaveOpen is false, so disposing the returned stream also disposes the source
            // stream.
            return CreatePossiblyCompressedStream(stream, compression, CompressionMode.Decompress, false);
        }

        /// <summary>
        /// With TransferCompression.None the base stream itself is returned, so disposing the
        /// result then disposes the base stream whatever leaveOpen says.
        /// </summary>
        internal static Stream CreatePossiblyCompressedStream(Stream baseStream, TransferCompression compression, CompressionMode mode, bool leaveOpen)
        {
            switch (compression)
            {
                case TransferCompression.GZip:
                    return new GZipStream(baseStream, mode, leaveOpen);
                case TransferCompression.Deflate:
                    return new DeflateStream(baseStream, mode, leaveOpen);
                default:
                    return baseStream;
            }
        }

        /// <summary>
        /// Allows a service method to make a decision whether to process a heavy data transfer or let the browser's cache handle the data (which means no service call for the data transfer is needed)
        /// </summary>
        /// <param name="context">Current web request operation context</param>
        /// <param name="resourceLastModifiedTime">Last modification time for requested resource. If provided, and HTTP 304 (ResourceNotModified) statusCode is sent to the client, the caller should not process the current web request further, because in isn't needed</param>
        /// <returns>Returns true if the resource is valid and caller should not transfer the heavy data over the network</returns>
        /// <remarks>Pokud je vrácena hodnota true, je již to v hlavičce nastaveno tak, aby prohlížeč následující odpověď nepočítal a rovnou zobrazil</remarks>
        public static bool TryProcessCachedResource(OperationContext context, DateTime? resourceLastModifiedTime)
        {
            DateTime ifModifiedSinceDateTime;
            HttpRequestMessageProperty httpRequestMessageProperty = context.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name) ? (HttpRequestMessageProperty)context.IncomingMessageProperties[HttpRequestMessageProperty.Name] : null;
            HttpResponseMessageProperty httpResponseMessageProperty = GetHttpResponseMessageProperty(context);
            // Cache-Control is added on every call, whether or not a 304 follows.
            httpResponseMessageProperty.Headers.Add(CacheControlHeader, CacheControlHeaderValue);
            if (resourceLastModifiedTime.HasValue)
            {
                // Http header "last-modified" format: Thu, 05 Apr 2012 19:41:58 GMT, resourceLastModifiedTime is usualy in local time, especially when reading from file system.
                httpResponseMessageProperty.Headers.Add(LastModifiedHeader, resourceLastModifiedTime.Value.ToUniversalTime().ToString("R"));
                // A missing or unparsable If-Modified-Since header simply means the full content
                // is sent.
                if (httpRequestMessageProperty?.Headers != null && DateTime.TryParse(httpRequestMessageProperty.Headers[IfModifiedSinceHeader], out ifModifiedSinceDateTime))
                {
                    // The HTTP date carries whole seconds only, so the file time's sub-second part
                    // is dropped in the header; comparing within one second lets 19:41:58.700
                    // match a header of 19:41:58.
                    if (Math.Abs(ifModifiedSinceDateTime.ToUniversalTime().Ticks - resourceLastModifiedTime.Value.ToUniversalTime().Ticks) < TimeSpan.TicksPerSecond)
                    {
                        // It seems that the requested file has not changed from the last time.
                        httpResponseMessageProperty.StatusCode = HttpStatusCode.NotModified;
                        return true;
                    }
                }
            }

            return false;
        }

        public static string GetRelativePath(OperationContext context, int skip = 0)
        {
            return string.Join("",
                context.RequestContext.RequestMessage.Headers.To.Segments.Skip(1 + skip));
        }

        public static string[] GetRelativePathSegments(OperationContext context, int skip = 0)
        {
            // A path ending in "/" yields a final empty segment.
            return GetRelativePath(context, skip).Split('/');
        }

        public static int GetRequestContentLength(OperationContext context)
        {
            int retValue = 0;
            // A missing or non-numeric Content-Length gives 0; values above int.MaxValue also fail
            // to parse and give 0.
            int.TryParse(GetHeader(context, HttpRequestHeader.ContentLength) ?? "0", out retValue);
            return retValue;
        }

        public static string GetQueryParameter(OperationContext context, string paramName)
        {
            HttpRequestMessageProperty httpRequestMessageProperty = context.IncomingMessageProperties.ContainsKey(
                HttpRequestMessageProperty.Name)
                ? (HttpRequestMessageProperty) context.IncomingMessageProperties[
                    HttpRequestMessageProperty.Name]
                : null;
            // The Contains test is a plain substring check on the raw query, so it only skips
            // parsing; a name that appears only inside another name or value then returns null,
            // while an absent query returns an empty string.
            return httpRequestMessageProperty?.QueryString == null || !httpRequestMessageProperty.QueryString.Contains(paramName) ? string.Empty : HttpUtility.ParseQueryString(httpRequestMessageProperty.QueryString)[paramName];
        }

        public static void SetWebResponseStatusCode(OperationContext context, HttpStatusCode statusCode)
        {
            HttpResponseMessageProperty httpResponseMessageProperty = GetHttpResponseMessageProperty(context);
            httpResponseMessageProperty.StatusCode = statusCode;
        }
    }
}
