/*
 * Exposes messaging over a single-instance WCF service hosted once in the static constructor and
 * shared by every WcfChannel. Remote callers use Write to queue inbound messages and Read to take
 * outbound ones. WcfChannel wraps another channel. Send forwards to it, then adds the message to
 * the outbound queue; Receive prefers the wrapped channel's message and otherwise takes the first
 * inbound message addressed to the original channel's Id.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Collections.Generic;

using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;

using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.AlarmServer.Messaging.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels {
	[ServiceBehavior(Namespace = "http://messaging.example/messaging-service", ConcurrencyMode = ConcurrencyMode.Multiple,
	 InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
	public class ChannelImpl : IReadWriteChannel {
		public readonly SynchronizedCollection<MessageDefinition> InMessages = new SynchronizedCollection<MessageDefinition>(new object());
		public readonly SynchronizedCollection<MessageDefinition> OutMessages = new SynchronizedCollection<MessageDefinition>(new object());

		/// <summary>
		/// Removes and returns the oldest outbound text with its gate id. It returns null with a
		/// null channelId when the queue is empty. The SyncRoot lock keeps read and remove
		/// together.
		/// </summary>
		public string Read( out string channelId ) {
			string txt = null;
			channelId = null;
			lock ( OutMessages.SyncRoot ) {
				if ( OutMessages.Count > 0 ) {
					MessageDefinition msg = OutMessages[ 0 ];
					txt = msg.Text;
					channelId = msg.PreferredGateId;
					OutMessages.RemoveAt( 0 );
				}
			}
			return txt;
		}

		public void Write( UserInfo ui, string msg, string channelId ) {
			MessageDefinition nmsg = new MessageDefinition();
			nmsg.Originator = ui;
			nmsg.PreferredGateId = channelId;
			nmsg.Text = msg;
			nmsg.Subject = "";
			InMessages.Add( nmsg );
		}
	}

	public class WcfChannel : ChannelBase {
		public static readonly ServiceHost remoteConsoleHost;
		public static readonly ChannelImpl ChannelImpl;

		IEnumerable<MessageDefinition> m_InMessages;
		ChannelBase m_WrappedChannel;

		static WcfChannel() {
			ChannelImpl = new ChannelImpl();
			remoteConsoleHost = new ServiceHost( ChannelImpl );
			remoteConsoleHost.Open();
		}
		/// <summary>
		/// Delegated to the wrapped channel, so both the Id filter and Info follow whatever channel
		/// it reports.
		/// </summary>
		internal override ChannelBase OriginalChannel {
			get {
				return m_WrappedChannel.OriginalChannel;
			}
		}
		public override ChannelInfo Info {
			get {
				return OriginalChannel.Info;
			}
		}

		public WcfChannel( string id, ChannelBase wrappedChannel ) {
			m_WrappedChannel = wrappedChannel;
			Id = id;
			LogCatType = "WCF_CHANNEL";
			// The query is lazy: each enumeration rescans the live collection and rereads
			// OriginalChannel.Id.
			m_InMessages = ChannelImpl.InMessages.Where( x => x.PreferredGateId == OriginalChannel.Id );
		}

		internal override void Receive(out string message, out UserInfo user) {
			m_WrappedChannel.Receive( out message, out user );
			if ( message != null )
				return;
			if ( Finished ) return;
			MessageDefinition msg = null;
			// Holding SyncRoot across the find and the Remove keeps two concurrent Receive calls
			// from taking the same message.
			lock ( ChannelImpl.InMessages.SyncRoot ) {
				msg = m_InMessages.FirstOrDefault();
				if ( msg != null ) {
					ChannelImpl.InMessages.Remove( msg );
					message = msg.Text;
					user = msg.OriginatorUser;
				}
			}
		}

		internal override void Send(MessageDefinition msg) {
			if ( Finished ) return;
			// If the wrapped send throws, nothing is added to the outbound queue.
			m_WrappedChannel.Send( msg );
			ChannelImpl.OutMessages.Add( new MessageDefinition( msg ) );
		}


	}
}
