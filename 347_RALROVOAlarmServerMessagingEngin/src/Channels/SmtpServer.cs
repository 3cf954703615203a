/*
 * Email channel with two send paths chosen by UseOAuth2. One is a System.Net.Mail client with
 * optional user and password credentials. The other is a MailKit client authenticated with an
 * OAuth2 access token obtained through a stored refresh token. Initialize must run first: it
 * builds the client for the chosen path and sets m_Valid and Info.IsOk, and Send only logs an
 * error while m_Valid is false. Before every OAuth2 send, ConnectOAuth2SmtpClient reconnects and
 * re-authenticates as needed, and Finish disconnects that client.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Threading;
using System.Diagnostics;

using MimeKit;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.Util.Store;

using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels {
	[SerializationGuid("E06B4F62-79AC-4993-85EB-9C1B674A64A6")]
	public class SmtpServer: ChannelBase {
		private string m_Host;
		private int m_Port;
		private string m_Sender;
		private string m_User;
		private string m_Password;
		/// <summary>
		/// Volatile because Initialize creates it with double-checked locking on m_Lock.
		/// </summary>
		private volatile System.Net.Mail.SmtpClient m_SmtpClient;
		/// <summary>
		/// Written only by Initialize; Send refuses to send while it is false.
		/// </summary>
		private bool m_Valid;
		private string m_SecureConnection;
		private bool m_SecureAuthentication;

		// OAuth2 fields
		private bool m_UseOAuth2;
		private string m_ClientId;
		private string m_ClientSecret;
		private string m_Scopes;
		private string m_RefreshToken;
		/// <summary>
		/// Built once, on the first OAuth2 Initialize, and reused afterwards, so a later change to
		/// RefreshToken does not reach it.
		/// </summary>
		private UserCredential m_GoogleCredentials;
		/// <summary>
		/// Created lazily by ConnectOAuth2SmtpClient and kept connected across sends.
		/// </summary>
		private volatile MailKit.Net.Smtp.SmtpClient m_OAuth2SmtpClient;

		public string Host { get { return m_Host; } set { m_Host = value; } }
		public int Port { get { return m_Port; } set { m_Port = value; } }
		public string Sender { get { return m_Sender; } set { m_Sender = value; } }
		public string User { get { return m_User; } set { m_User = value; } }
		public string Password { get { return m_Password; } set { m_Password = value; } }
		public string SecureConnection { get { return m_SecureConnection; } set { m_SecureConnection = value; } }
		public bool SecureAuthentication { get { return m_SecureAuthentication; } set { m_SecureAuthentication = value; } }
		public bool UseAuthentication { get; set; }
		public bool UseOAuth2 { get { return m_UseOAuth2; } set { m_UseOAuth2 = value; } }
		public string ClientId { get { return m_ClientId; } set { m_ClientId = value; } }
		public string ClientSecret { get { return m_ClientSecret; } set { m_ClientSecret = value; } }
		public string Scopes { get { return m_Scopes; } set { m_Scopes = value; } }
		public string RefreshToken { get { return m_RefreshToken; } set { m_RefreshToken = value; } }

		private object m_Lock = new object();

		public SmtpServer() {
			LogCatType = "SMTP_CHANNEL";
		}

		internal override void Initialize() {
			// Validate server certificate
			ServicePointManager.ServerCertificateValidationCallback =
(sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

			if (UseOAuth2) {
				// The Scopes string is not split; it becomes a single-element list.
				IEnumerable<string> scopes = new List<string> { m_Scopes };

				var clientSecrets = new ClientSecrets {
					ClientId = m_ClientId,
					ClientSecret = m_ClientSecret
				};

				var flowInitializer = new GoogleAuthorizationCodeFlow.Initializer {
					DataStore = new FileDataStore("CredentialCacheFolder", false),
					Scopes = scopes,
					ClientSecrets = clientSecrets
				};

				var authenticationFlowHandler = new GoogleAuthorizationCodeFlow(flowInitializer);

				if (m_GoogleCredentials == null) {
					// The access token starts empty, so a usable one can only come from refreshing
					// with m_RefreshToken inside ConnectOAuth2SmtpClient.
					m_GoogleCredentials = new UserCredential(
						authenticationFlowHandler, "JalmeDor.AlarmServer.Messaging",
						new TokenResponse { TokenType = "Bearer", ExpiresInSeconds = 10, RefreshToken = m_RefreshToken, AccessToken = "" }
					);
				}

				// If connecting or authenticating fails here, the channel stays invalid until
				// Initialize runs again.
				Info.IsOk = m_Valid = ConnectOAuth2SmtpClient();
			}

			// OAuth2 forbids basic authentication, so the flags will be different
			else if (m_SmtpClient == null) {
				lock (m_Lock) {
					if (m_SmtpClient == null) {
						try {
							var t = new System.Net.Mail.SmtpClient(m_Host, m_Port);
							t.Credentials = UseAuthentication ? new NetworkCredential(m_User, m_Password) : null;
							// Use Ssl only if the channel is configured to use it and the user chose to securely authenticate...
							if (SecureAuthentication && SecureConnection.ToUpper() == "SSL")
								t.EnableSsl = true;

							Info.IsOk = true;
							m_Valid = true;
							m_SmtpClient = t;
						} catch (Exception e) {
							Trace.LogError(MessagingTraces.Channels, "An exception has occured during initialization of channel", e);
							Info.IsOk = false;
							m_Valid = false;
							// A default client is stored even on failure, so later Initialize
							// calls skip creation and m_Valid stays false.
							m_SmtpClient = new System.Net.Mail.SmtpClient();
						}
					}
				}
			}

			base.Initialize();
		}

		internal override void Check() {
		}

		internal override void Send(MessageDefinition msg) {
			Trace.LogTransition(MessagingTraces.Channels, msg.Originator, this);

			if (m_Valid) {

				if (!UseOAuth2) {
					try {
						// Email1 wins whenever it is non-null, even if empty. For example, Email1
						// "" with Email2 filled gives "" and only logs the warning.
						var to = msg.TargetUser.Email1 != null ? msg.TargetUser.Email1 : msg.TargetUser.Email2;
						if (to != null && to != string.Empty) {
							var mMessage = new MailMessage(m_Sender, to, msg.Subject, msg.Text);
							mMessage.Priority = MailPriority.High;
							m_SmtpClient.Send(mMessage);
							Trace.LogMessageSent(MessagingTraces.Channels, this, msg);
							Info.IsOk = true;
						} else {
							Trace.LogEvent(MessagingTraces.Channels, TraceEventType.Warning, LogCat,
								"user {0} has neither a first nor a second mail contact filled in its description",
								msg.TargetUser );
						};
					} catch (SmtpException e) {
						Info.IsOk = false;
						Trace.LogError(MessagingTraces.Channels, $"Sending mail to {msg.TargetUser.Name} SMTP exception", e);
					} catch (Exception e) {
						Trace.LogError(MessagingTraces.Channels, $"Sending mail to {msg.TargetUser.Name} exception", e);
					}

				} else {
					var to = msg.TargetUser.Email1 != null ? msg.TargetUser.Email1 : msg.TargetUser.Email2;

					// this step will reconnect the client if it is somehow disconnected
					Info.IsOk = ConnectOAuth2SmtpClient();

					var message = new MimeMessage();
					try {
						message.Subject = msg.Subject;
						message.Body = new TextPart(MimeKit.Text.TextFormat.Text) { Text = msg.Text };
						message.To.Add(MailboxAddress.Parse(to));
						message.From.Add(MailboxAddress.Parse(m_Sender));

						m_OAuth2SmtpClient.Send(message);
						Info.IsOk = true;
					}
					catch (ParseException e) {
						Trace.LogError(MessagingTraces.Channels, $"Creating mail message to {msg.TargetUser.Name} using oauth2 exception", e);
					}
					catch (Exception e) {
						Info.IsOk = false;
						Trace.LogError(MessagingTraces.Channels, $"Sending mail to {msg.TargetUser.Name} using oauth2 exception", e);
					}
				}
			} else {
				Trace.LogError(MessagingTraces.Channels, $"Couldn't send a mail, because the channel is not properly defined");
			}
		}

		internal override void Receive(out string message, out UserInfo user) {
			base.Receive( out message, out user );
		}

		internal override void Finish() {
			// Only the OAuth2 path ever creates this client, so the null-conditional skips it
			// otherwise.
			m_OAuth2SmtpClient?.Disconnect(true);

			base.Finish();
		}

		// private methods go here -----------------------------------------------------------
		private bool ConnectOAuth2SmtpClient() {
			// Brings the MailKit client to a connected and authenticated state. It returns false
			// only when connecting, refreshing or authenticating throws inside the outer try. A
			// failed NoOp probe, including on a client that was never connected, forces a
			// disconnect so the next step reconnects with SSL on connect.
			if (m_OAuth2SmtpClient == null) {
				m_OAuth2SmtpClient = new MailKit.Net.Smtp.SmtpClient();
			}

			// check if smtp client is still connected to smtp server
			try {
				// do a dummy expensive action that should fail exactly if connection is closed by the server
				m_OAuth2SmtpClient.NoOp();
			} catch (Exception) {
				m_OAuth2SmtpClient.Disconnect(true);
			}

			try {
				if (!m_OAuth2SmtpClient.IsConnected) {
					m_OAuth2SmtpClient.Connect(m_Host, m_Port, SecureSocketOptions.SslOnConnect);
					Trace.LogInformation(MessagingTraces.Channels,
						$"OAuth2: Smtp client connected",
						new object[] { });
				}

				if (!m_OAuth2SmtpClient.IsAuthenticated) {
					try {
						// If even checking expiry throws, the catch refreshes unconditionally. A
						// refresh that returns false is only logged.
						if (m_GoogleCredentials.Token.IsExpired(m_GoogleCredentials.Flow.Clock)) {
							// Runs the async refresh on the thread pool and blocks on Result until
							// it completes.
							var task = Task<bool>.Run(() => m_GoogleCredentials.RefreshTokenAsync(CancellationToken.None));
							if (!task.Result) {
								Trace.LogError(MessagingTraces.Channels, $"OAuth2: Cant refresh access token");
							}
						}
					} catch (Exception) {
						var task = Task<bool>.Run(() => m_GoogleCredentials.RefreshTokenAsync(CancellationToken.None));
						if (!task.Result) {
							Trace.LogError(MessagingTraces.Channels, $"OAuth2: Cant refresh access token");
						}
					}

					// An expired token is logged but still used. A rejected token then throws from
					// Authenticate, and the method returns false.
					if (m_GoogleCredentials.Token.IsExpired(m_GoogleCredentials.Flow.Clock)) {
						Trace.LogError(MessagingTraces.Channels, $"OAuth2: Access token is expired");
					}

					// XOAUTH2 mechanism, using the sender address as the user name.
					SaslMechanismOAuth2 oauth2 = new SaslMechanismOAuth2(m_Sender, m_GoogleCredentials.Token.AccessToken);
					m_OAuth2SmtpClient.Authenticate(oauth2);
					Trace.LogInformation(MessagingTraces.Channels,
						$"OAuth2: Smtp client authenticated",
						new object[] { });
				}
			}
			catch (Exception e) {
				Trace.LogError(MessagingTraces.Channels, "Exception when initializating OAuth2 SMTP client: $" + e.Message);
				return false;
			}

			return true;
		}
	}
}
