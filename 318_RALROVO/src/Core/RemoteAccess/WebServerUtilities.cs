/*
 * Offers paired helpers for ASP.NET Core HttpContext and WCF OperationContext. They read request
 * headers, query values and paths, and set response status, content type and headers. For WCF,
 * every write goes through GetHttpResponseMessageProperty, which gets or creates one shared
 * response property per operation, so headers and status set by different helpers build up on it.
 * Response bodies follow a fixed order: CreateWebRequestResultStream returns a memory stream,
 * possibly wrapped in a compressor. The caller writes to it, and FinishWebRequestResultStream
 * closes the compressor, sets Content-Encoding and a length header, and rewinds. GetFileStream
 * chains path mapping, content type, cache validation, compression and that stream cycle to serve
 * static files.
 */
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel.Channels;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace RALROVO.Core.RemoteAccess
{
    public static partial class WebServerUtilities
    {
        /// <summary>
        /// Set to "true" on a response whose body is a binary-serialized exception rather than
        /// normal content.
        /// </summary>
        public const string FileTransferExceptionHeader = "RALROVO.exception";
        public const string ContentEncodingHeader = "Content-Encoding";
        public const string AcceptEncodingHeader = "Accept-Encoding";
        public const string CacheControlHeader = "Cache-Control";
        public const string LastModifiedHeader = "Last-Modified";
        public const string IfModifiedSinceHeader = "If-Modified-Since";
        /// <summary>
        /// Lets the client reuse the response for 600 seconds (ten minutes), then serve it stale
        /// for up to 259200 seconds (three days) while it revalidates.
        /// </summary>
        public const string CacheControlHeaderValue = "private, no-transform, max-age=600, stale-while-revalidate=259200";

        /// <summary>
        /// Lookup ignores case, so ".HTML" and ".html" both map to text/html.
        /// </summary>
        static readonly Dictionary<string, string> m_ContentTypeByFileExtension = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".txt", "text/plain" },
            { ".xml", "text/xml" },
            { ".js", "text/javascript" },
            { ".css", "text/css" },
            { ".svg", "image/svg+xml" },
            { ".xap", "application/x-silverlight-app" },
        };

        public static string GetContentTypeByFileName(string fileName)
        {
            // Only the last extension counts: "photo.JPG" gives ".JPG" and image/jpeg, while
            // "archive.tar.gz" gives ".gz", which is not listed, so application/octet-stream.
            return GetContentTypeByFileExt(Path.GetExtension(fileName));
        }

        public static string GetContentTypeByFileExt(string fileExt)
        {
            string result;
            // A null extension, an empty one (a file without a dot) or an unlisted one all fall
            // back to application/octet-stream.
            if (fileExt != null && m_ContentTypeByFileExtension.TryGetValue(fileExt, out result))
                return result;
            else
                return "application/octet-stream";
        }

        /// <summary>
        /// Built lazily on the first call to IsFileCompressibleByFileExt and never changed
        /// afterwards.
        /// </summary>
        static HashSet<string> m_UncompressibleFileExtensions;

        public static bool IsFileCompressibleByFileExt(string fileExt)
        {
            // Null means the extension is unknown, so compression is turned off rather than
            // assumed.
            if (fileExt == null)
                return false;
            if (m_UncompressibleFileExtensions == null)
            {
                m_UncompressibleFileExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".ico", ".mp3", ".wav", ".zip", ".rar"
                };
            }
            // Formats in this set are already compressed, so compressing them again would cost CPU
            // for little gain. Every other extension, including an empty one, counts as
            // compressible.
            return !m_UncompressibleFileExtensions.Contains(fileExt);
        }

        public static HttpResponseMessageProperty GetHttpResponseMessageProperty(System.ServiceModel.OperationContext context)
        {
            // Get-or-create: the first call adds a new property to the outgoing message, and later
            // calls in the same operation return that same instance. This is why status codes and
            // headers set by separate helpers all reach the response.
            HttpResponseMessageProperty property = context.OutgoingMessageProperties.ContainsKey(HttpResponseMessageProperty.Name) ? (HttpResponseMessageProperty)context.OutgoingMessageProperties[HttpResponseMessageProperty.Name] : null;
            if (property == null)
            {
                property = new HttpResponseMessageProperty();
                context.OutgoingMessageProperties.Add(HttpResponseMessageProperty.Name, property);
            }
            return property;
        }

        public static Stream XmlStringToStream(Microsoft.AspNetCore.Http.HttpContext httpContext, string xmlString)
        {
            // The body is encoded as UTF-8 and the stream starts at position 0, ready to be
            // returned as the response body.
            httpContext.Response.ContentType = "text/xml";
            return new MemoryStream(Encoding.UTF8.GetBytes(xmlString));
        }

        public static Stream XmlStringToStream(System.ServiceModel.OperationContext context, string xmlString)
        {
            GetHttpResponseMessageProperty(context).Headers.Add(HttpResponseHeader.ContentType, "text/xml");
            return new MemoryStream(Encoding.UTF8.GetBytes(xmlString));
        }

        public static void SetWebResponseMime(Microsoft.AspNetCore.Http.HttpContext httpContext, string mimetype)
        {
            httpContext.Response.ContentType = mimetype;
        }

        public static void SetWebResponseMime(System.ServiceModel.OperationContext context, string mimetype)
        {
            // The content type is added to the shared WCF response property rather than replacing
            // a value.
            GetHttpResponseMessageProperty(context).Headers.Add(HttpResponseHeader.ContentType, mimetype);
        }

        public static string ConvertToSafeBase64(string text)
        {
            // Standard Base64 of the UTF-8 bytes, so any text can travel in an ASCII header; for
            // example "hi" becomes "aGk=".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string ConvertFromSafeBase64(string safeBase64Text)
        {
            // A value that is not valid Base64 makes Convert.FromBase64String throw a
            // FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(safeBase64Text));
        }

        public static string GetHeaderFromBase64(Microsoft.AspNetCore.Http.HttpContext httpContext, string header)
        {
            string base64 = GetHeader(httpContext, header);
            // A missing header yields null rather than an empty string, so callers can tell
            // "absent" from "empty".
            if (base64 != null)
            {
                return ConvertFromSafeBase64(base64);
            }

            return base64;
        }

        public static string GetHeaderFromBase64(System.ServiceModel.OperationContext context, string header)
        {
            string base64 = GetHeader(context, header);
            if (base64 != null)
            {
                return ConvertFromSafeBase64(base64);
            }

            return base64;
        }

        public static string GetHeader(Microsoft.AspNetCore.Http.HttpContext httpContext, string header)
        {
            if (!httpContext.Request.Headers.ContainsKey(header))
                return null;
            // When the header carries several values, only the first is returned.
            return httpContext.Request.Headers[header].FirstOrDefault();
        }

        public static string GetHeader(System.ServiceModel.OperationContext context, string header)
        {
            // WCF keeps request headers in the incoming HttpRequestMessageProperty. Without it,
            // for example on a non-HTTP binding, there is nothing to read and null is returned.
            HttpRequestMessageProperty property = context.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name) ? (HttpRequestMessageProperty)context.IncomingMessageProperties[HttpRequestMessageProperty.Name] : null;
            if (property == null)
                return null;
            return property.Headers[header];
        }

        public static string GetHeader(System.ServiceModel.OperationContext context, HttpRequestHeader header)
        {
            HttpRequestMessageProperty property = context.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name) ? (HttpRequestMessageProperty)context.IncomingMessageProperties[HttpRequestMessageProperty.Name] : null;
            if (property == null)
                return null;
            return property.Headers[header];
        }

        [Obsolete("Pouzivame chybove kody")]
        public static Stream SerializeExceptionAndSetHeader(Microsoft.AspNetCore.Http.HttpContext httpContext, Exception exc)
        {
            // The marker header is added before the body is produced, so it is set even when the
            // exception is null and no stream comes back.
            httpContext.Response.Headers.Add(FileTransferExceptionHeader, "true");
            return SerializeExceptionAndSetHeader(exc);
        }

        [Obsolete("Pouzivame chybove kody")]
        public static Stream SerializeExceptionAndSetHeader(System.ServiceModel.OperationContext context, Exception exc)
        {
            HttpResponseMessageProperty property = GetHttpResponseMessageProperty(context);
            property.Headers.Add(FileTransferExceptionHeader, "true");
            return SerializeExceptionAndSetHeader(exc);
        }

        [Obsolete("Pouzivame chybove kody")]
        static Stream SerializeExceptionAndSetHeader(Exception exc)
        {
            // A null exception produces no stream.
            if (exc == null)
                return null;
            MemoryStream stream = new MemoryStream(100);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, exc);
            // The stream is rewound so the host sends the serialized bytes from the start.
            stream.Position = 0;
            return stream;
        }

        public static void DeserializeExceptionAndThrow(Stream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            // The binder limits which types the formatter may create while reading the stream; any
            // other type aborts deserialization with a SerializationException.
            formatter.Binder = new ExceptionOnlyBinder();
            // The method always throws: either the deserialized exception itself, or an
            // ArgumentException when the root object is not an exception.
            Exception exc = formatter.Deserialize(stream) as Exception;
            if (exc != null)
                throw exc;
            else
                throw new ArgumentException("No exception in the stream.");
        }

        // povoli pri deserializaci jen vyjimky a typy, ze kterych se vyjimka sklada
        sealed class ExceptionOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                // Only exception types and the pieces they are stored with are accepted:
                // primitives, strings, byte arrays, and the internal dictionary type behind
                // Exception.Data. A type that cannot be resolved (null from Type.GetType with
                // throwOnError false) is rejected the same way.
                if (type == null || !(typeof(Exception).IsAssignableFrom(type) || type.IsPrimitive || type == typeof(string) || type == typeof(byte[]) || type.FullName == "System.Collections.ListDictionaryInternal"))
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }
        }

        public static Stream CreateWebRequestResultStream(Microsoft.AspNetCore.Http.HttpContext httpContext)
        {
            // Compression is allowed by default and is then decided by the client's
            // Accept-Encoding header.
            return CreateWebRequestResultStream(httpContext, true);
        }

        public static Stream CreateWebRequestResultStream(System.ServiceModel.OperationContext context)
        {
            return CreateWebRequestResultStream(context, true);
        }

        public static Stream CreateWebRequestResultStream(Microsoft.AspNetCore.Http.HttpContext httpContext, bool allowCompression)
        {
            string acceptEncoding = null;
            if (allowCompression && httpContext.Request.Headers.ContainsKey(AcceptEncodingHeader))
                acceptEncoding = (string)httpContext.Request.Headers[AcceptEncodingHeader];
            return CreateWebRequestResultStream(acceptEncoding, allowCompression);
        }

        public static Stream CreateWebRequestResultStream(System.ServiceModel.OperationContext context, bool allowCompression)
        {
            string acceptEncoding = null;
            HttpRequestMessageProperty propery = context.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name) ? (HttpRequestMessageProperty)context.IncomingMessageProperties[HttpRequestMessageProperty.Name] : null;
            if (allowCompression)
            {
                // An empty header counts as absent, which leaves the body uncompressed.
                if (!String.IsNullOrEmpty(propery?.Headers[AcceptEncodingHeader]))
                    acceptEncoding = propery.Headers[AcceptEncodingHeader];
            }
            return CreateWebRequestResultStream(acceptEncoding, allowCompression);
        }

        private static Stream CreateWebRequestResultStream(string acceptEncoding, bool allowCompression)
        {
            MemoryStream stream = new MemoryStream();
            TransferCompression compression = TransferCompression.None;
            // Deflate wins whenever it is offered, whatever the order: "gzip, deflate" gives
            // Deflate. GZip is used only when deflate is not mentioned. A null value, which is
            // also what allowCompression false produces, leaves the body uncompressed.
            if (acceptEncoding != null && acceptEncoding.Contains("deflate"))
                compression = TransferCompression.Deflate;
            else if (acceptEncoding != null && acceptEncoding.Contains("gzip"))
                compression = TransferCompression.GZip;
            // vratit streamu, ktere primerene zakoduje
            return CreatePossiblyCompressedStream(stream, compression, CompressionMode.Compress, true);
        }

        public static Stream DecompressStream(Microsoft.AspNetCore.Http.HttpContext httpContext, Stream stream)
        {
            // The request body's encoding comes from a custom header, not Content-Encoding.
            return DecompressStream(GetHeader(httpContext, "RALROVO.uploadCompression"), stream);
        }

        public static Stream DecompressStream(System.ServiceModel.OperationContext context, Stream stream)
        {
            return DecompressStream(GetHeader(context, "RALROVO.uploadCompression"), stream);
        }

        private static Stream DecompressStream(string encoding, Stream stream)
        {
            // vratit streamu, ktery dostane pozadavek v nekomprimovane podobe
            TransferCompression compression;
            // Only the exact lowercase values match: "GZip" or "gzip, deflate" leave the stream
            // unchanged.
            switch (encoding)
            {
                case "deflate": compression = TransferCompression.Deflate; break;
                case "gzip": compression = TransferCompression.GZip; break;
                default: compression = TransferCompression.None; break;
            }
            // leaveOpen is false, so disposing the returned decompressor also disposes the request
            // stream it wraps.
            return CreatePossiblyCompressedStream(stream, compression, CompressionMode.Decompress, false);
        }

        internal static Stream CreatePossiblyCompressedStream(Stream baseStream, TransferCompression compression, CompressionMode mode, bool leaveOpen)
        {
            switch (compression)
            {
                case TransferCompression.GZip:
                    return new GZipStream(baseStream, mode, leaveOpen);
                case TransferCompression.Deflate:
                    return new DeflateStream(baseStream, mode, leaveOpen);
                case TransferCompression.None:
                default:
                    // With no compression the base stream itself is returned, not a wrapper.
                    return baseStream;
            }
        }

        public static Stream FinishWebRequestResultStream(Microsoft.AspNetCore.Http.HttpContext httpContext, Stream resultStream)
        {
            Stream resultToReturn;
            // The stream's type tells which encoding CreateWebRequestResultStream chose, so the
            // Content-Encoding header always matches the bytes actually written.
            DeflateStream deflateStream = resultStream as DeflateStream;
            if (deflateStream != null)
            {
                httpContext.Response.Headers.Add(ContentEncodingHeader, "deflate");
                // The base stream is captured before Close, because closing writes the final
                // compressed block into it and disposes the compressor. With leaveOpen true the
                // memory stream stays readable.
                resultToReturn = deflateStream.BaseStream; // zde se uloZi vsechny data do pamseti
                deflateStream.Close();
            }
            else
            {
                GZipStream gzipStream = resultStream as GZipStream;
                if (gzipStream != null)
                {
                    httpContext.Response.Headers.Add(ContentEncodingHeader, "gzip");
                    resultToReturn = gzipStream.BaseStream; // zde se uloZi vsechny dat do pamseti
                    gzipStream.Close();
                }
                else
                {
                    // An uncompressed result must be a MemoryStream, since its Length and Position
                    // are used below; any other stream type throws.
                    resultToReturn = resultStream as MemoryStream;
                    if (resultToReturn == null)
                        throw new ArgumentNullException();
                }
            }
            // The length is written with invariant digits and counts the bytes actually sent,
            // which after compression is the compressed size.
            httpContext.Response.Headers.Add("RALROVO.contentLength", global::System.Xml.XmlConvert.ToString(resultToReturn.Length));
            // Rewinding is required, or the host would read from the end and send an empty body.
            resultToReturn.Position = 0;
            return resultToReturn;
        }

        public static Stream FinishWebRequestResultStream(System.ServiceModel.OperationContext context, Stream resultStream)
        {
            Stream resultToReturn;
            DeflateStream deflateStream = resultStream as DeflateStream;
            HttpResponseMessageProperty property = GetHttpResponseMessageProperty(context);
            if (deflateStream != null)
            {
                property.Headers.Add(ContentEncodingHeader, "deflate");
                // The base stream is taken before Close disposes the compressor; Close flushes the
                // remaining compressed data into it.
                resultToReturn = deflateStream.BaseStream; // zde se uloZi vsechny data do pamseti
                deflateStream.Close();
            }
            else
            {
                GZipStream gzipStream = resultStream as GZipStream;
                if (gzipStream != null)
                {
                    property.Headers.Add(ContentEncodingHeader, "gzip");
                    resultToReturn = gzipStream.BaseStream; // zde se uloZi vsechny dat do pamseti
                    gzipStream.Close();
                }
                else
                {
                    // An uncompressed result must be the MemoryStream from
                    // CreateWebRequestResultStream, because Length and Position are read below.
                    resultToReturn = resultStream as MemoryStream;
                    if (resultToReturn == null)
                        throw new ArgumentNullException();
                }
            }
            // The reported length is the number of bytes actually sent, so after compression it is
            // the compressed size.
            property.Headers.Add("RALROVO.contentLength", global::System.Xml.XmlConvert.ToString(resultToReturn.Length));
            resultToReturn.Position = 0;
            return resultToReturn;
        }

        public static bool TryProcessCachedResource(Microsoft.AspNetCore.Http.HttpContext httpContext, DateTime? resourceLastModifiedTime)
        {
            // resource last modified nastavit na tento cas
            httpContext.Response.Headers.Add(CacheControlHeader, CacheControlHeaderValue);
            // Cache-Control is sent for every resource, but a 304 is possible only when a
            // modification time is known.
            if (resourceLastModifiedTime != null)
            {
                // The "R" format writes "GMT" without converting the time, so callers must pass
                // UTC, as GetFileStream does with LastWriteTimeUtc.
                httpContext.Response.Headers.Add(LastModifiedHeader, resourceLastModifiedTime.Value.ToString("R")); // single is faster than R, but some browsers support only R
                DateTime result;
                // A missing or unparsable If-Modified-Since header leads to a full response.
                if (httpContext.Request.Headers != null && httpContext.Request.Headers.ContainsKey(IfModifiedSinceHeader) && DateTime.TryParse((string)httpContext.Request.Headers[IfModifiedSinceHeader], out result))
                    if (Math.Abs(result.ToUniversalTime().Ticks - resourceLastModifiedTime.Value.ToUniversalTime().Ticks) < 10000000) // 10M tiku je presne jedna sekunda
                    {
                        httpContext.Response.StatusCode = 304; // Not Modified
                        // True means the status is already 304 and the caller must not send a
                        // body.
                        return true;
                    }
            }
            return false;
        }

        public static bool TryProcessCachedResource(System.ServiceModel.OperationContext context, DateTime? resourceLastModifiedTime)
        {
            var incomingMessageProperty = context.IncomingMessageProperties;
            HttpRequestMessageProperty property1 = incomingMessageProperty.ContainsKey(HttpRequestMessageProperty.Name) ? (HttpRequestMessageProperty)incomingMessageProperty[HttpRequestMessageProperty.Name] : null;
            HttpResponseMessageProperty property2 = GetHttpResponseMessageProperty(context);
            // resource last modified nastavit na tento cas
            property2.Headers.Add(CacheControlHeader, CacheControlHeaderValue);
            if (resourceLastModifiedTime != null)
            {
                // The "R" format labels the time GMT without converting it, so the value passed in
                // must already be UTC.
                property2.Headers.Add(LastModifiedHeader, resourceLastModifiedTime.Value.ToString("R")); // single is faster than R, but some browsers support only R
                DateTime result;
                // The WCF header collection returns null for a missing header, which TryParse
                // rejects, so no 304 follows.
                if (property1?.Headers != null && DateTime.TryParse(property1.Headers[IfModifiedSinceHeader], out result))
                    if (Math.Abs(result.ToUniversalTime().Ticks - resourceLastModifiedTime.Value.ToUniversalTime().Ticks) < 10000000) // 10M tiku je presne jedna sekunda
                    {
                        property2.StatusCode = HttpStatusCode.NotModified; // Not Modified
                        return true;
                    }
            }
            return false;
        }

        // vraci relativni cestu v urlu (tj. pokud je http://example.com/Folder1/SubFolder1/InnerFolder1/File1.htm, pak vrati /Folder1/SubFolder1/InnerFolder1/File1.htm)
        public static string GetRelativePath(Microsoft.AspNetCore.Http.HttpContext httpContext)
        {
            // The mounted base path and the request path are joined, so "/app" plus
            // "/css/site.css" gives "/app/css/site.css", with a leading slash.
            return string.Join("/", httpContext.Request.PathBase.Value + httpContext.Request.Path.Value);
        }

        // vraci relativni cestu v urlu
        public static string GetRelativePath(System.ServiceModel.OperationContext context, int skip = 0)
        {
            return string.Join("", context.RequestContext.RequestMessage.Headers.To.Segments.Skip(1 + skip));
        }

        // vraci segmenty relativni cesty v urlu
        public static string[] GetRelativePathSegments(Microsoft.AspNetCore.Http.HttpContext httpContext)
        {
            // The leading slash produces an empty first segment: "/css/site.css" becomes "",
            // "css", "site.css". Path.Combine with an empty segment leaves the path unchanged, so
            // this causes no harm downstream.
            return GetRelativePath(httpContext)?.Split('/');
        }

        // vraci segmenty relativni cesty v urlu
        public static string[] GetRelativePathSegments(System.ServiceModel.OperationContext context, int skip = 0)
        {
            return GetRelativePath(context, skip)?.Split('/');
        }

        public static Stream GetFileStream(Microsoft.AspNetCore.Http.HttpContext httpContext, string documentRootPath, string fileMappingRootPath)
        {
            string[] parts = GetRelativePathSegments(httpContext);
            if (parts != null && parts.Length >= 0)
            {
                // Segments are combined onto fileMappingRootPath one by one, turning the URL path
                // into a file system path.
                string joinedParts = parts.Aggregate(fileMappingRootPath, (x, y) => Path.Combine(x, y));
                string filePath = joinedParts, indexPath = Path.Combine(filePath, "index.html");
                bool isFile = false;
                // A path naming a directory falls back to the index.html inside it.
                if (File.Exists(filePath))
                {
                    isFile = true;
                }
                else if (File.Exists(indexPath))
                {
                    filePath = indexPath;
                    isFile = true;
                }
                if (isFile)
                {
                    // bezpecnostni kontrola, zda soubor je podadresar adresare s dokumentama documentRootPath (nepovoli se jit hlouber do adresarove struktury prostrednictvim relativnich cest apod.)
                    if (Path.GetFullPath(filePath).StartsWith(Path.GetFullPath(documentRootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar))
                    {
                        FileInfo fi = new FileInfo(filePath);
                        // The content type is set before the cache check, so a 304 response also
                        // carries it.
                        SetWebResponseMime(httpContext, GetContentTypeByFileExt(fi.Extension));
                        // Null is returned both for 304 here and for 404 below, so callers must
                        // look at the status code to tell them apart.
                        if (fi.Exists && TryProcessCachedResource(httpContext, fi.LastWriteTimeUtc))
                        {
                            // Not Modified
                            return null;
                        }
                        // Compression is skipped for already-compressed formats, whatever the
                        // client accepts.
                        bool allowCompression = IsFileCompressibleByFileExt(fi.Extension);
                        Stream resultStream = CreateWebRequestResultStream(httpContext, allowCompression);
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        {
                            // The whole file is copied into memory before
                            // FinishWebRequestResultStream sets the length header and rewinds.
                            fileStream.CopyStream(resultStream);
                        }
                        return FinishWebRequestResultStream(httpContext, resultStream);
                    }
                }
            }
            // Reached when no file or index.html exists, or when the file lies outside
            // documentRootPath.
            httpContext.Response.StatusCode = 404;
            return null;
        }

        public static Stream GetFileStream(System.ServiceModel.OperationContext context, string documentRootPath, string fileMappingRootPath)
        {
            string[] parts = GetRelativePathSegments(context);
            if (parts != null && parts.Length >= 0)
            {
                // Each URL segment is appended to fileMappingRootPath with Path.Combine; the
                // segments here have no leading empty entry.
                string joinedParts = parts.Aggregate(fileMappingRootPath, (x, y) => Path.Combine(x, y));
                string filePath = joinedParts, indexPath = Path.Combine(filePath, "index.html");
                bool isFile = false;
                // A directory request is served from its index.html when one exists.
                if (File.Exists(filePath))
                {
                    isFile = true;
                }
                else if (File.Exists(indexPath))
                {
                    filePath = indexPath;
                    isFile = true;
                }
                if (isFile)
                {
                    // bezpecnostni kontrola, zda soubor je podadresar adresare s dokumentama documentRootPath (nepovoli se jit hlouber do adresarove struktury prostrednictvim relativnich cest apod.)
                    if (Path.GetFullPath(filePath).StartsWith(Path.GetFullPath(documentRootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar))
                    {
                        FileInfo fi = new FileInfo(filePath);
                        SetWebResponseMime(context, GetContentTypeByFileExt(fi.Extension));
                        // On a 304 nothing is read from disk and null is returned; the status is
                        // already set on the shared property.
                        if (fi.Exists && TryProcessCachedResource(context, fi.LastWriteTimeUtc))
                        {
                            // Not Modified
                            return null;
                        }
                        bool allowCompression = IsFileCompressibleByFileExt(fi.Extension);
                        // The memory stream returned here, wrapped or not, must be passed to
                        // FinishWebRequestResultStream after writing.
                        Stream resultStream = CreateWebRequestResultStream(context, allowCompression);
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        {
                            fileStream.CopyStream(resultStream);
                        }
                        return FinishWebRequestResultStream(context, resultStream);
                    }
                }
            }
            // Also reached for files outside documentRootPath, which therefore look the same as
            // missing files.
            GetHttpResponseMessageProperty(context).StatusCode = HttpStatusCode.NotFound;
            return null;
        }

        public static int GetRequestContentLength(System.ServiceModel.OperationContext context)
        {
            int result = 0;
            // A missing header reads as "0", and a non-numeric or out-of-range value (for example
            // above int.MaxValue) leaves the result at 0.
            int.TryParse(GetHeader(context, HttpRequestHeader.ContentLength) ?? "0", out result);
            return result;
        }

        public static string GetQueryParameter(System.ServiceModel.OperationContext context, string paramName)
        {
            HttpRequestMessageProperty httpRequestProperty = context.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name) ? (HttpRequestMessageProperty)context.IncomingMessageProperties[HttpRequestMessageProperty.Name] : null;
            // A fast substring test comes before parsing. Absence yields an empty string, but a
            // name that appears only inside another key or value (searching "id" in "xid=5")
            // passes the test, and the parsed lookup then returns null.
            if (httpRequestProperty?.QueryString == null || !httpRequestProperty.QueryString.Contains(paramName))
                return string.Empty;
            else
                return System.Web.HttpUtility.ParseQueryString(httpRequestProperty.QueryString)[paramName];
        }

        public static string GetQueryParameter(Microsoft.AspNetCore.Http.HttpContext context, string paramName)
        {
            var stringValues = context.Request.Query[paramName];
            // A missing parameter gives an empty string; when it is repeated, only the first value
            // is returned.
            if (stringValues.Count <= 0)
                return string.Empty;
            else
                return stringValues[0];
        }

        public static void SetWebResponseStatusCode(Microsoft.AspNetCore.Http.HttpContext httpContext, HttpStatusCode statusCode)
        {
            httpContext.Response.StatusCode = (int)statusCode;
        }

        public static void SetWebResponseStatusCode(System.ServiceModel.OperationContext context, HttpStatusCode statusCode)
        {
            // The status is set on the shared response property, so a later helper in the same
            // operation can still overwrite it.
            GetHttpResponseMessageProperty(context).StatusCode = statusCode;
        }
    }
}
