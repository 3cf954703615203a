using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Mono.Security.Protocol.Tls;

namespace RALROVO.AlvoTix.WebServer.WinService
{
	/// <summary>
	/// Start-up settings of the web panel from the serverStartup element of alvotix_ws.config (as
	/// the client configurator writes it: webServerPort, secure, keyFile, keyPassword). A missing
	/// file is first written from the default embedded under the given resource name.
	/// </summary>
	internal class WebServerConfiguration
	{
		public int Port = 8080;
		public bool Enabled;
		public string Pkcs12File;
		public string Password;
		public SecurityProtocolType Protocol = SecurityProtocolType.Default;
		public bool AcceptClientCertificates;
		public bool RequireClientCertificates;
		public X509Certificate ServerCertificate;
		public RSA KeyPair;

		public static WebServerConfiguration GetSecuritySettingsFromConfig(string config_name, string default_resource)
		{
			if (!File.Exists(config_name))
				using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(default_resource))
				using (FileStream f = File.Create(config_name))
					s.CopyTo(f);
			WebServerConfiguration c = new WebServerConfiguration();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(config_name);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
				if (node.LocalName == "serverStartup")
					foreach (XmlNode n in node.ChildNodes)
						switch (n.LocalName)
						{
							case "webServerPort": c.Port = XmlConvert.ToInt32(n.InnerText); break;
							case "secure": c.Enabled = XmlConvert.ToBoolean(n.InnerText); break;
							case "keyFile": c.Pkcs12File = n.InnerText == "" ? null : n.InnerText; break;
							case "keyPassword": c.Password = n.InnerText; break;
						}
			if (c.Enabled && c.Pkcs12File != null && c.Password != null)
			{
				X509Certificate2 cert = new X509Certificate2(c.Pkcs12File, c.Password, X509KeyStorageFlags.Exportable);
				c.ServerCertificate = cert;
				c.KeyPair = (RSA)cert.PrivateKey;
			}
			return c;
		}
	}
}
