/*
 * Runs a background task that asks a controller channel for OneWire bus master ids and then for
 * the sensors on each master. It also marks which sensors already exist as devices. The task logs
 * in to the channel's parent through an SSCP client, sends one list request and then one request
 * per master. It stores the sensors in the DetectOneWireResult it was given. Progress and outcome
 * go to the current task instance, and a zero return code means success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.View.Dialog;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using SscpParser = RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>Provides detect OneWire sensors task cration. </summary>
	public static class DetectOneWireSensors
	{
		#region Class constants

		/// <summary>
		/// Both the task method and the Bundle are declared with this key.
		/// </summary>
		public const string DetectOneWireSensorsBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.DetectOneWireSensors";

		/// <summary>Implementation of Detect OneWire task.</summary>
		/// <param name="param">Parameters for the task.</param>
		[Task(DetectOneWireSensorsBundleKey)]
		private static SscpParser.ErrorCodes DetectOneWire(DetectOneWireResult param)
		{
			TaskInstance.Current.OperationStatus = GT._("Detecting");
			TaskInstance.Current.CompletionStatus = 0;
			SscpParser.ErrorCodes ret = 0;
			// The client connects and logs in to the channel's parent item.
			Item lp = (Item)param.ItemChannel.Parent;
			// A default CancellationToken never signals, so the driver commands cannot be
			// cancelled through it.
			CancellationToken cancelationToken = new CancellationToken();
			byte dw;

			try
			{
				List<OneWireSensor> sens = new List<OneWireSensor>();

				SharkClient<byte> client = SolutionModel.ConnectionParametersGroup.CreateClientAndLogin(lp, out dw);

				// r1 addresses every driver command below to this channel's endpoint.
				uint r1 = HwChannelIdGenerators.Current.Get(param.ItemChannel).ChannelId(param.Endpoint);
				// Byte 0 holds the command: 1 asks for master ids, and 2 asks for the sensors of
				// the master whose id is in bytes 1 to 4, big-endian. Byte 5 stays 0.
				byte[] w = new byte[6];
				w[0] = 1;

				try
				{
					TaskInstance.Current.CompletionStatus = 0;
					byte[] r;


					// A false return or a null or empty reply leaves the list empty, and the task
					// still ends as a success.
					if (client.DriverCommand(dw, r1, w, out r, cancelationToken) && r != null && r.Length > 0)
					{
						List<uint> ids = new List<uint>();
						// Each 4 reply bytes form one master id, most significant byte first, and
						// leftover bytes short of 4 are ignored. Example: 00 00 01 02 gives
						// 0x00000102, which is 258.
						for (int i = 0; i < r.Length / 4; i++)
						{
							uint id = (uint)r[i * 4] << 24 | (uint)r[i * 4 + 1] << 16 | (uint)r[i * 4 + 2] << 8 | r[i * 4 + 3];
							ids.Add(id);
						}

						for (int i = 0; i < ids.Count; i++)
						{
							// Progress is set before each master, for example 0, 25, 50 and 75
							// with four masters. The final 100 is set on success.
							TaskInstance.Current.CompletionStatus = 100.0 * i / ids.Count;
							w[0] = 2;
							w[1] = (byte)(ids[i] >> 24);
							w[2] = (byte)(ids[i] >> 16);
							w[3] = (byte)(ids[i] >> 8);
							w[4] = (byte)(ids[i] >> 0);
							if (client.DriverCommand(dw, r1, w, out r, cancelationToken) && r != null && r.Length > 0)
							{
								// Each 8 reply bytes are read as one sensor id, most significant
								// byte first.
								for (int j = 0; j < r.Length; j += Marshal.SizeOf(typeof(UInt64)))
								{
									UInt64 name = 0;
									for (int k = j; k < j + Marshal.SizeOf(typeof(UInt64)); k++)
									{
										name = (name << 8) | r[k];
									}

									OneWireSensor sensor = new OneWireSensor() { BusMasterId = ids[i], SensorId = name, Import = false };

									// A sensor counts as already present when a data-role device
									// under this channel has OneWire link parameters matching its
									// family code, CRC and address.
									bool isPresent = param.ItemChannel.Children.WhereIsItem("device").Where(
										x =>
										{
											if (SolutionModel.DeviceProperties.DeviceRoleProperty.Get(x) == SolutionModel.DeviceRole.Data)
											{
												DeviceOneWireLinkParameters drOneWireLinkParams = SolutionModel.DeviceProperties.DeviceLinkParameters.Get(x) as DeviceOneWireLinkParameters;
												if (drOneWireLinkParams != null)
													return sensor.FamilyId == DeviceOneWireLinkParameters.FamilyCodeProperty.Get(drOneWireLinkParams) &&
														sensor.Crc == DeviceOneWireLinkParameters.CrcCodeProperty.Get(drOneWireLinkParams) &&
														sensor.Address == DeviceOneWireLinkParameters.DeviceAddressProperty.Get(drOneWireLinkParams);
											}

											return false;
										}).Any();

									sensor.AlreadyPresent = isPresent;

									sens.Add(sensor);
								}
							}
						}

						ret = 0;
					}
				}
				catch (SscpErrorException se)
				{
					// Cancellation counts as success, and the sensors gathered so far are still
					// stored below.
					if (se.ErrorCode == SscpParser.ErrorCodes.Cancelled)
						ret = 0;
					else
					{
						TaskInstance.Current.OperationResult = TaskOperationResult.Error;
						TaskInstance.Current.CompletionStatus = 100;
						ret = se.ErrorCode;
					}
				}

				// This is set after the inner catch, so an SSCP error during the scan still keeps
				// the partial list. A non-SSCP exception skips this and the logout.
				param.DetectedSensors = sens;

				client.Logout(dw);
			}
			catch (SscpErrorException ex)
			{
				// Reached when login or the channel id lookup throws an SSCP error.
				// DetectedSensors is then left unchanged.
				ret = ex.ErrorCode;
				TaskInstance.Current.OperationResult = TaskOperationResult.Error;
				TaskInstance.Current.CompletionStatus = 100;
			}
			catch (Exception)
			{
				// Any other exception is reported as the Unknown code.
				ret = SscpParser.ErrorCodes.Unknown;
				TaskInstance.Current.OperationResult = TaskOperationResult.Error;
				TaskInstance.Current.CompletionStatus = 100;
			}

			// Only a zero code sets Success here, because the error paths have already set Error
			// and 100.
			if (ret == 0)
			{
				TaskInstance.Current.OperationResult = TaskOperationResult.Success;
				TaskInstance.Current.CompletionStatus = 100;
			}

			return ret;
		}

		/// <summary>Definition of a bundled task providing Detect OneWire task.</summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, SscpParser.ErrorCodes, Tuple<DetectOneWireResult>> Bundle = new TaskBundleDefinition<TaskBundleParameters, SscpParser.ErrorCodes, Tuple<DetectOneWireResult>>(DetectOneWireSensorsBundleKey, DetectOneWireSensorsBundleKey);

		#endregion

	}

	#region FixedDataBlock

	/// <summary>Helper which allows passing of data into the task.</summary>
	/// <remarks>This class should be marked as public and all properties publicly accessible
	/// to allow reliable and generic serialization.</remarks>
	internal class FixedDataBlock
	{
		#region Construction

		/// <summary>
		/// Pairs a register number with a block of bytes.
		/// </summary>
		public FixedDataBlock(uint register, byte[] data)
		{
			Register = register;
			Data = data;
		}

		#endregion

		#region Properties

		public uint Register { get; set; }
		public byte[] Data { get; set; }

		#endregion
	}

	#endregion

}
