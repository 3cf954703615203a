/*
 * Writes configuration values into a MODBUS module through a gateway driver command. The task
 * entry collects the hardware-assigned properties of an endpoint and all its descendants, groups
 * them by starting register and merges each group into one value. It then hands each merged value
 * to the write helper, which frames the request and runs optional hooks before and after every
 * write. A caller may pass in a client that is already logged in; otherwise one is created and
 * logged in here and logged out at the end. Progress, status text and the final result are
 * reported through the current task instance.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using System;
using System.Linq;

using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Threading;
using RALROVO.Drivers.SscpParser;
using RALROVO.Drivers.SscpClient;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// Task set for MODBUS modules communication
	/// </summary>
	public static class ConfigureModbusModuleTask
	{
		public const string ConfigureModbusModuleBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.ConfigureModbusModule";

        /// <summary>
        /// The same key names both the start task and the result task of the bundle, and the Task
        /// attribute on the entry method below uses it too, which binds that method to this bundle.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<ConfigureModbusModuleResult>> Bundle =
            new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<ConfigureModbusModuleResult>>(
                starttask: ConfigureModbusModuleBundleKey,
                resultTask: ConfigureModbusModuleBundleKey);

        /// <summary>
        /// Writes query based on prototype assigned parameters into the MODBUS device
        /// </summary>
        /// <param name="client">Modbus gateway</param>
        /// <param name="slaveAddress">Modbus gateway address</param>
        /// <param name="channelId">Channel ID</param>
        /// <param name="prop">Property with <see cref="ModbusAssignablePropertyParameters"/></param>
        /// <param name="value">Property value</param>
        /// <param name="deviceAddress">Modbus device address</param>
        /// <returns>Error code</returns>
        private static ErrorCodes WritePropertyToDevice(SharkClient<byte> client, byte slaveAddress, uint channelId, 
			PrototypeAssignableProperty prop, ulong value, byte deviceAddress, ConfigureModbusModuleResult param)
        {
			var assignedParam = PrototypeAssignableProperty.AssignedParameters.Get(prop) as ModbusAssignablePropertyParameters;
			ErrorCodes err = 0;

			if(param.OnBeforeWriteProperty != null)
            {
				var actionParams = new ActionConfigureModbusModuleResult
				{
					Client = client,
					SscpAddress = slaveAddress,
					DeviceAddress = deviceAddress,
					ChannelId = channelId,
					Params = assignedParam,
					CancellationToken = param.CancellationToken,
				};
				// A non-zero code from this hook skips the write and the completion hook, and that
				// code is returned as the result.
				err = param.OnBeforeWriteProperty(actionParams);
			}

			if(err == 0)
            {
				var register_count = ModbusAssignablePropertyParameters.RegisterCount.Get(assignedParam);
				var data_length = 2 * register_count;
				// The frame is six header bytes followed by two data bytes per register. For
				// example, 2 registers give a 10-byte array.
				var data = new byte[6 + data_length];
				byte[] data_rsp;

				var regaddr = ModbusAssignablePropertyParameters.StartingRegister.Get(assignedParam);

				// command
				data[0] = 0x03;
				// slave address
				data[1] = deviceAddress;
				// register address
				data[2] = (byte)(regaddr >> 8);
				data[3] = (byte)regaddr;
				// register count
				data[4] = (byte)(register_count >> 8);
				data[5] = (byte)register_count;

				// Copies the value big-endian into the data bytes, so the last byte holds the
				// lowest 8 bits. For example, with one register and value 0x1234, data[6] is 0x12
				// and data[7] is 0x34. Bits above data_length*8 are dropped.
				for (int i = 0; i < data_length; ++i)
				{
					var shift = (data_length - i - 1) * 8;
					var temp = (byte)((value >> shift) & 0xFF);

					data[6 + i] = temp;
				}

				try
				{
					// Driver failures reach this code as SscpErrorException, and the exception's
					// error code becomes the result. The boolean return and the reply only lead
					// back to the existing 0.
					if (client.DriverCommand(slaveAddress, channelId, data, out data_rsp, param.CancellationToken) && data_rsp != null && data_rsp.Length > 0)
					{
						err = 0;
					}
				}
				catch (SscpErrorException ex)
				{
					err = ex.ErrorCode;
				}

				// The completion hook runs only after a write that returned 0. Its return value
				// replaces the result.
				if(err == 0 && param.OnWritePropertyComplete != null)
                {
					var actionParams = new ActionConfigureModbusModuleResult
					{
						Client = client,
						SscpAddress = slaveAddress,
						DeviceAddress = deviceAddress,
						ChannelId = channelId,
						Params = assignedParam,
						CancellationToken = param.CancellationToken,
					};
					err = param.OnWritePropertyComplete(actionParams);
				}
			}			

			return err;
		}

        /// <summary>
        /// Configures the MODBUS module device
        /// </summary>
        /// <param name="param">Parameters and results</param>
        /// <returns>Error code</returns>
        [Task(ConfigureModbusModuleBundleKey)]
		private static ErrorCodes ConfigureModbusModule(ConfigureModbusModuleResult param)
        {
			TaskInstance.Current.OperationStatus = GT._("Configuring module...");
			TaskInstance.Current.CompletionStatus = 0;

			ErrorCodes result = ErrorCodes.InternalError;

			// Flattens every (item, assigned property) pair under the endpoint, then sorts and
			// groups the pairs by the Modbus starting register. For example, two properties on
			// register 10 and one on register 12 give two groups, and the register 10 group holds
			// both properties. Items with no assigned properties are dropped.
			var grouped_props = param.Endpoint.DescendantsAndSelf()
                .Select(x => new
                {
                    Target = x,
                    Prop = AssignableProperties.AssignedHwProperties.Get(x),
                })
                .Where(x => x.Prop.Any())
                .SelectMany(x => x.Prop, (x, p) => new { x.Target, Prop = p })
                .OrderBy(x => ModbusAssignablePropertyParameters.StartingRegister.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)))
                .GroupBy(x => ModbusAssignablePropertyParameters.StartingRegister.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)))
                .ToArray();

			// With no assignable properties at all, nothing is written and the task ends with
			// ModuleCommissioningNoCommunicationBlock.
			if (grouped_props.Any())
			{
				byte slave_address = 0;
				var client = param.ClientInstance;

				try
				{
					// A client passed in by the caller is reused and not logged out here. Only a
					// client created on this line is logged out in the finally block.
					if (client == null)
					{
						client = ConnectionParametersGroup.CreateClientAndLogin(param.ItemController, out slave_address);
					}
					else
					{
						slave_address = ConnectionParametersGroup.GetSlaveAddress(param.ItemController);
					}

					var channel_id = HwChannelIdGenerators.Current.Get(param.ItemChannel).ChannelId(param.Endpoint);
					var device_params = DeviceProperties.DeviceParameters.Get(param.Endpoint);
					var device_address = ModbusDeviceParameters.DeviceAddressProperty.Get(device_params);

					if (param.OnBeforeAction != null)
					{
						var actionParams = new ActionConfigureModbusModuleResult
						{
							Client = client,
							SscpAddress = slave_address,
							DeviceAddress = device_address,
							ChannelId = channel_id,
							Params = null,
							CancellationToken = param.CancellationToken,
						};
						param.OnBeforeAction(actionParams);
					}

					var all_queries = grouped_props.Count();
					var query_counter = 0;

					foreach (var group in grouped_props)
                    {						
						var props = group.ToArray();

						ulong value = 0;

						// Each property value is shifted by its own ShiftValue and OR-ed into one
						// register value, so the properties of a group must occupy distinct bit
						// fields.
						foreach (var prop_data in props)
                        {
							var shift = ModbusAssignablePropertyParameters.ShiftValue.Get(PrototypeAssignableProperty.AssignedParameters.Get(prop_data.Prop));
							double error;
							value |= prop_data.Prop.GetPropertyValue(prop_data.Target, shift, out error);
							// The error is treated as a percentage. Above 2 the task emits a
							// warning but still writes the value.
							if(error > 2)
                            {
								var warningMsg = SH.Format(GT._("Value of '{0}' has significant error {1:0.#} %"), MetadataProperties.DisplayName.Get(PrototypeAssignableProperty.Property.Get(prop_data.Prop)), error);
								CommonTaskHelpers.EmitWarning("", warningMsg);
							}
						}
						// The frame uses the starting register and register count of the first
						// property in the group. Every member of the group shares the same
						// starting register.
						var data = PrototypeAssignableProperty.AssignedParameters.Get(props.First().Prop) as ModbusAssignablePropertyParameters;
						var start = ModbusAssignablePropertyParameters.StartingRegister.Get(data);
						var len = ModbusAssignablePropertyParameters.RegisterCount.Get(data);

						// The register is shown one-based (start + 1), and the value is shown in
						// hex.
						var msg = SH.Format(GT._("Writing register {0}/{1} to {2:X} (Completed {3} of {4})..."), start + 1, len, value, query_counter + 1, all_queries);
						CommonTaskHelpers.EmitInfo("", msg);
						TaskInstance.Current.OperationStatus = msg;

						result = WritePropertyToDevice(client, slave_address, channel_id, props.First().Prop, value, device_address, param);

						var stop = false;
						// The listed codes end the loop. Any other code moves on to the next
						// group, so result ends up holding the code of the last write attempted.
						switch (result)
						{
							case ErrorCodes.WrongParameter:
							case ErrorCodes.UnknownDriverCommand:
							case ErrorCodes.UnknownChannel:
							case ErrorCodes.SERR_INVALID_DRIVER_NAME:
							case ErrorCodes.SERR_DRIVER_NOT_SET:
							case ErrorCodes.NotImplemented:
							case ErrorCodes.ModuleCommissioningNoCommunicationBlock:
							case ErrorCodes.InternalError:
								stop = true;
								break;
						}

						if (stop)
							break;

						// Progress is computed before the counter is incremented. With 4 groups it
						// reads 0, 25, 50 and 75 after the writes. The final 100 is set after the
						// loop.
						TaskInstance.Current.CompletionStatus = 100.0 * query_counter / all_queries;
						++query_counter;
					}

					// This hook also runs when the loop was stopped by one of the codes above.
					// Params is null because the call is not tied to a single property.
					if (param.OnActionComplete != null)
					{
						var actionParams = new ActionConfigureModbusModuleResult
						{
							Client = client,
							SscpAddress = slave_address,
							DeviceAddress = device_address,
							ChannelId = channel_id,
							Params = null,
							CancellationToken = param.CancellationToken,
						};
						param.OnActionComplete(actionParams);
					}
				}
				catch (SscpErrorException ex)
				{
					result = ex.ErrorCode;
					TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
					TaskInstance.Current.CompletionStatus = 100;
				}
				catch(Exception)
                {
					// Any other exception maps to InternalError. The finally block still runs, so
					// a client created here is logged out.
					result = ErrorCodes.InternalError;
					TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
					TaskInstance.Current.CompletionStatus = 100;
				}
				finally
				{
					if (client != null && param.ClientInstance == null)
					{
						client.Logout(slave_address);
					}
				}
			}
			else
			{
				result = ErrorCodes.ModuleCommissioningNoCommunicationBlock;
			}

			TaskInstance.Current.OperationStatus = GT._("Operation finished.");
			// Success depends only on result, which after the loop is the code of the last write.
			TaskInstance.Current.OperationResult = result == ErrorCodes.NoError ? TaskOperationResult.Succeeded
				: TaskOperationResult.Failed;
			TaskInstance.Current.CompletionStatus = 100;

			return result;
		}
    }

}
