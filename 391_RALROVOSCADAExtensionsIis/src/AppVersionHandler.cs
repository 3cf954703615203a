/*
 * Reports an application version as JSON. The ckey request value names an app setting that holds a
 * web configuration path. In that configuration's staticContent element, defaultDocFooter becomes
 * the version when enableDocFooter is "true". Every outcome is serialized as a
 * GetAppVersionResponse: status 200 with "OK" on success, or status 400 with the exception text on
 * any failure.
 */
using RALROVO.Core.Configuration;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Configuration;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Xml.Linq;

namespace RALROVO.SCADA.Extensions.Iis
{
    public class AppVersionHandler : HttpTaskAsyncHandler
    {
        public override Task ProcessRequestAsync(HttpContext context)
        {
            GetAppVersionResponse response = new GetAppVersionResponse();
            try
            {
                // Request.Params merges query string, form, cookies and server variables, so ckey
                // may arrive through any of them.
                string configKey = context.Request.Params["ckey"];
                if (configKey == null)
                {
                    throw new ArgumentException("ckey must be specified");
                }

                // The path is looked up indirectly through app settings, and a missing setting
                // yields the null default, which is rejected below.
                string configPath = AppSettingsGetter.GetString(configKey, null);

                if (configPath == null)
                {
                    throw new ArgumentException("ckey does not define a correct path mapping");
                }

                Configuration configuration = WebConfigurationManager.OpenWebConfiguration(configPath);

                if (configuration == null)
                {
                    throw new ArgumentException("mapped config does not exist");
                }

                var cs = configuration.GetSection("system.webServer");

                if (cs == null)
                {
                    throw new ArgumentException("webServer section does not exist");
                }

                string sectionXml = cs.SectionInformation.GetRawXml();
                // Mono keeps no raw XML of the section (it ignores IIS's section): read from the file.
                if (string.IsNullOrEmpty(sectionXml) && System.IO.File.Exists(configuration.FilePath))
                    sectionXml = XDocument.Load(configuration.FilePath).Root.Element("system.webServer")?.ToString();
                // Empty here means neither the parsed section nor the configuration file gave any
                // markup.
                if (string.IsNullOrEmpty(sectionXml))
                {
                    throw new ArgumentException("webServer section does not exist#2");
                }

                XDocument doc = XDocument.Parse(sectionXml);
                // Only the first staticContent child is examined. The loop breaks after it whether
                // or not a version was found, leaving Version unset while still reporting OK.
                foreach (var element in doc.Element("system.webServer").Elements())
                {
                    if (element.Name == "staticContent")
                    {
                        XAttribute footerEnabledAttr = element.Attribute("enableDocFooter");
                        // The comparison is case-sensitive, so a value of "True" leaves the
                        // version unset.
                        if (footerEnabledAttr != null && footerEnabledAttr.Value != null && (footerEnabledAttr.Value.ToString() == "true"))
                        {
                            XAttribute footerAttr = element.Attribute("defaultDocFooter");
                            if (footerAttr != null)
                            {
                                response.Version = footerAttr.Value;
                            }
                        }
                        break;
                    }
                }
                response.ErrorMessage = "OK";
                context.Response.StatusCode = 200;
            }
            catch (Exception e)
            {
                response.ErrorMessage = "Exception:" + e.ToString();
                context.Response.StatusCode = 400;
            }
            // Serialization runs after the try block, so success and error responses share the
            // same JSON shape and a body is always written.
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(GetAppVersionResponse));
            jsonSerializer.WriteObject(context.Response.OutputStream, response);

            return Task.FromResult<object>(null); // we don't have any I/O tasks, so we just return null.
        }
    }
}
