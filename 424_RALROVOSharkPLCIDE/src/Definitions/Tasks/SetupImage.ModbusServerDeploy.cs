/*
 * Builds the Modbus server side of the executable image: channel sections with RTU or TCP server
 * drivers, the device addresses they serve, and the variable addresses exported from mapped ST
 * variables. Deploy chooses the serial or TCP path from the link protocol. Both paths group device
 * addresses through GetChannelVariableGroups or GetDeviceVariableGroups, with
 * CompareVariableAddress as the comparison, and attach parameter file ids so that device address
 * and enable flags can come from parameters. The CreateVariableAddress, CreateDeviceAddress and
 * CheckForOverlappingAddresses overrides supply the Modbus details, and the overlap check uses
 * FindDevice and FindDataPoint to attach its error to the offending item.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using RALROVO.Core.Gettext;
using ModbusDataPointParameters = RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel.ModbusDataPointParameters;
using ModbusDeviceParameters = RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel.ModbusDeviceParameters;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
	static partial class SetupImage {

		internal class ModbusServerDeploy : ServerDeployHelper 
		{
			/// <summary>
			/// Kept so that Deploy can choose between the serial RTU and TCP deployment.
			/// </summary>
			private Protocol m_LinkProtocol;

			public ModbusServerDeploy(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams) :
				base(linkProtocol, communicationProtocol, deployParams)
			{
				m_LinkProtocol = linkProtocol;
			}


			/// <summary>
			/// Orders server variables by Modbus element address, with nulls first; equal addresses
			/// compare as 0 whatever their function code. Non-null variables must carry a
			/// ModbusVariableAddress, or the cast throws.
			/// </summary>
			public int CompareVariableAddress(ServerVariableBase v1, ServerVariableBase v2)
			{
				if (v1 == null)
				{
					if (v2 == null)
					{
						return 0;
					}
					else
					{
						return -1;
					}
				}
				if (v2 == null)
				{
					return 1;
				}

				ModbusVariableAddress ad1 = (ModbusVariableAddress)v1.Address;
				ModbusVariableAddress ad2 = (ModbusVariableAddress)v2.Address;

				if (ad1.ElementAddress == ad2.ElementAddress)
				{
					return 0;
				}
				if (ad1.ElementAddress < ad2.ElementAddress)
				{
					return -1;
				}
				return 1;
			}

			/// <summary>
			/// Each channel that DeploySerialPortChannel turns into a section gets its own Modbus
			/// RTU server driver; channels for which it returns null are left out of the result.
			/// </summary>
			private ChannelSection[] DeployModbusRtu()
			{
				var channelSections = new List<ChannelSection>();
				// variable groups
				Dictionary<Item, List<(Item, ServerDeviceAddress)>> channelVariableGroups = GetChannelVariableGroups(false, CompareVariableAddress);

				foreach (var channel in m_StructuresContainer.Channels)
				{
					SerialChannelSection secChan = DeploySerialPortChannel(channel);
					if (secChan != null)
					{
						var modbusRTU = new ModbusRtuServer(m_DeployParams.Image, 5);
						secChan.DriverSection = modbusRTU;
						if (channelVariableGroups.ContainsKey(channel))
						{
							List<(Item, ServerDeviceAddress)> lg = channelVariableGroups[channel];
							// Each device address on this channel receives the parameter file id
							// of its own device item's Address parameter, mapped under key 8192.
							for (int i = 0; i < lg.Count; i++)
							{
								var id = m_DeployParams.GetParameterFileId(lg[i].Item1, "Address", OemKeyDataType.Int16);
								lg[i].Item2.ParametersMapping.Add((ushort)8192, id);
							}
							modbusRTU.Devices.AddRange(lg.Select(x => x.Item2));
						}

						channelSections.Add(secChan);
					}
				}
				return channelSections.ToArray();
			}

			/// <summary>
			/// Supplies a Modbus TCP server driver for the image, whatever protocol is passed in.
			/// </summary>
			protected override DriverSection DriverFactory(Protocol communicationProtocol, SharkExecutableImage image)
			{
				return new ModbusTcpServer(image, 5);
			}

			private ChannelSection[] DeployModbusTcp()
			{
				var channelSections = new List<ChannelSection>();
				Dictionary<Item, ServerDeviceAddress[]> deviceVariableGroups = GetDeviceVariableGroups(false, CompareVariableAddress);
				Dictionary<EndPoint, DriverSection> drivers = new Dictionary<EndPoint, DriverSection>();
				foreach (var channel in m_StructuresContainer.Channels)
				{
					// Unlike the serial path, a TCP channel section is created and added for every
					// channel, including channels with no devices.
					TcpChannelSection secChan = new TcpChannelSection(m_DeployParams.Image, 7, HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));
					var protocol = ChannelProperties.CommunicationProtocol.Get(channel);

					//section for all devices on one channel
					if (m_StructuresContainer.Devices.ContainsKey(channel))
					{
						if (secChan != null)
						{   //map channel enabled
							// The channel's Enable parameter is mapped only when the channel has
							// devices.
							var id = m_DeployParams.GetParameterFileId(channel, "Enable", OemKeyDataType.Boolean);
							secChan.ParametersMapping.Add((ushort)96, id);
						}

						foreach (var device in m_StructuresContainer.Devices[channel])
						{
							// Only data-role devices that have variable groups are deployed, and a
							// driver from DeployCallbackDevice that is not a ModbusTcpServer skips
							// the device.
							if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data &&
								deviceVariableGroups.ContainsKey(device))
							{
								var tcpServerDriver = DeployCallbackDevice(protocol, secChan, drivers, device) as ModbusTcpServer;
								if (tcpServerDriver != null)
								{
									var ds = deviceVariableGroups[device];
									// Every device address of the device receives both the
									// device's Address and its Enable parameter ids.
									for (int i = 0; i < ds.Length; i++)
									{
										var id = m_DeployParams.GetParameterFileId(device, "Address", OemKeyDataType.Int16);
										ds[i].ParametersMapping.Add((ushort)8192, id);
										var id2 = m_DeployParams.GetParameterFileId(device, "Enable", OemKeyDataType.Boolean);
										ds[i].ParametersMapping.Add((ushort)96, id2);
									}
									tcpServerDriver.Devices.AddRange(ds);
								}
							}
						}
					}
					//callback default device could have many EndPoints but one share CallbackServer object, also contain count of connection 
					//so there is a need for one callback driver for one device
					drivers.Clear();
					channelSections.Add(secChan);
				}

				return channelSections.ToArray();
			}

			/// <summary>
			/// Serial-line links deploy as Modbus RTU and TCP links as Modbus TCP; any other link
			/// protocol yields null rather than an empty array.
			/// </summary>
			public override ChannelSection[] Deploy()
			{
				if (m_LinkProtocol == SerialLineLinkProtocol.Key)
				{
					return DeployModbusRtu();
				}
				if (m_LinkProtocol == TcpLinkProtocol.Key)
				{
					return DeployModbusTcp();
				}

				return null;
			}

			/// <summary>
			/// Resolves the data point's mapped ST variable, first from the reference's element and
			/// then through VariableManager. It then asks the exporter registered for the Modbus
			/// server protocol and the variable's type to export the variable with its offset and
			/// length in the compiled sections. Only the first exported variable is returned.
			/// </summary>
			protected override ServerVariableBase CreateVariableAddress(Item datapoint, Item device, Item channel)
			{
				var datapointParams = (ModbusDataPointParameters)DataPointProperties.DataPointParameters.Get(datapoint);
			
				UInt16 address = ModbusDataPointParameters.RegisterProperty.Get(datapointParams);
				ModbusVariableType functionCode = ModbusDataPointParameters.ModbusFunctionProperty.Get(datapointParams);

				VariableModelReference envelope = ModbusDataPointParameters.MappedVariableProperty.Get(datapointParams);
				VariableModel mappedVariable = null;
				// A reference whose enclosing identifier is empty counts as no mapping and is
				// reported as missing below.
				if (envelope != null && envelope.EnclosingGlobalOrSelfIdentifier.EscapedValue != "")
				{
					mappedVariable = envelope.Element;
					if (mappedVariable == null)
					{
						mappedVariable = VariableManager.Current.Get(envelope);
					}
				}
				if (mappedVariable != null)
				{
					Dictionary<SectionMapKey, ProgramPartSection> sectionMap = CompilationProperties.SectionMapProperty.Get(m_DeployParams.Controller);
					// Fails when the variable's offset and length cannot be found in the
					// controller's section map; this is reported as a missing mapped variable.
					if (mappedVariable.GetOffsetAndLength(sectionMap, out var byteCodeVariable, out var offset, out var length, out var variableType))
					{
						IServerVariableExporter exporter = DevicePrototypeFactory.Current.GetServerVariableExporter(ModbusServerProtocol.Key, mappedVariable.Type);
						if (exporter != null)
						{
							ModbusExporterParams exportParams = new ModbusExporterParams(m_DeployParams, variableType, offset, length, datapoint, address, functionCode);
							var vainfo = exporter.ExportVariableModel(mappedVariable, exportParams);
							// When the exporter returns null, the method returns null without a
							// message.
							if (vainfo != null)
							{
								return vainfo.FirstOrDefault();
							}
						}
						else
						{
							DeployTask.EmitError(m_DeployParams.Controller,
										new Item[] { channel, device, datapoint }, SH.Format(GT._("Failed to deploy server variable '{0}'"), mappedVariable.GetFullPathIdent().Value));
							m_DeployParams.ContainsError = true;
						}

					}
					else
					{
						// Registers are shown one-based, so register 0 appears as address 1.
						DeployTask.EmitError(m_DeployParams.Controller,
							new Item[] { channel, device, datapoint }, 0, device.Children.IndexOf(datapoint),
							SH.Format(GT._("Mapped variable for {0} with address {1} is missing."), functionCode.GetLocalized(), address + 1));
						m_DeployParams.ContainsError = true;
					}
				}
				else
				{
					DeployTask.EmitError(m_DeployParams.Controller,
						new Item[] { channel, device, datapoint }, 0, device.Children.IndexOf(datapoint),
						SH.Format(GT._("Mapped variable for {0} with address {1} is missing."), functionCode.GetLocalized(), address + 1));
					m_DeployParams.ContainsError = true;
				}
				return null;
			}

			protected override ServerDeviceAddress CreateDeviceAddress(Item device, Item channel, ServerVariableBase[] variableAddress)
			{
				var deviceParams = (ModbusDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
				return new ModbusDeviceAddress(m_DeployParams.Image, ModbusDeviceParameters.DeviceAddressProperty.Get(deviceParams));
			}

			/// <summary>
			/// Tracks the last address seen for each function code value 0 to 3 and reports an
			/// overlap between it and the next address with the same code. Addresses are compared
			/// only with that predecessor, so overlaps are found between neighbours in list order.
			/// Function codes 4 and above are not checked.
			/// </summary>
			protected override void CheckForOverlappingAddresses(ServerDeviceAddress deviceAddress, Item channel, List<ServerVariableBase> variableAddresses)
			{
				if (deviceAddress is ModbusDeviceAddress mda)
				{
					var device = FindDevice(channel, mda);
					var lastAddresses = new ModbusVariableAddress[4];
					for (int i = 0; i < variableAddresses.Count; i++)
					{
						var mva = variableAddresses[i].Address as ModbusVariableAddress;
						if (mva != null && (int)mva.FunctionCode < 4)
						{
							var previous = lastAddresses[(int)mva.FunctionCode];
							// The half-open ranges [address, address+count) overlap when the
							// larger start lies below the smaller end: 10 with count 4 and 12 with
							// count 2 give max 12 < min(14, 14), an overlap, while 10 with count 2
							// against 12 gives 12 < 12, which is none.
							if (previous != null &&
								Math.Max(previous.ElementAddress, mva.ElementAddress) < Math.Min(previous.ElementAddress + previous.ElementCount, mva.ElementAddress + mva.ElementCount))
							{
								var dataPoint = FindDataPoint(device, variableAddresses[i] as ServerVariableVM, mva);
								// The error points at the data point if one is found, otherwise at
								// the device, and otherwise only at the channel.
								DeployTask.EmitError(m_DeployParams.Controller,
									dataPoint != null ? new Item[] { channel, device, dataPoint } : device != null ? new Item[] { channel, device } : new Item[] { channel }, 1, 0,
									SH.Format(GT._("Device with address {0} has duplicate registers/coils for function '{1}' - adresses {2}"),
									mda.Address, mva.FunctionCode.GetLocalized(), previous.ElementAddress + 1));
								m_DeployParams.ContainsError = true;
							}
							lastAddresses[(int)mva.FunctionCode] = mva;
						}
					}
				}
			}

			/// <summary>
			/// With a server variable given, returns the first datapoint child whose function,
			/// register and mapped variable all match, where the mapped variable must be either
			/// absent on both sides or the same path. If no child matches fully, the last child
			/// that matched function and register is returned as a fallback. With no server
			/// variable the first function and register match is returned, and a null device gives
			/// null.
			/// </summary>
			Item FindDataPoint(Item device, ServerVariableVM sv, ModbusVariableAddress mva)
			{
				Item result = null;
				if (device != null)
				{
					for (int i = 0; i < device.Children.Count; i++)
					{
						Item dp = device.Children[i] as Item;
						if (dp.IsItem("hw.server.datapoint"))
						{
							var dpp = DataPointProperties.DataPointParameters.Get(dp) as ModbusDataPointParameters;
							if (dpp != null && ModbusDataPointParameters.ModbusFunctionProperty.Get(dpp) == mva.FunctionCode &&
								ModbusDataPointParameters.RegisterProperty.Get(dpp) == mva.ElementAddress)
							{
								result = dp;
								if (sv != null)
								{
									var mv = ModbusDataPointParameters.MappedVariableProperty.Get(dpp);
									if ((mv == null) == (sv.VariableAndOffset.VariableFqName == null) && (mv == null || mv.GetFullPathIdent().Equals(IdentifierHelpers.Parse(sv.VariableAndOffset.VariableFqName))))
									{
										return dp;
									}
									else
									{
										continue;
									}
								}
								return dp;
							}
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Returns the first server device under the channel whose configured Modbus address
			/// equals the device address, or null.
			/// </summary>
			private static Item FindDevice(Item channel, ModbusDeviceAddress mda)
			{
				foreach (Item device in channel.Children)
				{
					if (device.IsItem("hw.server.device"))
					{
						var dp = DeviceProperties.DeviceParameters.Get(device) as ModbusDeviceParameters;
						if (dp != null)
						{
							if (ModbusDeviceParameters.DeviceAddressProperty.Get(dp) == mda.Address)
							{
								return device;
							}
						}
					}
				}
				return null;
			}
		}
	}
}
