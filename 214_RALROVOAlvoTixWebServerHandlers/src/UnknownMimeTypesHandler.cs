/*
 * Serves static files of a few known extensions with their MIME types and public caching, and
 * answers 404 for any other extension or a missing file. When the client accepts gzip, plain .svg
 * files are compressed on the fly. The .svgz files are already compressed on disk and are sent
 * unchanged with a gzip Content-Encoding header. CanGzip is also used by the HMI handler to read
 * Accept-Encoding.
 */
using System;
using System.Web;
using System.IO;
using System.IO.Compression;

namespace RALROVO.AlvoTix.WebServer.Handlers
{
    public class UnknownMimeTypesHandler : IHttpHandler
    {

        public UnknownMimeTypesHandler()
        {
        }

        public void ProcessRequest(HttpContext context)
        {
            string contentType = "";
            // MapPath turns the request's virtual path into a physical file path.
            string path = context.Request.MapPath(context.Request.FilePath);
            
            bool accepts = CanGzip(context);
            bool noGz = false;

            if (path != null)
            {
                string ext = Path.GetExtension(path);
                if (ext != null)
                {
                    // Matching is case-sensitive, so ".PNG" leaves contentType empty and ends in a
                    // 404.
                    switch (ext)
                    {
                        case ".png":
                            // set png mime type
                            contentType = "image/png";
                            context.Response.CacheControl = "public"; 
                            break;
                        case ".svg":
                        case ".svgz":
                            // set svg mime type
                            contentType = "image/svg+xml";
                            context.Response.CacheControl = "public"; 
                            // Only ".svg" is compressed here, so if gzip is accepted, ".svg" gives
                            // true and ".svgz" gives false.
                            noGz = accepts && ext == ".svg";
                            break;
                        case ".js":
                            // set javascript mime type
                            contentType = "application/javascript";
                            context.Response.CacheControl = "public";
                            break;
                        case ".txt":
                            // set plain text mime type
                            contentType = "text/plain";
                            context.Response.CacheControl = "public";
                            break;
                        case ".html":
                            // set html mime type
                            contentType = "text/html";
                            context.Response.CacheControl = "public";
                            break;
                    }

                }
            }

            // Both a known type and an existing file are needed, otherwise the response is a 404.
            if (contentType != "" && File.Exists(path))
            {
                context.Response.ContentType = contentType;

                if (!noGz)
                {
                    // An .svgz file is stored compressed, so WriteFile sends its bytes as they are
                    // and the header lets the client inflate them.
                    if (Path.GetExtension(path) == ".svgz")
                        context.Response.AppendHeader("Content-Encoding", "gzip");
                    context.Response.WriteFile(path);
                }
                else
                {
                    context.Response.AppendHeader("Content-Encoding", "gzip");

                    using (var gz = new GZipStream(context.Response.OutputStream, CompressionMode.Compress))
                    {
                        using (FileStream f = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            // The whole file is read into one buffer sized to its length, then
                            // compressed in a single write.
                            byte[] buffer = new byte[f.Length];
                            f.Read(buffer, 0, buffer.Length);
                            gz.Write(buffer, 0, buffer.Length);
                        }
                    }
                }
            }
            else
            {
                context.Response.StatusCode = 404;
                // The requested path is HTML-encoded before it is placed into the error page.
                context.Response.Write(string.Format("<html><head><title>404 Not Found</title></head><body><h1>Not Found</h1>The requested URL {0} was not found on this server.<p></body></html>", HttpUtility.HtmlEncode(context.Request.FilePath)));
            }

            context.Response.Flush();
        }

        internal static bool CanGzip(HttpContext context)
        {
            // Header names are lowercased for a case-insensitive match, and the first match
            // decides. The "gzip" check is a case-sensitive substring test.
            foreach (string strHeader in context.Request.Headers)
            {
                if (strHeader.ToLower() == "accept-encoding")
                {
                    string al = context.Request.Headers[strHeader];
                    return al.Contains("gzip");
                }
            }
            // With no Accept-Encoding header, the response is sent uncompressed.
            return false;
        }

        public bool IsReusable
        {
            get { return false; }
        }
    }
}
