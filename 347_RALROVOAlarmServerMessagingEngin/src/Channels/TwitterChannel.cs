/*
 * Sends Twitter direct messages to a user's Twitter handle and polls incoming direct messages into
 * a local queue. Credentials are checked at Initialize and, until they pass, rechecked before
 * every send or poll; once verified the flag is never cleared. Receive hands out one queued
 * message per call and polls the server only when the queue is empty. A poll also requires 80
 * seconds since the last poll or failed check.
 */
using System;
using System.Collections.Generic;
using Twitterizer.Framework;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels {
	[SerializationGuid("1D510EAC-6AE1-44fb-A5D2-4F55A7E214EF")]
	public class TwitterChannel: ChannelBase {
		public string Name = "";
		public string Password = "";
		// if previous receive attemp returned an error, we withheld from accessing twitter server for the next m_ReceiveBannedTimeout secs
		DateTime m_LastReceiveStamp;
		/// <summary>
		/// Newest creation time seen so far. It starts at Initialize, so messages created earlier
		/// are never queued.
		/// </summary>
		DateTime m_ReceiveStartTime;
		readonly TimeSpan m_ReceiveBannedTimeout = TimeSpan.FromSeconds( 80 );
		/// <summary>
		/// First-in, first-out queue filled by polling and drained by Receive.
		/// </summary>
		IList<TwitterStatus> m_ReceivedStatus = new List<TwitterStatus>();
		bool m_ChannelCredentialsVerified;
		public TwitterChannel() {
			LogCatType = "TWITTER_CHANNEL";
		}
		internal override void Initialize()
		{
			m_ChannelCredentialsVerified = Twitter.VerifyCredentials( Name, Password );
			m_ReceiveStartTime = DateTime.UtcNow;
			m_LastReceiveStamp = DateTime.UtcNow;
			base.Initialize();
		}

		internal override void Send(MessageDefinition msg) {
			if (Finished) return;
			try {
				// The short-circuit contacts the server only while unverified, and the assignment
				// caches a success.
				if ( m_ChannelCredentialsVerified || ( m_ChannelCredentialsVerified = Twitter.VerifyCredentials( Name, Password ) ) ) {
					Trace.LogTransition(MessagingTraces.Channels, msg.Originator, this);
					if (msg.TargetUser.Twitter != null && msg.TargetUser.Twitter != string.Empty) {
						var dmm = new TwitterDirectMessageMethods( Name, Password );
						dmm.New( msg.TargetUser.Twitter, msg.Text );
						Trace.LogMessageSent(MessagingTraces.Channels, this, msg);
					} else {
						Trace.LogEvent(MessagingTraces.Channels, System.Diagnostics.TraceEventType.Warning, LogCat,
							"user {0} has not set twitter contact", msg.TargetUser);
					};
				} else {
					// The password is masked as "***" in the log.
					Trace.LogError( MessagingTraces.Channels, string.Format( "Invalid credentials {0}@{1} for channel", Name, "***" ) );
				}
			}
			catch (Exception ex) {
				Trace.LogError(MessagingTraces.Channels, "An exception has occured during sending a message", ex);
			}
		}

		internal override void Receive(out string message, out UserInfo user) {
			base.Receive( out message, out user );
			if ( Finished ) return;
			if ( m_ReceivedStatus.Count > 0 ) {
				TwitterStatus status = m_ReceivedStatus[ 0 ];
				m_ReceivedStatus.RemoveAt( 0 );
				message = status.Text;
				user = new UserInfo();
				user.Twitter = status.TwitterUser.ScreenName;
				Trace.LogInformation( MessagingTraces.Channels, "\n\tgot MESSAGE\n\t\t\"{0}\"\n\tFROM\n\t\t{1}\n",
					message, status.TwitterUser.ScreenName );
            } else {
				try {
					// The gap applies after every poll, successful or not, because the stamp is
					// updated before the server call at 409 and after a failed credential check at
					// 424.
					if ( System.DateTime.UtcNow - m_LastReceiveStamp > m_ReceiveBannedTimeout ) {
						if ( m_ChannelCredentialsVerified || ( m_ChannelCredentialsVerified = Twitter.VerifyCredentials( Name, Password ) ) ) {
							m_LastReceiveStamp = DateTime.UtcNow;
							var parameters = new TwitterParameters();
							parameters.Add( TwitterParameterNames.SinceDate, m_ReceiveStartTime );
							var t = new Twitter( Name, Password );
							TwitterStatusCollection tStatus = t.DirectMessages.DirectMessages( parameters );
							if ( tStatus.Count > 0 ) {
								DateTime since = m_ReceiveStartTime;
								foreach ( TwitterStatus status in tStatus ) {
									// Filters again against the value at the start of this poll.
									// For example, with since 10:00 and statuses at 10:00 and
									// 10:05, only 10:05 is queued.
									if ( status.Created > since ) {
										// Keeps the maximum, so the start time ends at the newest
										// status regardless of the order returned.
										m_ReceiveStartTime = status.Created >= m_ReceiveStartTime ? status.Created : m_ReceiveStartTime;
										m_ReceivedStatus.Add( status );
									}
								}
							}
						} else {
							m_LastReceiveStamp = DateTime.UtcNow;
							Trace.LogError( MessagingTraces.Channels, string.Format( "Invalid credentials {0}@{1} for channel", Name, "***" ) );
						}
					}
				} catch ( Exception ex ) {
					Trace.LogError( MessagingTraces.Channels, "An exception has occured during receiving a message", ex );
				}
			}
		}
	}

}
