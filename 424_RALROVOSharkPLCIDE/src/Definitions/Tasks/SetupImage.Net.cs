/*
 * Adds the network communication parts of an executable image at deploy time. A registered deploy
 * task runs for each controller whose image has integration channels. For each one it builds a
 * central TCP channel with a signaling endpoint and a port-monitor endpoint, both aimed at the
 * controller's configured net server host and port. Separately,
 * CreateRtNetChannelsFromIntegrationChannels turns each integration channel into a callback
 * channel. A factory, looked up by the channel's runtime type, supplies driver sections, and
 * CreateChannelForDriver copies each driver's groups into a net driver section. It numbers
 * devices, groups and byte offsets and writes those numbers back into the source addresses.
 */
using System;
using System.Collections.Generic;
using System.Net;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using IOBinaryParsingBaseParameters = RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static class SetupImageNetHelpers
	{
		public static void CreateRtNetSignalingAndPMChannel(DeployTaskParameters deployParams)
		{
		    var centralChannelSection = new TcpChannelSection(deployParams.Image, 7, 0);
		    var netDriverEndpoint = new DnsEndPoint(ControllerPropertiesHwBase.NetServerHostname.Get(deployParams.Controller), ControllerPropertiesHwBase.NetServerPort.Get(deployParams.Controller));

            if (centralChannelSection != null) {
                var signalingRtNetDriverSection = new RtNetDriverSignalingSection(deployParams.Image, 1);
                // Both endpoints share the same channel section and server endpoint. They differ
                // only in their driver section and in the first TimeSpan argument: 10 seconds for
                // signaling, 30 for port monitoring.
                var netSignalingEndpoint = RealTimeChannelDeployHelper.CreateTcpUdpEndpoint(centralChannelSection, netDriverEndpoint, 0, TimeSpan.FromSeconds(10), TimeSpan.Zero, 0,
                                                                                   signalingRtNetDriverSection);

                var rtNetDriverPortMonitorSection = new RtNetDriverPortMonitorSection(deployParams.Image, 1);
                var netPortMonitorEndpoint = RealTimeChannelDeployHelper.CreateTcpUdpEndpoint(centralChannelSection, netDriverEndpoint, 0, TimeSpan.FromSeconds(30), TimeSpan.Zero, 0,
                                                                                   rtNetDriverPortMonitorSection);

                centralChannelSection.AddEndpoints(new[] { netSignalingEndpoint, netPortMonitorEndpoint });
            }

            // The channel is registered on the real-time partition, not on the integration
            // partition whose channel count triggered this call.
            deployParams.Image.RealTimePartitionCommunications.AddChannels(new ChannelSection[] { centralChannelSection });
		}

		/// <summary>
		/// Builds one net driver section for an integration driver and fills it with copied
		/// variable groups. It then adds one keep-alive endpoint for that driver to the callback
		/// channel. channelId goes into every group address, while integrationChannelId is passed
		/// to the keep-alive endpoint.
		/// </summary>
		private static void CreateChannelForDriver(DeployTaskParameters deployParams, EndPoint netServerEndPoint,
													TcpChannelSection realTimeCallbackChannelSection,
													IntegrationDriverSection driver, uint channelId, uint integrationChannelId)
		{
			var rtNetDriverSection = new RtNetDriverSection(deployParams.Image, driver.CommErrorVariable, driver.PrioRefreshVariable, 1);

			var driverKeepAliveEndpoint =
				RealTimeChannelDeployHelper.CreateTcpUdpEndpoint(realTimeCallbackChannelSection, netServerEndPoint, 0,
																	TimeSpan.FromSeconds(30), TimeSpan.Zero, integrationChannelId,
																	rtNetDriverSection);

			uint deviceCounter = 0;
			foreach (var device in driver.Devices)
			{
				uint groupCounter = 0;
				// Device IDs are reassigned by position (0, 1, 2 and so on), overwriting whatever
				// ID the source device had.
				device.DeviceAddress.DeviceId = deviceCounter;
				// Group numbers restart at 0 for each device, so a group is identified by channel,
				// device and group counter together.
				foreach (var rtGroup in device.VariableGroups)
				{
					VariableGroup newGroup;
					// Only read-only and write-only groups are copied, together with their timing
					// and communication flags. Any other group type stops deployment with an
					// exception.
					if (rtGroup is ReadOnlyVariableGroup)
					{
						var readGroup = rtGroup as ReadOnlyVariableGroup;
						newGroup = new ReadOnlyVariableGroup(rtNetDriverSection, readGroup.RefreshRate, readGroup.CommError,
																		readGroup.CommTimestamp, readGroup.CommBlock, readGroup.ForceComm);
					}
					else if (rtGroup is WriteOnlyVariableGroup)
					{
						var writeGroup = rtGroup as WriteOnlyVariableGroup;
						newGroup = new WriteOnlyVariableGroup(rtNetDriverSection, writeGroup.WritePeriod, writeGroup.ChangesOnly, writeGroup.CommError,
																		writeGroup.CommTimestamp, writeGroup.CommBlock, writeGroup.ForceComm)
						{ DoLogicalOrOverlapped = writeGroup.DoLogicalOrOverlapped };
					}
					else
					{
						throw new ArgumentNullException(nameof(rtGroup));
					}

					var rtNetGroupAddress = new RtNetGroupAddress(newGroup, channelId, deviceCounter, groupCounter);
					(rtGroup.GroupAddress as IntegrationGroupAddress).GroupId = groupCounter;
					newGroup.GroupAddress = rtNetGroupAddress;
					newGroup.CustomAttributes.AddRange(rtGroup.CustomAttributes);

					rtNetDriverSection.AddVariableGroups(new[] { newGroup });
					// Byte offsets restart at 0 in each group and advance by each variable's block
					// size.
					var varAddrCounter = (ushort) 0;
					// The foreach casts every address to IntegrationNetVariableAddress, so any
					// other address type in the group throws InvalidCastException.
					foreach (IntegrationNetVariableAddress rtVariableAddress in rtGroup.VariableAddresses)
					{
					    ushort blockSize;

				        var swapVariables = false;
					    var ioBinaryParams = new IOBinaryParsingBaseParameters
				        {
				            DataOffset = varAddrCounter,
				            BitOffset = 0,
				            SwapVariables = swapVariables,
				        };

					    var netRtSrvType = (RtNetVariableAddress.NetSrvStType)0;

				        // Chooses the byte width and whether the bytes are swapped. Byte is the
				        // only type also marked as a bit type. Word, Dword, Lreal and BitOffsetVar
				        // are the only swapped types. Unlisted types throw.
				        switch (rtVariableAddress.TargetType)
					    {
					        case StTargetType.Byte:
                                blockSize = 1;
					            ioBinaryParams.Type = IOBinaryParsingBaseParameters.VariableType.Bit;
					            break;
					        case StTargetType.Int:
					        case StTargetType.RPDOOffset:
					            blockSize = 1;
					            break;
					        case StTargetType.BitOffsetVar:
					            blockSize = 1;
					            swapVariables = true;
					            break;
					        case StTargetType.Word:
					            blockSize = 2;
					            swapVariables = true;
					            break;
					        case StTargetType.Sint:
					        case StTargetType.TPDOOffset:
					            blockSize = 2;
					            break;
					        case StTargetType.Dword:
					            blockSize = 4;
					            swapVariables = true;
					            break;
					        case StTargetType.Dint:
					            blockSize = 4;
					            break;
					        case StTargetType.Lreal:
					            blockSize = 8;
					            swapVariables = true;
					            break;
					        case StTargetType.Real:
					            blockSize = 8;
					            break;
					        case StTargetType.SIQ:
					            blockSize = 4;
					            break;
					        case StTargetType.SIT:
					            blockSize = 8;
					            break;
					        default:
					            throw new ArgumentException($"Invalid {nameof(StTargetType)} {rtVariableAddress.TargetType}");
					    }

                        // The initializer above copied swapVariables while it was still false. The
                        // flag must therefore be written again after the switch, or swapped types
                        // would go out unswapped.
                        ioBinaryParams.MultiByteLen = blockSize;
                        ioBinaryParams.SwapVariables = swapVariables;

					    var rtVarAddr = new RtNetVariableAddress(newGroup, rtVariableAddress.NameAndOffset,
					                                             rtVariableAddress.UserMappedVariables, ioBinaryParams, netRtSrvType);
                        newGroup.AddVariables(new VariableAddress[] { rtVarAddr });

                        // Writes the computed offset back into the source address. Example: Word,
                        // Dword and Byte in one group get offsets 0, 2 and 6, and the counter ends
                        // at 7.
                        rtVariableAddress.DataOffset = varAddrCounter;
                        rtVariableAddress.BitOffset = 0;
                        varAddrCounter += blockSize;
					}

					groupCounter++;
				}

				deviceCounter++;
			}
			// The keep-alive endpoint is attached once per driver, after all its groups are built.
			realTimeCallbackChannelSection.AddEndpoints(new[] { driverKeepAliveEndpoint });
		}


		/// <summary>
		/// Maps the exact runtime type of an integration channel section to a function that yields
		/// its driver sections and channel IDs. The dictionary starts empty here. A type with no
		/// entry, or with a null entry, gets a callback channel without drivers.
		/// </summary>
		public static readonly Dictionary<Type, Func<ChannelSection, NetChannelHelper>> ChannelGeneratorFactories = new Dictionary<Type, Func<ChannelSection, NetChannelHelper>>();

		/// <summary>
		/// Adds one callback channel per integration channel to realTimeChannels, in input order.
		/// Each callback channel reuses the integration channel's ID and mapping entries, and is
		/// added whether or not any driver was built for it.
		/// </summary>
		public static void CreateRtNetChannelsFromIntegrationChannels(DeployTaskParameters deployParams, List<TcpChannelSection> realTimeChannels,
																	List<ChannelSection> integrationChannels)
		{
			// Every driver keep-alive endpoint built below targets this one host and port, read
			// from the controller properties.
			var netDriverEndpoint = new DnsEndPoint(ControllerPropertiesHwBase.NetServerHostname.Get(deployParams.Controller), ControllerPropertiesHwBase.NetServerPort.Get(deployParams.Controller));
            // Realtime channel creation
			foreach (var chSec in integrationChannels)
			{
				// Create callback channel
				var realTimeCallbackChannelSection = new TcpChannelSection(deployParams.Image, 7, chSec.ChannelId);

                // Parameters mapping
                realTimeCallbackChannelSection.ParametersMapping.Mapping.AddRange(chSec.ParametersMapping.Mapping);

                Func<ChannelSection, NetChannelHelper> generator;
                // The lookup uses GetType, so a subclass of a registered section type does not
                // match its base type's entry.
                if (ChannelGeneratorFactories.TryGetValue(chSec.GetType(), out generator) && generator != null)
                {
                    var netChannelHelper = generator.Invoke(chSec);
	                // DriverSections and DriversChannelId are paired by index. If their lengths
	                // differ, or the helper is null, no driver is added.
	                if (netChannelHelper != null && netChannelHelper.DriverSections.Length == netChannelHelper.DriversChannelId.Length)
	                {
		                for (var i = 0; i < netChannelHelper.DriverSections.Length; i++)
		                {
			                var driverCand = netChannelHelper.DriverSections[i] as IntegrationDriverSection;
							CreateChannelForDriver(deployParams, netDriverEndpoint, realTimeCallbackChannelSection, driverCand, netChannelHelper.DriversChannelId[i], netChannelHelper.ChannelId);
		                }
	                }
                }

				realTimeChannels.Add(realTimeCallbackChannelSection);
			}
		}

		/// <summary>
		/// Registered as the CreateDotNetSignalingChannel task within the controller deploy
		/// SetupImage step.
		/// </summary>
		[TaskAttribute("CreateDotNetSignalingChannel", true, "RALROVO.SharkPLC.IDE.Definitions.DeployControllersTask.SetupImage")]
		private static void CreateDotNetSignalingChannelTask(DeployControllersParameters param)
		{
			foreach (var deployParams in param.DeployParams)
			{
				// The null-conditional chain yields a null count when the params, image or
				// partition is missing. Since null > 0 is false, those controllers are skipped.
				if (deployParams?.Image?.IntegrationPartitionCommunications?.Channels.Count > 0)
				{
					CreateRtNetSignalingAndPMChannel(deployParams);
				}
			}
		}
	}
}
