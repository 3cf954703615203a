/*
 * Test channel that emulates a gateway. Send only waits the configured latency and logs. Receive
 * produces a fixed reply from a fixed user at random, at most once per elapsed interval, depending
 * on the configured receive rate. m_NextIssueTime is shared by concurrent Receive calls.
 */
using System;
using System.Threading;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels {
	public class DummyChannel: ChannelBase {
		/// <summary>
		/// Starts at construction time, so the first Receive after it has passed may sample.
		/// </summary>
		long m_NextIssueTime = DateTime.UtcNow.Ticks;
		Random rand = new Random();
		public DummyChannel(string id) {
			Id = id;
			LogCatType = "DUMMY_CHANNEL";
		}

		internal override void Send(MessageDefinition msg) {
			System.Threading.Thread.Sleep(MessagingSettings.TestChannelLatency);
			Trace.LogTransition(MessagingTraces.Channels, msg.Originator, this);
			Trace.LogMessageSent(MessagingTraces.Channels, this, msg);
		}

		internal override void Receive(out string message, out UserInfo user) {
			base.Receive(out message, out user);
			double fr = MessagingSettings.TestChannelReceiveRate;
			// Just an emulation, implented as poisson distribution
			if (fr > 0) {
				long last = Interlocked.Read(ref m_NextIssueTime);
				if (last < DateTime.UtcNow.Ticks) {
					long nextValue = (DateTime.UtcNow + TimeSpan.FromSeconds(1)).Ticks;
					// Only the caller whose compare-and-exchange succeeds samples; a losing caller
					// returns with whatever base.Receive produced.
					if (Interlocked.CompareExchange(ref m_NextIssueTime, nextValue, last) != last) return;
					double lambda = TimeSpan.FromTicks(nextValue - last).Seconds;

					double p = Math.Pow(Math.E, -fr*lambda);
					double sample = rand.NextDouble();
					// The accepted band has width 1 - p, so a message appears with probability 1 -
					// p. A rate of zero or less skips sampling entirely.
					if(sample > p/2 && sample <= 1 - p/2) {
						message = "ok s0";
						user = new UserInfo(){ Name = "some_user" };
					}
				}
			}
		}
		internal override void Check() {
			base.Check();
		}
	}
}
