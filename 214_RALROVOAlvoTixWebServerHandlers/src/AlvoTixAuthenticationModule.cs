/*
 * Enforces HTTP Basic authentication on every request of the application. Init hooks two pipeline
 * events. OnAuthenticateRequest decodes the Authorization header and checks it against the user
 * entries in alvotix_ws.config. OnEndRequest adds the challenge header to any 401 response. A
 * request with no credentials, another scheme or a failed check is ended by AccessDenied, and
 * EndRequest still runs afterwards, so the challenge is still attached.
 */
using System;
using System.Web;
using System.Security.Principal;
using System.Xml;
using System.Text;

namespace RALROVO.AlvoTix.WebServer.Handlers
{
    public class AlvoTixAuthenticationModule : IHttpModule
    {
        public AlvoTixAuthenticationModule() 
        { 
        }

        #region  IHttpModule Members

        public void Dispose() 
        { 
        }

        /// <summary>
        /// AuthenticateRequest makes the decision, while EndRequest runs last and sees the final
        /// status code.
        /// </summary>
        public void Init(HttpApplication application) 
        {
            application.AuthenticateRequest += 
                new EventHandler(this.OnAuthenticateRequest);
            application.EndRequest += 
                new EventHandler(this.OnEndRequest);
        }
        #endregion

        public void OnAuthenticateRequest(Object source, 
                  EventArgs eventArgs)
        {
	        HttpApplication app = (HttpApplication) source;
            string authStr = app.Request.Headers["Authorization"];

	        if (authStr == null || authStr.Length == 0 )
	        {
		        // No credentials; anonymous request
		        AccessDenied(app);
                return;
	        }

	        authStr = authStr.Trim();
	        // An index of 0 means the trimmed header must begin with "Basic".
	        if (authStr.IndexOf("Basic", 0) != 0)
	        {
		        // We only understand basic credentials
		        AccessDenied(app);
                return;
	        }

	        string[] credentials;
	        string decodedStr;

	        // This skips the six characters of "Basic " to leave the Base64 token, so "Basic dTpw"
	        // gives "dTpw", which decodes to "u:p".
	        string encodedStr = authStr.Substring(6);
	        // Decode the credentials
	        byte[] decodedBytes = Convert.FromBase64String(encodedStr);
	        char[] asciiChars = new char[Encoding.ASCII.GetCharCount(decodedBytes,0,decodedBytes.Length)];
	        Encoding.ASCII.GetChars(decodedBytes, 0, decodedBytes.Length, asciiChars, 0);
	        decodedStr = new string(asciiChars);

	        // A limit of 2 keeps later colons in the password, so "u:a:b" gives the user "u" and
	        // the password "a:b".
	        credentials = decodedStr.Split(new Char[] {':'}, 2);

            string username = credentials[0];
            string password = credentials[1];

            if (AuthenticateAgent(app, username, password))
            {
		        // The identity's type is "AlvoTix", and the null role list gives the principal no
		        // roles.
		        app.Context.User =
                    new GenericPrincipal(new GenericIdentity(username,"AlvoTix"),null);
            }
            else
            {
                AccessDenied(app);
            }
        }

        public void OnEndRequest(Object source, EventArgs eventArgs)
        {
            HttpApplication app = (HttpApplication) source;

            if (app.Response.StatusCode == 401)
            {
                // The realm is the application path with slashes turned into dashes, so "/panel"
                // becomes "-panel".
                string replstr = app.Request.ApplicationPath.Replace('/', '-');
                string realm = $"Basic Realm=\"{replstr}\"";
                app.Response.AppendHeader("WWW-Authenticate",realm);                
            }
        }

        /// <summary>
        /// CompleteRequest skips the remaining stages, including the handler, but EndRequest still
        /// fires.
        /// </summary>
        void AccessDenied(HttpApplication app)
        {
            app.Response.StatusCode = 401;
            app.Response.StatusDescription = "Access Denied";
            // These response lines are constant
            app.Response.Write("401 Access Denied");
            app.CompleteRequest();
        }

        /// <summary>
        /// The config file is reloaded on every call. The method returns true at the first user
        /// whose name and password children both equal the supplied strings exactly. The method is
        /// virtual, so a subclass can check credentials another way.
        /// </summary>
        protected virtual bool AuthenticateAgent(HttpApplication app, string username, string password)
        {
            string path = GlobalImplementation.GetFileFromAppRoot("alvotix_ws.config");
            XmlDocument doc = new XmlDocument();
            // With a null resolver, external resources such as DTDs are not fetched while parsing.
            doc.XmlResolver = null;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("wsc", "http://dev.jalmedor.net/xml/config/client/tcp");
            nsmgr.AddNamespace("wscl", "http://dev.jalmedor.net/xml/config/client/ws");

            doc.Load(path);
            XmlNodeList nodes = doc.SelectNodes("/wsc:webServerConfig/wscl:login/wscl:webServerAccess/wscl:users/wscl:user", nsmgr);
            foreach (XmlNode node in nodes)
            {
                string name = null;
                string pwd = null;
                // A later name or password child overrides an earlier one, and a missing one stays
                // null, which never matches.
                foreach (XmlNode child in node.ChildNodes)
                {
                    switch (child.LocalName)
                    {
                        case "name":
                            name = child.InnerText;
                            break;
                        case "password":
                            pwd = child.InnerText;
                            break;
                    }
                }
                if (name == username && pwd == password)
                        return true;
            }
            return false;
        }

    }
}
