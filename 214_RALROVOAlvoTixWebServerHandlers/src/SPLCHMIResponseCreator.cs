/*
 * Serves the HMI client's XML exchange through the RefreshersManager taken from application state.
 * The request body, the client's language and the SPLC_SESSION cookie value go to the manager. It
 * writes its XML answer into the response, gzip-compressed when the client accepts gzip. It
 * returns a new session string, which is sent back as the cookie. If no manager has been stored,
 * nothing is written.
 */
using System.IO.Compression;
using System.IO;
using System.Text;
using System.Web;

namespace RALROVO.AlvoTix.WebServer.Handlers
{
    public class SPLCHMIResponseCreator : IHttpHandler
    {
        public SPLCHMIResponseCreator(){}

       

        public void ProcessRequest(HttpContext context)
        {
            RefreshersManager refreshersManager = null;

            try
            {
                // This takes the same lock as ApplicationStart, so the manager is only seen once
                // its refreshers are registered.
                context.Application.Lock();
                refreshersManager = context.Application["RefreshersManager"] as RefreshersManager;
            }
            finally
            {
                context.Application.UnLock();
            }

            if (refreshersManager != null)
            {
                // act as traditional processor
                // receive request from HMI client and response xml

                string sessionString = "";
                string newSessionString = "";

                // read existing session string
                if (context.Request.Cookies != null)
                {
                    var cookie = context.Request.Cookies["SPLC_SESSION"];
                    if (cookie != null)
                    {
                        // A cookie whose value is null counts as an empty session.
                        sessionString = cookie.Value;
                        if (sessionString == null)
                            sessionString = "";
                    }
                }

                // read language
                string language = WebPanelConfigCreator.GetLanguage(context.Request.UserLanguages);

                // CanGzip is true when Accept-Encoding contains "gzip", so noGzip is true exactly
                // when the gzip stream is used below.
                bool noGzip = UnknownMimeTypesHandler.CanGzip(context);

                using (var gzipStream = new GZipStream(context.Response.OutputStream, CompressionMode.Compress))
                {
                    // The gzip stream wraps the raw output, and the manager writes to whichever
                    // stream is chosen here.
                    var responseStream = noGzip ? (Stream)gzipStream : context.Response.OutputStream;
                    
                    // attend new request
                    refreshersManager.CreateXMLResponse(language, sessionString, context.Request.InputStream, responseStream, ref newSessionString);

                    // write new session string
                    if (context.Response.Cookies != null)
                    {
                        // Any non-null new string, even an empty one, replaces the cookie, and
                        // Path "/" with a 10-minute expiry renews it on each exchange.
                        if (newSessionString != null)
                        {
                            var cookie = new HttpCookie("SPLC_SESSION", newSessionString);
                            cookie.Path = "/";
                            cookie.Expires = System.DateTime.Now + System.TimeSpan.FromMinutes(10);
                            context.Response.Cookies.Add(cookie);
                        }
                    }

                    if (noGzip)
                    {
                        // This header tells the client to inflate the compressed body.
                        context.Response.AppendHeader("Content-Encoding", "gzip");
                    }
                }

                context.Response.ContentType = "text/xml";

                
                
                

                context.Response.Flush();
            }
        }

        public bool IsReusable
        {
            // The handler is not reusable, so ASP.NET creates a new instance for each request.
            get { return false; }
        }
    }
}
