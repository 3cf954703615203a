/*
 * Turns a configured channel section into drivers bound to channels. CreateDrivers dispatches on
 * the section's runtime type, asks the caller's driverCreator for a driver built from the driver
 * section, then builds a matching serial or TCP client channel and attaches it with SetChannel. A
 * serial section yields one driver, and a TCP section yields one driver per endpoint. Any other
 * section type returns null rather than an empty sequence, so callers must check for it.
 */
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.NetDriver.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.NetDriver.BasicChannels {
	public class BasicNetChannelFactory : INetChannelFactory {

		private readonly ILoggerFactory m_LoggerFactory;


		/// <summary>
		/// Allocates a new array on each read and lists exactly the two section types that
		/// CreateDrivers handles.
		/// </summary>
		public IEnumerable<Type> SupportedChannelTypes => new Type[] { typeof(TcpChannelSection), typeof(SerialChannelSection) };

		public BasicNetChannelFactory(ILoggerFactory loggerFactory) {
			m_LoggerFactory = loggerFactory;
		}

		public IEnumerable<INetDriver> CreateDrivers(ChannelSection channelSection, INetServerSink serverSink, Func<IntegrationDriverSection, INetServerSink, INetDriver> driverCreator) {
			switch (channelSection) {
				case TcpChannelSection tcpSection:
					return CreateFromTcpChannelSection(tcpSection, serverSink, driverCreator);

				case SerialChannelSection serialSection:
					return CreateFromSerialChannelSection(serialSection, serverSink, driverCreator);

				default:
					return null;
			}
		}

		/// <summary>
		/// This is an iterator, so driverCreator runs and the null check throws only when the
		/// result is first enumerated, not when CreateDrivers returns.
		/// </summary>
		private IEnumerable<INetDriver> CreateFromSerialChannelSection(SerialChannelSection serialSection, INetServerSink serverSink, Func<IntegrationDriverSection, INetServerSink, INetDriver> driverCreator) {
			var driver = driverCreator(serialSection.DriverSection as IntegrationDriverSection, serverSink);
			if (driver == null) {
				throw new ArgumentNullException("driver", $"Invalid driver configuration: {serialSection.DriverSection}");
			}
			// The section's ChannelId serves as both the channel id and the parent id.
			var channel = new SerialClientChannel(serialSection.ChannelId, serialSection.ChannelId, serialSection.SerialPortParameters);

			driver.SetChannel(channel);

			yield return driver;
		}

		private IEnumerable<INetDriver> CreateFromTcpChannelSection(TcpChannelSection tcpSection, INetServerSink serverSink, Func<IntegrationDriverSection, INetServerSink, INetDriver> driverCreator) {
			// Unlike the serial path, this runs eagerly: every endpoint is processed before
			// returning, so one bad endpoint throws and none of the drivers built for earlier
			// endpoints are returned.
			var result = new List<INetDriver>();
			foreach (var endpoint in tcpSection.EndPoints) {
				TcpClientChannel channel;
				switch (endpoint) {
					case TcpUdpIPEndPoint v4Ep:
						channel = new TcpClientChannel(v4Ep);
						break;

					case TcpUdpDnsEndPoint dnsEp:
						channel = new TcpClientChannel(dnsEp);
						break;

					default:
						throw new ArgumentException($"Invalid endpoint: {endpoint}");
				}

				var driver = driverCreator(endpoint.DriverSection as IntegrationDriverSection, serverSink);
				if (driver == null) {
					throw new ArgumentNullException("driver", $"Invalid driver configuration: {endpoint.DriverSection}");
				}
				driver.SetChannel(channel);
				result.Add(driver);
			}

			return result;
		}

	}
}
