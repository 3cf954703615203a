/*
 * Scans a range of MODBUS addresses behind a controller channel for modules. It reads an info
 * block from each address through a gateway driver command. The task entry validates the
 * controller's connection settings, connects and logs in, then sends one read per address. The
 * result object's factory turns each reply of the right size into a detected module. Newly
 * detected modules replace the earlier list, except that earlier entries outside the scanned range
 * are kept. The data types below carry the scan range, the info block location and the resulting
 * module list.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// The Modbus module detection task.
	/// </summary>
	public static class DetectModbusModulesTask
	{
		public const string DetectModbusModulesBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.DetectModbusModulesBundleKey";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<DetectModbusModulesResult>> Bundle =
            new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<DetectModbusModulesResult>>(
                starttask: DetectModbusModulesBundleKey,
                resultTask: DetectModbusModulesBundleKey);

        [Task(DetectModbusModulesBundleKey)]
		static ErrorCodes DetectModbusModulesImpl(DetectModbusModulesResult param)
        {
			TaskInstance.Current.OperationStatus = GT._("Detecting");

			TaskInstance.Current.CompletionStatus = 0;

			var ret_val = ErrorCodes.NoError;

			// The controller is taken as the channel's parent item, and its connection parameter
			// group drives the login.
			var plc = (Item)param.ItemChannel.Parent;
			// A non-cancellable token is used, so the scan cannot be aborted through a token once
			// started.
			var cancellation = CancellationToken.None;
			var conn_group = ControllerProperties.ConnectionParamsGroup.Get(plc);
			// If validation fails, errors and warnings are emitted against the controller and the
			// task returns WrongParameter without connecting.
			if (!ConnectionParametersGroup.ValidateConnectionParameters(conn_group, msg => ControllerCommonTasks.EmitError(plc, null, msg),
							msg => ControllerCommonTasks.EmitWarning(plc, null, msg)))
			{
				TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
				return ErrorCodes.WrongParameter;
			}

			var user = ConnectionParametersGroup.User.Get(conn_group);
			var password = ConnectionParametersGroup.Password.Get(conn_group);
			var slave_addr = ConnectionParametersGroup.SlaveAddress.Get(conn_group);
			var conn_params = ConnectionParametersGroup.ConnectionParametersDefinition.Get(conn_group);
			// The proxy id is sent only for the "Proxy" connection type. Every other type logs in
			// with an empty proxy id.
			var proxy_id = conn_params.TypeId == "Proxy" ? ConnectionProperties.ProxyId.Get(conn_params) : String.Empty;
			var client = ConnectionParametersGroup.ClientInstance.Get(conn_group);

			try
			{
				client.Connect(ConnectionParametersGroup.ConnectionParameters.Get(conn_group));
				try
				{
					client.LoginExtended(slave_addr, user, password, proxy_id);

					List<DetectedModbusModule> ret_modules = new List<DetectedModbusModule>();
					var channel_id = HwChannelIdGenerators.Current.Get(param.ItemChannel).ChannelId(param.Endpoint);
                    // The range is inclusive of both ends. The loop stops early once ret_val holds
                    // any error. Because i is an int, an EndAddress of 255 still ends the loop.
                    for (int i = param.StartAddress; i <= param.EndAddress && ret_val == ErrorCodes.NoError; ++i)
                    {
						byte[] output_data;
						var input_data = new byte[6];
						input_data[0] = 2;                                              // modbus command
						input_data[1] = (byte)i;                                        // address
						input_data[2] = (byte)(param.InfoBlockStartRegister >> 8);      // register address to read (MSB)
						input_data[3] = (byte)(param.InfoBlockStartRegister);           // register address to read (LSB)
						input_data[4] = (byte)(param.InfoBlockSize >> 8);               // how many registers to read (MSB)
						input_data[5] = (byte)(param.InfoBlockSize);                    // how many registers to read (LSB)

						try
						{
							TaskInstance.Current.OperationStatus = SH.Format(GT._("Detecting module with address {0}"), i);
							// Progress grows linearly over the range. For example, with
							// StartAddress 1 and EndAddress 11, address 6 reports 50%.
							TaskInstance.Current.CompletionStatus = 100.0 / (param.EndAddress - param.StartAddress) * (i - param.StartAddress);

							// The reply must be exactly two bytes per register. For example, an
							// InfoBlockSize of 8 needs a 16-byte reply. Replies of any other size,
							// or a false return, are skipped without an error.
							if (client.DriverCommand(slave_addr, channel_id, input_data, out output_data, cancellation) &&
								output_data != null && output_data.Length == (param.InfoBlockSize << 1))
							{
								var module = param.DetectedModuleFactory((byte)i, output_data);

								ret_modules.Add(module);

								TaskInstance.Current.OperationStatus =
									SH.Format(GT._("Detecting module with address {0} - found"), i);
								ret_val = ErrorCodes.NoError;
							}
						}
						catch (SscpErrorException ex)
						{
							// The listed codes mean no usable module at this address, and the scan
							// continues. Any other code marks the task failed and, through the
							// loop condition, ends the scan.
							switch (ex.ErrorCode)
							{
								case ErrorCodes.NoSuchVariable: // no reply
								case ErrorCodes.SERR_ADDRESS_NOT_FOUND: // module not found
								case ErrorCodes.DriverCommandTimeout: // module not responding
								case ErrorCodes.SERR_MDB_ILLEGAL_DATA_ADDRESS:
									ret_val = ErrorCodes.NoError;
									break;
								default:
									TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
									TaskInstance.Current.CompletionStatus = 100;
									ret_val = ex.ErrorCode;
									break;
							}
						}
					}

					// Modules that were already in the list with an address outside the scanned
					// range are appended after the newly found ones.
					if (param.DetectedModules != null)
						ret_modules.AddRange(param.DetectedModules.Where(m => m.Address < param.StartAddress || m.Address > param.EndAddress));

					// The merged list replaces the caller's list, so DetectedModules acts as both
					// input and output.
					param.DetectedModules = ret_modules;

					// Logout runs only when the scan finished without an exception. Disconnect
					// runs in every case through the finally block.
					client.Logout(slave_addr);
				}
				finally
				{
					client.Disconnect();
				}
			}
			catch (SscpErrorException ex)
			{
				ret_val = ex.ErrorCode;
				TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
				TaskInstance.Current.CompletionStatus = 100;
			}
			catch (Exception)
			{
				ret_val = ErrorCodes.InternalError;
				TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
				TaskInstance.Current.CompletionStatus = 100;
			}

			// Success is marked here only. The failure paths set their own status.
			if (ret_val == ErrorCodes.NoError)
			{
				TaskInstance.Current.OperationResult = TaskOperationResult.Succeeded;
				TaskInstance.Current.CompletionStatus = 100;
			}

			return ret_val;
		}
	}

	/// <summary>
	/// A default module is not marked for import and has address 1 until a factory sets otherwise.
	/// </summary>
	public class DetectedModbusModule
	{
		public bool Import { get; set; }

		public byte Address { get; set; }

		public DetectedModbusModule()
		{
			Import = false;
			Address = 1;
		}
	}

    public abstract class DetectModbusModulesResult : DriverCommandCommissioningResult
    {
		/// <summary>
		/// Called once per responding address with that address and the raw reply bytes, which are
		/// exactly InfoBlockSize * 2 bytes long.
		/// </summary>
		public abstract DetectedModbusModule DetectedModuleFactory(byte modbusAddress, byte[] infoBlockContent);

		/// <summary>
		/// Together these two values select the registers requested from each address, and both are
		/// sent big-endian.
		/// </summary>
		public UInt16 InfoBlockStartRegister { get; set; }

		public UInt16 InfoBlockSize { get; set; }

		/// <summary>
		/// StartAddress and EndAddress bound the inclusive scan range, and both are also used to
		/// decide which earlier modules survive the merge.
		/// </summary>
		public byte StartAddress { get; set; }

		public byte EndAddress { get; set; }

		/// <summary>
		/// error occured during detection
		/// </summary>
		public ErrorCodes DetectionTaskResult { get; set; }

        /// <summary>
        /// On input this holds the earlier detections. On output it holds the new ones followed by
        /// earlier entries outside the scanned range.
        /// </summary>
        public IEnumerable<DetectedModbusModule> DetectedModules { get; set; }
    }
}
