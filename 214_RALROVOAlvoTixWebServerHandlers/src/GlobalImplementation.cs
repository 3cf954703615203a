/*
 * These static helpers are shared by the handlers. They resolve files under the application root,
 * start and stop the RefreshersManager held in application state, and append timestamped lines to
 * a log. ApplicationStart stores the manager under "RefreshersManager", the request handlers read
 * it from there, and ApplicationEnd finds the same object there to stop it.
 */
using System.IO;
using System.Web;
using RALROVO.AlvoTix.DataAccess.Client;

namespace RALROVO.AlvoTix.WebServer.Handlers
{
    public static class GlobalImplementation
    {
        public static string GetFileFromAppRoot(string fileName)
        {
            // A relative name resolves inside the application's physical directory, but an
            // absolute fileName replaces the root.
            return Path.Combine( HttpRuntime.AppDomainAppPath, fileName);
        }
        /// <summary>
        /// Called when the first client first attends the web panel
        /// Initializes (Starts refreshing) all types of references needed by
        /// the applications
        /// </summary>
        public static void ApplicationStart(HttpApplication http_application)
        {
            // acquire file path
            string path = GetFileFromAppRoot("alvotix_ws.config");

            ClientConfig client_config = new ClientConfig(path);

            RefreshersManager rm = new RefreshersManager(client_config);
            
            try
            {
                // The manager is stored and all its refreshers are added under one lock, so
                // readers that take the same lock see it only once it is complete.
                http_application.Application.Lock();

                // add manager to application instance
                http_application.Application["RefreshersManager"] = rm;

                if (client_config != null)
                {
                    for (int i = 0; i < client_config.Count; i++)
                    {
                        rm.AddRefresher(client_config[i]);
                    }
                }
            }
            finally
            {
                // Gadget entries and refreshing start after the unlock, so a request can get the
                // manager before refreshing has begun.
                http_application.Application.UnLock();
            }

            // load default gadgets
            rm.CreateGadgetSpecificEntries(GetFileFromAppRoot("gadgets.config"));

            // lets start to handle our references refreshing
            rm.StartRefresh();
        }

        /// <Summary>
        /// Writes a log file
        /// </Summary>
        public static void WriteLog(HttpApplication httpApp, string text)
        {
            string path = GetFileFromAppRoot("webpanel.log");
            // The local time comes first, with a tab separating it from the text.
            text = System.DateTime.Now + "\t" + text;
            // Append creates the file if it is missing and writes at its end, and the using block
            // closes the file after each line.
            using (StreamWriter w = new StreamWriter(new FileStream(path, FileMode.Append)))
            {
                w.WriteLine(text);
            }         
        }

        /// <summary>
        /// Called when application ends, no more clients
        /// Stop the refreshing of all types of references
        /// </summary>
        public static void ApplicationEnd(HttpApplication http_application)
        {
            RefreshersManager rm = null;

            try
            {
                http_application.Application.Lock();
                // The "as" cast yields null when the entry is missing or of another type, and then
                // nothing is stopped.
                rm = http_application.Application["RefreshersManager"] as RefreshersManager;
            }
            finally
            {
                http_application.Application.UnLock();
            }

            if (rm != null)
            rm.StopRefresh();
        }
    }
}
