/*
 * Runs a Windows service that hosts a Mono web server over the webpanel folder beside the
 * executable. OnStart reads the settings file, choosing TLS or plain HTTP, starts the
 * ApplicationServer and then sends one request to localhost to exercise it. OnStop stops the
 * server. In secure mode the private key sits in the static m_key, which GetPrivateKey hands back
 * to the web source on demand, so it must be assigned before that source is built. Progress and
 * errors go to the event log.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using Mono.WebServer;
using Mono.Security.Protocol.Tls;
using System.Net.Security;
using System.Security.Cryptography;

namespace RALROVO.AlvoTix.WebServer.WinService
{
	public class WebServerService : System.ServiceProcess.ServiceBase
	{
		/// <summary>
		/// Assigned in OnStart only in secure mode, so it stays null in normal mode.
		/// </summary>
		static System.Security.Cryptography.RSA m_key;
		private ApplicationServer m_app_server;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Created once and reused, so repeated starts assign the same delegate instance to the
		/// process-wide ServicePointManager setting.
		/// </summary>
		private static RemoteCertificateValidationCallback s_certificate_validation_callback;

		// Static method. It is compliant with the delegate's signature.
		static System.Security.Cryptography.AsymmetricAlgorithm GetPrivateKey (System.Security.Cryptography.X509Certificates.X509Certificate certificate, string targetHost)
		{
			// Ignores both arguments, so every certificate and host gets the same key.
			return m_key;
		}


		// The main entry point for the process
		static void Main()
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;
	
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new WebServerService() };

			// Blocks while the service runs, dispatching control requests to OnStart and OnStop.
			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}


		public WebServerService()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// WebServerService
			// 
			this.AutoLog = false;
			this.ServiceName = "AlvoTixWebPanel";

		}
		#endregion

		protected override void OnStart(string[] args)
		{
			try
			{
				// Resolves to "<exe folder>\webpanel\alvotix_ws.config", the same folder later
				// served as the site root.
				string config_name = string.Format("{0}{1}webpanel{1}alvotix_ws.config", 
					Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), 
					Path.DirectorySeparatorChar);
				WebServerConfiguration web_config = 
					WebServerConfiguration.GetSecuritySettingsFromConfig(config_name,
					"RALROVO.AlvoTix.WebServer.WinService.Resources.alvotix_ws.config.default");

				Mono.WebServer.WebSource web_source = null;
				string check_via = @"http://";
				// Secure mode needs the enabled flag, a PKCS#12 file and a password; lacking any
				// one of these falls back to plain HTTP on the same port.
				if (web_config.Enabled && web_config.Pkcs12File != null && web_config.Password != null)
				{
					m_key = web_config.KeyPair;
					web_source = new Mono.WebServer.XSPWebSource(IPAddress.Any, web_config.Port, 
						web_config.Protocol, web_config.ServerCertificate, new PrivateKeySelectionCallback (GetPrivateKey),
						web_config.AcceptClientCertificates, web_config.RequireClientCertificates);
					check_via = @"https://";
					EventLogAccess.WriteEntry(string.Format("Started in secure mode. Port {0}", web_config.Port),
						System.Diagnostics.EventLogEntryType.Information);
				}
				else
				{
					web_source = new Mono.WebServer.XSPWebSource(IPAddress.Any, web_config.Port);
					check_via = @"http://";
					EventLogAccess.WriteEntry(string.Format("Started in normal mode. Port {0}", web_config.Port),
						System.Diagnostics.EventLogEntryType.Information);
				}

				check_via += @"localhost:" + XmlConvert.ToString(web_config.Port);
				m_app_server = new ApplicationServer(web_source);

				string root_dir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)
					+ Path.DirectorySeparatorChar + "webpanel";

				// Maps the URL root "/" to the webpanel folder, the same folder that holds the
				// settings file.
				m_app_server.AddApplication(null, -1, "/", root_dir);
				m_app_server.Start(false);
				// The callback is installed before the self-request, so the HTTPS request to
				// localhost can pass certificate validation.
				if (s_certificate_validation_callback == null)
				{
					s_certificate_validation_callback = new RemoteCertificateValidationCallback (RemoteServerCertificateValidationCallback);
				}
				ServicePointManager.ServerCertificateValidationCallback = s_certificate_validation_callback;
				try
				{
					WebRequest request = WebRequest.Create (check_via);
					// Any failure of this self-request is swallowed, so the "working" entry is
					// written even when it failed.
					using(request.GetResponse ()) {}
				}
				catch (Exception)
				{
				}
				EventLogAccess.WriteEntry("Web server is working. Root directory: " + root_dir,
					System.Diagnostics.EventLogEntryType.Information);
			}
			catch (Exception exc)
			{
				// The exception is logged instead of rethrown, so OnStart still returns normally.
				EventLogAccess.WriteEntry("Exception: " + exc.Message,
					System.Diagnostics.EventLogEntryType.Error);
				EventLogAccess.WriteEntry("Web server is stopped.",
					System.Diagnostics.EventLogEntryType.Error);
			}
		}

		protected override void OnStop()
		{
			// Null when OnStart failed before creating the server.
			if (m_app_server != null) m_app_server.Stop();
			EventLogAccess.WriteEntry("Stopped", System.Diagnostics.EventLogEntryType.Information);
		}

		private static bool RemoteServerCertificateValidationCallback(object sending_object,
			System.Security.Cryptography.X509Certificates.X509Certificate certificate,X509Chain chain, SslPolicyErrors ssl_policy_errors)
		{
			// With no errors, the certificate is accepted; otherwise it is accepted only when the
			// sender is an HttpWebRequest with a loopback URI, such as the localhost self-request.
			if (ssl_policy_errors == SslPolicyErrors.None) return true;
			HttpWebRequest request = sending_object as HttpWebRequest;
			return request != null && request.RequestUri != null && request.RequestUri.IsLoopback;
		}

	}
}
