/*
 * Answers with a small XML document of web-panel settings in a fixed namespace: the client's
 * default language plus fixed platform and limit values. GetLanguage, which the HMI handler also
 * uses, reduces the client's first preferred language to a lowercase two-letter code, with "en" as
 * the fallback.
 */
using System;
using System.Web;
using System.Xml;

namespace RALROVO.AlvoTix.WebServer.Handlers
{
    public class WebPanelConfigCreator : IHttpHandler
    {
        private const string XML_WEB_CONFIG_RESPONSE_NAMESPACE = "http://dev.jalmedor.net/xml/config/webpanel";

        public WebPanelConfigCreator()
        {
        }

        public void ProcessRequest(HttpContext context)
        {
            XmlTextWriter writer = new XmlTextWriter(context.Response.OutputStream, System.Text.Encoding.UTF8);
            writer.WriteStartDocument();
            // The braces mirror the element nesting: webPanelConfig, then appSettings, then tpg.
            writer.WriteStartElement("webPanelConfig", XML_WEB_CONFIG_RESPONSE_NAMESPACE);
            {
                writer.WriteStartElement("appSettings");
                {
                    writer.WriteElementString("defaultLanguage", GetLanguage(context.Request.UserLanguages));
                    writer.WriteElementString("platform", "AlvoTix-WebPanel");
                    writer.WriteElementString("maxValuesInRequest", "100");
                    
                    writer.WriteStartElement("tpg");
                    writer.WriteElementString("maxEventsInDay", "240");
                    writer.WriteElementString("maxEventsInDay", "2000");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndDocument();

            writer.Flush();
            writer.Close();

            context.Response.ContentType = "text/xml";
            context.Response.Flush();
        }

        public bool IsReusable
        {
            // The handler keeps no per-request state, so ASP.NET may reuse one instance.
            get { return true; }
        }

        internal static string GetLanguage(string[] languages)
        {
            try
            {
                // Only the first listed language counts, so ["de-DE", "en;q=0.8"] gives "de".
                if (languages != null && languages.Length > 0)
                {
                    string l = languages[0];
                    if (l != null && l.Length >= 2)
                    {
                        return l.Substring(0, 2).ToLower();
                    }
                }
            }
            catch {}

            // This is reached for a null or empty list, a first entry shorter than two characters,
            // or any exception.
            return "en"; // english is default
        }

    }
}
