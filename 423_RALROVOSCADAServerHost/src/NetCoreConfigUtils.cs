/*
 * Builds the appSettingsNetCore configuration from the process's XML config file and sets up
 * logging from its logging subsection. The file is loaded, every top-level element except
 * appSettingsNetCore is removed, and the result is saved to a memory stream that the XML
 * configuration provider reads. The logger factory, with console and file output, is handed to
 * ScadaServerTraceSource before the section is returned.
 */
using RALROVO.SCADA.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using RALROVO.Core.License;

namespace RALROVO.SCADA.Server.Host
{
    public static class NetCoreConfigUtils
    {
        public static IConfigurationSection GetAppSettingsNetCoreConfigSectionAndSetupLogging()
        {
            // This is the file that Program may redirect through APP_CONFIG_FILE before calling
            // here.
            var exeFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(exeFile);
            var netCoreConfigSectionNode = xmlDoc.DocumentElement.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "appSettingsNetCore");
            foreach (var nodeToRemove in xmlDoc.DocumentElement.ChildNodes.OfType<XmlNode>()
                .Where(x => x != netCoreConfigSectionNode).ToArray())
            {
                xmlDoc.DocumentElement.RemoveChild(nodeToRemove);
            }
            var ms = new MemoryStream();
            xmlDoc.Save(ms);
            ms.Flush();
            ms.Position = 0;
            var config = new ConfigurationBuilder()
                .AddXmlStream(ms)
                .Build();
            var configLoggingSection = config.GetSection("appSettingsNetCore:logging");
            var loggerFactory = new LoggerFactory();
            loggerFactory.AddRalrovoConsole(configLoggingSection);
            loggerFactory.AddRalrovoFile(null, configLoggingSection);
            ScadaServerTraceSource.Initialize(loggerFactory);
            var autoLicense = new AutoLicenceCheck();
            return config.GetSection("appSettingsNetCore");
        }
    }
}
