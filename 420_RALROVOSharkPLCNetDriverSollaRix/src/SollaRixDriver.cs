/*
 * Connects a PLC network server to HTTP devices that exchange encrypted, base64-encoded JSON.
 * SetChannel builds, for each configured device, read and write group contexts keyed by device id
 * and group id, plus a device context that holds a shared HTTP client, two Decoder transforms and
 * a write queue. ReadGroup GETs a group's path, decodes and decrypts the body, parses the JSON
 * into the group's values and packs them into a response frame. WriteGroup only queues the frame
 * with a fixed delay, and ExecuteWrite turns a queued item into an encrypted PUT. SetChannel must
 * run before reads and writes, and Stop drains the queues and sniffers.
 */
using System.Net.Http;
using System.Threading;
using System.IO;
using Task = System.Threading.Tasks.Task;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.SollaRix;
using RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.Communications.Drivers.Client.SollaRix;
using RALROVO.SharkPLC.NetDriver.BasicChannels;
using RALROVO.SharkPLC.NetDriver.Shared;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.NetDriver.SollaRix
{
	public class SollaRixDriver : INetDriver
	{
		/// <summary>
		/// The dictionaries start empty and are filled only by SetChannel. The logger stays null
		/// when the sink or its logger factory is null, which is why every log call uses ?.
		/// </summary>
		public SollaRixDriver(IntegrationDriverSection driverSection, INetServerSink serverSink)
		{
			m_DriverSection = driverSection;
			m_ServerSink = serverSink;
			m_Logger = serverSink?.LoggerFactory?.CreateLogger<SollaRixDriver>();
			m_DeviceContexts = new Dictionary<uint, DeviceContext>();
			m_DeviceReadGroupContext = new Dictionary<ulong, GroupContext<ZendetorGroupAddress, ZendetorVariableAddress>>();
			m_DeviceWriteGroupAccess = new Dictionary<ulong, GroupContext<ZendetorGroupAddress, ZendetorVariableAddress>>();
		}

		private readonly IntegrationDriverSection m_DriverSection;
		private readonly INetServerSink m_ServerSink;
		/// <summary>
		/// Every write that WriteGroup queues is given this ten-second delay.
		/// </summary>
		private readonly TimeSpan m_WriteDelay = TimeSpan.FromSeconds(10);

		//Contexts
		private NetReadWriteStreamChannel m_Channel;
		private readonly Dictionary<uint, DeviceContext> m_DeviceContexts;
		/// <summary>
		/// Keys put the device id in the upper 32 bits and the group id in the lower 32 bits. For
		/// example, device 3 and group 7 give 0x0000000300000007, so the same group id under
		/// different devices never collides.
		/// </summary>
		private readonly Dictionary<ulong, GroupContext<ZendetorGroupAddress, ZendetorVariableAddress>> m_DeviceReadGroupContext;
		private readonly Dictionary<ulong, GroupContext<ZendetorGroupAddress, ZendetorVariableAddress>> m_DeviceWriteGroupAccess;

		private readonly ILogger m_Logger;

		/// <summary>
		/// Copies the frame bytes from ValueOffset into the group's values and encodes them as an
		/// encrypted base64 body. The body is PUT to the item's base URI plus the group path. Only
		/// the status code is logged; the response body is not read.
		/// </summary>
		internal static async Task ExecuteWrite(WriteQueue.WriteQueueItemContent itemToWrite, Decoder encryptor, System.Net.Http.HttpClient httpClient, ILogger logger)
		{
			itemToWrite.GroupContext.SetValuesFromWriteFrame(itemToWrite.Buffer.AsSpan().Slice(itemToWrite.ValueOffset));
			string var = CreateValueFromWriteTelegram(encryptor, itemToWrite.GroupContext);
			using var content = new System.Net.Http.StringContent(var, Encoding.ASCII, "text/plain");
			using var response = await httpClient.PutAsync(itemToWrite.BaseUri + itemToWrite.GroupContext.GroupAddress.UriPath, content);
			logger?.LogTrace($"Response code: {response.StatusCode}");
		}

		/// <summary>
		/// Valid only after SetChannel has stored a channel.
		/// </summary>
		public uint ChannelId => m_Channel.ChannelId;

		/// <summary>
		/// Only a TcpClientChannel is accepted. The contexts are built before m_Channel is
		/// assigned, so a setup that throws leaves the previous channel in place.
		/// </summary>
		public void SetChannel(INetChannel channel)
		{
			if (channel is not NetReadWriteStreamChannel netChannel)
				throw new ArgumentException("Channel must be a NetReadWriteStreamChannel");
			if (netChannel is TcpClientChannel tcpChannel)
				CreateContextFromChannel(tcpChannel);
			else
				throw new ArgumentException("Invalid channel type " + netChannel.GetType()?.Name);
			m_Channel = netChannel;
		}

		private void CreateContextFromChannel(TcpClientChannel tcpChannel)
		{
			var parentUri = new Uri(string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/", tcpChannel.Ssl ? "https" : "http", tcpChannel.Host, tcpChannel.Port));
			// One client is shared by every device. Its default headers are cleared and set again,
			// and BaseAddress is null because every request uses an absolute URI built per device.
			var httpClient = m_ServerSink.HttpClientFactory.CreateClient("Zendetor");
			httpClient.DefaultRequestHeaders.Clear();
			httpClient.DefaultRequestHeaders.Add(HeaderNames.UserAgent, "TeleHeater/2.2.3");
			httpClient.DefaultRequestHeaders.Add(HeaderNames.Accept, "application/json");
			httpClient.BaseAddress = null;

			//Create all contexts for all devices
			foreach (var device in m_DriverSection.Devices)
			{
				// A single device with a different address type aborts the whole setup, and the
				// later devices are skipped.
				if (device.DeviceAddress is not ZendetorDeviceAddress zendetorDeviceAddress)
					throw new ArgumentException("Invalid device address type " + device.DeviceAddress.GetType().Name);
				foreach (var groupContext in device.VariableGroups)
				{
					//Add the read group contexts
					if (groupContext.GroupAddress is not ZendetorGroupAddress childGroupAddress)
						throw new ArgumentException("Invalid group address type " + groupContext.GroupAddress.GetType().Name);
					// A group must be either read-only or write-only; any other type throws. A
					// second group with the same device and group id overwrites the first.
					if (groupContext is ReadOnlyVariableGroup readOnlyVariableGroup)
						m_DeviceReadGroupContext[((ulong)zendetorDeviceAddress.DeviceId) << 32 | childGroupAddress.GroupId] = new GroupContext<ZendetorGroupAddress, ZendetorVariableAddress>(readOnlyVariableGroup);
					else if (groupContext is WriteOnlyVariableGroup writeOnlyVariableGroup)
						m_DeviceWriteGroupAccess[((ulong)zendetorDeviceAddress.DeviceId) << 32 | childGroupAddress.GroupId] = new GroupContext<ZendetorGroupAddress, ZendetorVariableAddress>(writeOnlyVariableGroup);
					else
						throw new ArgumentException("Invalid group type " + groupContext.GetType().Name);
				}

				//Device context is created so we can assume that this device exists. 
				m_DeviceContexts[device.DeviceAddress.DeviceId] = new DeviceContext(parentUri, zendetorDeviceAddress, httpClient, new Decoder(zendetorDeviceAddress.VendorId, zendetorDeviceAddress.DevicePassword, zendetorDeviceAddress.UserPassword, CryptoStreamMode.Write), new Decoder(zendetorDeviceAddress.VendorId, zendetorDeviceAddress.DevicePassword, zendetorDeviceAddress.UserPassword, CryptoStreamMode.Read), m_Logger, m_ServerSink);
			}
		}

		/// <summary>
		/// GetBuffer returns the whole underlying array, so the span is cut to the stream Length
		/// and then at the first zero byte. For example, decrypted bytes {"a":1} followed by two
		/// zero bytes parse only the first 7 bytes. Error-list groups deserialize into
		/// ErrorListData and all other groups into a name-to-element map. Each variable is then
		/// filled from whichever one was produced.
		/// </summary>
		private static void ParseResponseAndFillBuffer(Decoder transform, GroupContext<ZendetorGroupAddress, ZendetorVariableAddress> rgc)
		{
			//The stream must be filled with the response and the length must be proper
			{
				var span = transform.DestinationStream.GetBuffer().AsSpan().Slice(0, (int)transform.DestinationStream.Length);
				int index = span.IndexOf((byte)0);
				if (index >= 0)
					span = span.Slice(0, index);
				Dictionary<string, JsonElement>? valuesDictionary = null;
				ErrorListData? errors = null;
				if (rgc.GroupAddress.GroupContent == GroupContent.ErrorList)
					errors = JsonSerializer.Deserialize<ErrorListData>(span);
				else
					valuesDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(span);
				//We can enumerate the value dictionary for each value instead of doing the opposite
				for (int i = 0; i < rgc.SerializationInfos.Length; i++)
				{
					var serializationInfo = rgc.SerializationInfos[i];
					var address = rgc.Addresses[i];
					if(valuesDictionary is not null)
						ParseSimpleValues(valuesDictionary, serializationInfo, address);	
					if(errors is not null)
						ParseErrorList(errors.Value, serializationInfo, address);
				}
			}
		}

		private static void ParseErrorList(ErrorListData values, ValueWithSerializationInfo vi, ZendetorVariableAddress addr)
		{
			// True when the list holds an item whose Ccd equals the address's Ccd. The struct
			// equality compares that single field.
			vi.BoolValue = values.Contains(addr.Ccd);
		}

		/// <summary>
		/// A variable whose name is missing from the JSON keeps its previous value. For numbers, a
		/// failed TryGet leaves the out value at 0, so a fraction such as 2.5 read as UInt32 or
		/// Bool becomes 0 or false. String values always go through Transformations into
		/// UInt32Value, whatever the declared type. Other JSON kinds throw, and ReadGroup turns
		/// that into an error response.
		/// </summary>
		private static void ParseSimpleValues(Dictionary<string, JsonElement> valueDictionary, ValueWithSerializationInfo vi, ZendetorVariableAddress addr)
		{
			if (valueDictionary.TryGetValue(addr.VariableName, out var mValue))
			{
				switch (mValue.ValueKind)
				{
					case JsonValueKind.Number:
						switch (vi.ValueType)
						{
							case StTargetType.Int32:
								mValue.TryGetInt32(out int i);
								vi.Int32Value = i;
								break;
							case StTargetType.UInt32:
								mValue.TryGetUInt32(out uint ui);
								vi.UInt32Value = ui;
								break;
							case RALROVO.SharkPLC.ExecutableImage.StTargetType.Bool:
								mValue.TryGetUInt32(out uint bi);
								vi.BoolValue = bi != 0;
								break;
							case StTargetType.Real:
								mValue.TryGetSingle(out float r);
								vi.RealValue = r;
								break;
							default:
								throw new ArgumentException($"Unsupported variable type {vi.ValueType}");
						}
						break;
					case JsonValueKind.String:
						string st = mValue.GetString();
						vi.UInt32Value = Transformations.GetValueFromString(st, 5000, out bool stateError);
						break;
					default:
						throw new ArgumentException($"Unsupported value kind {mValue.ValueKind}");
				}
			}
		}

		/// <summary>
		/// An unknown device or group returns an error frame without any I/O. Any exception from
		/// HTTP, base64, decryption or JSON is caught and answered with a failed read response
		/// carrying no values.
		/// </summary>
		public async ValueTask<CommunicationFrame> ReadGroup(uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer)
		{
			//Make channel, device and group are ok
			if (m_DeviceContexts.TryGetValue(deviceId, out var ctx))
			{
				if (m_DeviceReadGroupContext.TryGetValue(((ulong)deviceId) << 32 | groupId, out var rgc))
				{
					try
					{
						using var response = await ctx.GetAsync(rgc.GroupAddress.UriPath);
						//Transform base64 data to cipher
						var responseBase64 = (await response.Content.ReadAsStringAsync()).Trim('\r', '\n');
						var values = Convert.FromBase64String(responseBase64);

						// The device's Decryptor streams are reused for every read. The source is
						// cut to length 0 before writing so bytes from a longer earlier response
						// cannot remain behind the new data.
						var transform = ctx.Decryptor;
						transform.SourceStream.SetLength(0);
						transform.SourceStream.Write(values, 0, values.Length);
						transform.Transform();
						ParseResponseAndFillBuffer(transform, rgc);
						return CommunicationFrame.CreateReadGroupResponse(false, m_ServerSink.UtcNow, protocolVersion, buffer, rgc.SerializationInfos);
					}
					catch (Exception ex)
					{
						return CommunicationFrame.CreateReadGroupResponse(true, m_ServerSink.UtcNow, protocolVersion, buffer, Span<ValueWithSerializationInfo>.Empty);
					}
				}
				else
				{
					return CommunicationFrame.CreateError(Function.READ_GROUP_RESPONSE, ErrorCode.GROUP_DOES_NOT_EXIST, buffer);
				}
			}
			else
			{
				return CommunicationFrame.CreateError(Function.READ_GROUP_RESPONSE, ErrorCode.DEVICE_DOES_NOT_EXIST, buffer);
			}
		}

		/// <summary>
		/// A success response only means the write was queued, not that it reached the device. Only
		/// a write group holding exactly one value can be queued; otherwise the exception is caught
		/// and a failed write response is returned.
		/// </summary>
		public async ValueTask<CommunicationFrame> WriteGroup(uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer, int valueOffset)
		{
			//Make channel, device and group is ok
			if (m_DeviceContexts.TryGetValue(deviceId, out var ctx))
			{
				if (m_DeviceWriteGroupAccess.TryGetValue(((ulong)deviceId) << 32 | groupId, out var wgc))
				{
					try
					{
						if(wgc.SerializationInfos.Length != 1)
							throw new ArgumentException("Exactly one element can be in a write group.");
						ctx.AddOrUpdateToWriteQueue(wgc, buffer, valueOffset, m_WriteDelay);
						return CommunicationFrame.CreateWriteGroupResponse(false, m_ServerSink.UtcNow, buffer);
					}
					catch (Exception ex)
					{
						return CommunicationFrame.CreateWriteGroupResponse(true, m_ServerSink.UtcNow, buffer);
					}
				}
				else
				{
					return CommunicationFrame.CreateError(Function.WRITE_GROUP_QUERY, ErrorCode.GROUP_DOES_NOT_EXIST, buffer);
				}
			}
			else
			{
				return CommunicationFrame.CreateError(Function.WRITE_GROUP_QUERY, ErrorCode.DEVICE_DOES_NOT_EXIST, buffer);
			}

		}

		/// <summary>
		/// Serializes the group's single value as a one-entry JSON object, encrypts it and returns
		/// it as base64. For example, a UInt32 value 5 for the name t becomes {"t":5}.
		/// </summary>
		private static string CreateValueFromWriteTelegram(Decoder transform, GroupContext<ZendetorGroupAddress, ZendetorVariableAddress> wgc)
		{
			object? val;
			var serializationInfo = wgc.SerializationInfos[0];
			var address = wgc.Addresses[0];
			switch (serializationInfo.ValueType)
			{
				case StTargetType.Int32:
					val = serializationInfo.Int32Value;
					break;
				case StTargetType.UInt32:
					val = serializationInfo.UInt32Value;
					break;
				case RALROVO.SharkPLC.ExecutableImage.StTargetType.Bool:
					val = serializationInfo.BoolValue;
					break;
				case StTargetType.Real:
					val = serializationInfo.RealValue;
					break;
				default:
					throw new ArgumentException($"Unsupported variable type {serializationInfo.ValueType}");
			}
			// For string-valued addresses, the numeric UInt32Value is converted by Transformations
			// into the string that is sent. This replaces the typed value chosen above, whatever
			// ValueType is.
			if (address.ValueType == RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.ValueType.StringValue)
				val = Transformations.GetStringFromValue(serializationInfo.UInt32Value, "", out var mValue);
			// A new dictionary is made for each call, so encodes running at the same time cannot
			// mix their entries and only this one variable is serialized.
			var valueSetterDictionary = new Dictionary<string, object>();
			valueSetterDictionary[address.VariableName] = val;
			var var = JsonSerializer.Serialize(valueSetterDictionary);

			// Reset to zero length so a shorter payload does not carry on with bytes from an
			// earlier, longer one.
			transform.SourceStream.SetLength(0);
			transform.SourceStream.Write(Encoding.ASCII.GetBytes(var), 0, Encoding.ASCII.GetByteCount(var));
			transform.Transform();
			return Convert.ToBase64String(transform.DestinationStream.ToArray(), 0, (int)transform.DestinationStream.Length);
		}

		/// <summary>
		/// Stops every write queue and MAC sniffer at once and waits for all of them. Only then are
		/// the decryptors disposed and the queues destroyed. Exceptions from each cleanup step are
		/// swallowed so one failure does not stop the rest.
		/// </summary>
		public async Task Stop()
		{
			var tasks = new List<Task>();
			if (m_DeviceContexts?.Count > 0)
			{
				foreach (var ctx in m_DeviceContexts)
				{
					tasks.Add(ctx.Value.WriteQueue.Stop());
					if (ctx.Value.MacSniffer != null)
						tasks.Add(ctx.Value.MacSniffer.Stop());
				}
				await Task.WhenAll(tasks);
				foreach (var ctx in m_DeviceContexts)
				{
					try
					{
						ctx.Value.Decryptor.Dispose();
					}
					catch
					{
					}
					try
					{
						ctx.Value.WriteQueue.Destroy();
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Matches JSON of the shape {"values":[{"ccd":n},...]}.
		/// </summary>
		private struct ErrorListData
		{
			[JsonPropertyName("values")] 
			public List<ErrorListItem> Values { get; set; }

			/// <summary>
			/// A null Values list counts as not containing the code.
			/// </summary>
			internal bool Contains(uint ccd) => Values?.Contains(new ErrorListItem() { Ccd = ccd }) ?? false;
			
			
			internal struct ErrorListItem
			{
				[JsonPropertyName("ccd")]
				public uint Ccd { get; set; }
			}
		}

		/// <summary>
		/// When a single address is parsed, Start and End are equal, so a range includes both of
		/// its ends.
		/// </summary>
		internal struct IpAddressRange
		{
			public uint Start;
			public uint End;
		}

		/// <summary>
		/// Per-device state: the shared HTTP client, the read Decryptor, the write queue, and an
		/// optional sniffer that can move the device to a new IP address.
		/// </summary>
		private class DeviceContext
		{
			private readonly ILogger m_Logger;
			private readonly System.Net.Http.HttpClient m_HttpClient;
			public readonly Decoder Decryptor;
			public readonly WriteQueue WriteQueue;
			public readonly MacAddressSniffer? MacSniffer;
			/// <summary>
			/// The suffix means this field is read and replaced only while m_UriLock is held.
			/// </summary>
			private Uri m_BaseHttpUri_ReqUriLock;
			private readonly object m_UriLock = new();

			public DeviceContext(Uri baseHttpuri, ZendetorDeviceAddress zendetorDeviceAddress, System.Net.Http.HttpClient httpClient, Decoder encryptor, Decoder decryptor, ILogger logger, INetServerSink serverSink)
			{
				m_Logger = logger;
				m_BaseHttpUri_ReqUriLock = baseHttpuri;
				m_HttpClient = httpClient;
				Decryptor = decryptor;
				WriteQueue = new WriteQueue(encryptor, httpClient, serverSink, logger);
				if (zendetorDeviceAddress.LookForIpByMac)
				{
					m_Logger?.LogInformation("MAC address sniffer will be used for device " + zendetorDeviceAddress.DeviceMacAddress);
					MacSniffer = new MacAddressSniffer(
						logger,
						zendetorDeviceAddress.DeviceMacAddress,
						CreateAddressRanges(zendetorDeviceAddress.IpAddresses),
						zendetorDeviceAddress.ArpFileName,
						zendetorDeviceAddress.ArpFileHwAddressHeaderName,
						zendetorDeviceAddress.ArpFileHwAddressLength,
						zendetorDeviceAddress.ArpFileIpAddressHeaderName,
						zendetorDeviceAddress.ArpFileIpAddressLength,
						zendetorDeviceAddress.PingTimeoutMs,
						zendetorDeviceAddress.ScanDetectionTimeout);
				}
			}

			/// <summary>
			/// Accepts a comma-separated list of single addresses or "start-end" pairs, for example
			/// "a-b,c" gives two ranges. Entries that do not parse, that have more than two
			/// dash-separated parts, or whose conversion reports failure are skipped without error.
			/// </summary>
			private static IpAddressRange[] CreateAddressRanges(string ipAddresses)
			{
				var ranges = new List<IpAddressRange>();
				//IPADRESS-IPADRESS,IPADRESS-IPADRESS.
				//IPADRESS
				if (ipAddresses?.Length > 0)
				{
					foreach (var addrRanges in ipAddresses.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					{
						var split = addrRanges.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
						if (split != null && split.Length > 0)
						{
							split[0] = split[0].Trim();
							if (split.Length == 1)
							{
								if (System.Net.IPAddress.TryParse(split[0], out var ipAddress))
								{
									bool result = false;
									uint ip = FastBitConverter.ReadHiLoUInt32(ipAddress.GetAddressBytes(), ref result);
									if (result)
										ranges.Add(new IpAddressRange() { Start = ip, End = ip });
								}
							}
							else if (split.Length == 2)
							{
								split[1] = split[1].Trim();
								if (System.Net.IPAddress.TryParse(split[0], out var ipAddress1))
								{
									if (System.Net.IPAddress.TryParse(split[1], out var ipAddress2))
									{
										bool result1 = false;
										bool result2 = false;
										uint ip1 = FastBitConverter.ReadHiLoUInt32(ipAddress1.GetAddressBytes(), ref result1);
										uint ip2 = FastBitConverter.ReadHiLoUInt32(ipAddress2.GetAddressBytes(), ref result2);
										if (result1 & result2)
											ranges.Add(new IpAddressRange() { Start = ip1, End = ip2 });
									}
								}
							}
						}
					}
				}
				return ranges.ToArray();
			}

			private string GetAbsoluteUri(string uriPath)
			{
				string var;
				string? ipAddress = MacSniffer?.IpAddress_ReqLock;
				lock (m_UriLock)
				{
					if (ipAddress != null && m_BaseHttpUri_ReqUriLock.Host != ipAddress)
					{
						m_BaseHttpUri_ReqUriLock = new Uri(string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/", m_BaseHttpUri_ReqUriLock.Scheme, ipAddress, m_BaseHttpUri_ReqUriLock.Port));
						m_Logger?.LogInformation($"Changing the url to {m_BaseHttpUri_ReqUriLock}");
					}
					var = m_BaseHttpUri_ReqUriLock.ToString() + uriPath;
				}
				return var;
			}

			/// <summary>
			/// Only exceptions from HttpClient.GetAsync mark a communication problem on the
			/// sniffer. A non-success status code does not throw there, so it counts as success.
			/// The exception is rethrown so ReadGroup answers with an error response.
			/// </summary>
			internal async Task<System.Net.Http.HttpResponseMessage> GetAsync(string uriPath)
			{
				var uri = GetAbsoluteUri(uriPath);
				try
				{
					var var = await m_HttpClient.GetAsync(uri);
					MacSniffer?.SetCommProblem(false);
					return var;
				}
				catch
				{
					MacSniffer?.SetCommProblem(true);
					m_Logger?.LogTrace("Invalid communication with " + uri);
					throw;
				}
			}

			/// <summary>
			/// Passes the base URI with an empty path, so the queued item uses the device's address
			/// at the time it is queued.
			/// </summary>
			internal void AddOrUpdateToWriteQueue(GroupContext<ZendetorGroupAddress, ZendetorVariableAddress> wgc, Memory<byte> buffer, int valueOffset, TimeSpan writeDelay)
			{
				WriteQueue.AddOrUpdate(wgc, GetAbsoluteUri(string.Empty), buffer, valueOffset, writeDelay);
			}
		}
	}
}
