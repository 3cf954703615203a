/*
 * Reads a Modbus module's configuration registers through a Shark client and writes the decoded
 * values back into the solution model's assignable properties. The three task entry points follow
 * the same pattern: reuse the caller's client or create and log in a new one, and in a finally
 * block log out only a client created locally. AggregateAssignableProperties collects every
 * (child, property) pair under a device and groups the pairs by starting register.
 * ProcessPropertyGroup then sends one read request per group and splits the returned big-endian
 * value into bit fields using each property's shift. CheckModuleId reads input register 0 so that
 * declared and detected module identifiers can be compared before a download.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Caldelio;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// The private task methods carry the key constants in their Task attributes, and the bundle
	/// fields at the end construct bundles from the same keys.
	/// </summary>
	public static class ModbusModuleConfigurationDownloadTask
	{
		/// <summary>
		/// Each task key below is built by appending a suffix to this bundle key.
		/// </summary>
		public const string ModbusModuleConfigurationDownloadBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.ModbusModuleConfigurationDownload";

		public const string CheckModuleIdTaskKey =
			ModbusModuleConfigurationDownloadBundleKey + ".CheckModuleId";

		public const string DownloadConfigurationTaskKey =
			ModbusModuleConfigurationDownloadBundleKey + ".DownloadConfiguration";

		public const string DownloadConfigurationAfterDetectionTaskKey =
			ModbusModuleConfigurationDownloadBundleKey + ".Detect.DownloadConfiguration";

		/// <summary>
		/// Reads the module identifier and stores the declared and detected values in the
		/// parameter. If DriverCommand returns false, the identifiers stay unchanged and the task
		/// still reports success.
		/// </summary>
		[Task(CheckModuleIdTaskKey)]
		private static ErrorCodes CheckModuleId(ModbusModuleConfigurationDownloadResult parameter)
		{
			TaskInstance.Current.OperationStatus = GT._("Check module identifier...");
			TaskInstance.Current.CompletionStatus = 0;

			// A device with no assignable properties fails with NoSuchFile before any connection
			// is opened.
			if (AggregateAssignableProperties(parameter.Endpoint).Length == 0)
			{
				TaskInstance.Current.OperationStatus = GT._("Operation finished.");
				TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
				TaskInstance.Current.CompletionStatus = 100;

				return ErrorCodes.NoSuchFile;
			}

			byte slaveAddress;
			var sharkClient = parameter.ClientInstance;
			// Client ownership: a client supplied by the caller only needs its slave address
			// looked up. Otherwise a client is created and logged in here, and the finally block
			// logs it out.
			if (sharkClient == null)
			{
				sharkClient = ConnectionParametersGroup.CreateClientAndLogin(parameter.ItemController, out slaveAddress);
			}
			else
			{
				slaveAddress = ConnectionParametersGroup.GetSlaveAddress(parameter.ItemController);
			}

			try
			{
				{
					var declaredModuleIdentifier = CaldelioDevice_Properties.ModuleId.Get(parameter.Endpoint);
					var channelId = SolutionModel.HwChannelIdGenerators.Current.Get(parameter.ItemChannel)
						.ChannelId(parameter.Endpoint);

					var moduleParameters = DeviceProperties.DeviceParameters.Get(parameter.Endpoint);
					var moduleAddress = ModbusDeviceParameters.DeviceAddressProperty.Get(moduleParameters);

					var requestBytes = new byte[]
					{
						0x02, // Read register(s). Mandatory for SSCP protocol.
						moduleAddress, // Device address on the RS485 protocol.
						0x00, 0x00, // HIGH BYTE, LOW BYTE - Input register offset 0.
						0x00, 0x01, // HIGH BYTE, LOW BYTE - Number of Input register(s).
					};

					// The response is read as a big-endian 16-bit value, so it needs at least two
					// bytes. For example, bytes 0x01, 0x2C give an identifier of 300.
					if (sharkClient.DriverCommand(slaveAddress, channelId, requestBytes, out var moduleId,
					    parameter.CancellationToken))
					{
						var value = BinaryPrimitives.ReadUInt16BigEndian(moduleId);
						parameter.DeclaredIdentifier = declaredModuleIdentifier;
						parameter.DetectedIdentifier = value;
					}
				}
			}
			catch (SscpErrorException sscpErrorException)
			{
				// SSCP error codes go back to the caller unchanged, with the task marked as
				// failed. Other exceptions propagate after the finally block runs.
				TaskInstance.Current.OperationStatus = GT._("Operation finished.");
				TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
				TaskInstance.Current.CompletionStatus = 100;

				return sscpErrorException.ErrorCode;
			}
			finally
			{
				// This tests parameter.ClientInstance rather than sharkClient, so a client owned
				// by the caller stays logged in.
				if (parameter.ClientInstance == null)
				{
					sharkClient?.Logout(slaveAddress);
				}
			}

			TaskInstance.Current.OperationStatus = GT._("Operation finished");
			TaskInstance.Current.OperationResult = TaskOperationResult.Success;
			TaskInstance.Current.CompletionStatus = 100;

			return 0;
		}

		/// <summary>
		/// Applies the same empty-properties check as CheckModuleId, then delegates the connection
		/// and the register reads to ProcessAggregatedProperties.
		/// </summary>
		[Task(DownloadConfigurationTaskKey)]
		private static ErrorCodes DownloadModbusModuleConfiguration(ModbusModuleConfigurationDownloadResult parameter)
		{
			TaskInstance.Current.OperationStatus = GT._("Downloading module configuration...");
			TaskInstance.Current.CompletionStatus = 0;

			var aggregatedProperties = AggregateAssignableProperties(parameter.Endpoint);
			if (aggregatedProperties.Length == 0)
			{
				TaskInstance.Current.OperationStatus = GT._("Operation finished.");
				TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
				TaskInstance.Current.CompletionStatus = 100;

				return ErrorCodes.NoSuchFile;
			}

			return ProcessAggregatedProperties(aggregatedProperties, parameter);
		}

		/// <summary>
		/// Returns NoError at once when no modules were detected. Otherwise it downloads each
		/// device in configurationResult.Devices over one shared client. The method returns NoError
		/// whatever the per-group results are, and it passes CancellationToken.None, so reads here
		/// cannot be cancelled.
		/// </summary>
		[Task(DownloadConfigurationAfterDetectionTaskKey)]
		private static ErrorCodes DownloadConfigurationForDevices(DetectCaldelioModulesResult result,
			DownloadDeviceConfigurationResult configurationResult)
		{
			if (result.DetectedModules == null)
			{
				return ErrorCodes.NoError;
			}

			byte slaveAddress;
			var sharkClient = result.ClientInstance;
			if (sharkClient == null)
			{
				sharkClient = ConnectionParametersGroup.CreateClientAndLogin(result.ItemController, out slaveAddress);
			}
			else
			{
				slaveAddress = ConnectionParametersGroup.GetSlaveAddress(result.ItemController);
			}

			try
			{
				foreach (var item in configurationResult.Devices)
				{
					TaskInstance.Current.OperationStatus = SH.Format(GT._("Downloading configuration for module: {0}"), item.GetName());
					// Progress is reset for each device, so the completion percentage restarts
					// with every module.
					TaskInstance.Current.CompletionStatus = 0;

					// Devices without assignable properties are skipped without opening anything
					// extra, since the client is already shared.
					var aggregatedProperties = AggregateAssignableProperties(item);
					if (aggregatedProperties.Length == 0)
					{
						continue;
					}

					// Progress counts register groups, not individual properties, because
					// ProcessPropertyGroup increments processedCount once per group.
					var totalCount = aggregatedProperties.Length;
					var processedCount = 0;

					var channelId = SolutionModel.HwChannelIdGenerators.Current.Get(result.ItemChannel)
						.ChannelId(item);

					var location = SolutionModel.DeviceProperties.DeviceParameters.Get(item);
					var deviceAddress = ModbusDeviceParameters.DeviceAddressProperty.Get(location);

					foreach (var group in aggregatedProperties)
					{
						var propertyGroup = group.ToArray();
						var returnedResult = ProcessPropertyGroup(
								propertyGroup, sharkClient, slaveAddress, channelId, deviceAddress,
								totalCount, ref processedCount, CancellationToken.None
							);

						// This break leaves only the inner group loop, so the outer loop still
						// moves on to the next device.
						if (IsTerminalErrorCode(returnedResult))
						{
							// If the module intended for download is different than the detected one,
							// it will return code 277 and terminate the current operation.
							// If we continue with the next module, it will improperly returns
							// code 258.
							break;
						}
					}
				}
			}
			finally
			{
				if (result.ClientInstance == null)
				{
					sharkClient?.Logout(slaveAddress);
				}
			}

			return ErrorCodes.NoError;
		}

		/// <summary>
		/// The caller guarantees a non-empty array, so the loop sets result at least once before it
		/// is reported. The InternalError starting value only matters if that assumption fails.
		/// </summary>
		private static ErrorCodes ProcessAggregatedProperties(
			IGrouping<int, (object Child, SolutionModel.PrototypeAssignableProperty Property)>[]
				aggregatedProperties,
			ModbusModuleConfigurationDownloadResult parameter)
		{
			var result = ErrorCodes.InternalError;
			byte slaveAddress;
			var client = parameter.ClientInstance;
			if (client == null)
			{
				client = ConnectionParametersGroup.CreateClientAndLogin(parameter.ItemController, out slaveAddress);
			}
			else
			{
				slaveAddress = ConnectionParametersGroup.GetSlaveAddress(parameter.ItemController);
			}

			try
			{
				var channelId = SolutionModel.HwChannelIdGenerators.Current.Get(parameter.ItemChannel)
					.ChannelId(parameter.Endpoint);

				var location = SolutionModel.DeviceProperties.DeviceParameters.Get(parameter.Endpoint);
				var deviceAddress = ModbusDeviceParameters.DeviceAddressProperty.Get(location);

				// Count() on the array equals its length, which is the number of register groups
				// used for the progress percentage.
				var totalCount = aggregatedProperties.Count();
				var processedCount = 0;

				// The module identifier is written into the model before any register is read, and
				// only when both flags are set.
				if (parameter.IsModuleIdentifierDifferent && parameter.UpdateModuleIdentifier)
				{
					var message = SH.Format(GT._("Updating Module ID to {0}"), parameter.DetectedIdentifier);
					TaskInstance.Current.OperationStatus = message;
					CommonTaskHelpers.EmitInfo("", message);

					// It should have been set before, but in case there was an outdated Module Id,
					// we should update it again.
					CaldelioDevice_Properties.ModuleId.Set(parameter.Endpoint, parameter.DetectedIdentifier);
				}

				foreach (var group in aggregatedProperties)
				{
					result = ProcessPropertyGroup(
						group.ToArray(), client, slaveAddress, channelId, deviceAddress,
						totalCount, ref processedCount, parameter.CancellationToken
					);

					// A non-terminal error does not stop the loop, and the next group overwrites
					// result. The task outcome therefore reflects the last group processed or the
					// terminal error that stopped the loop.
					if (IsTerminalErrorCode(result))
					{
						// If the module intended for download is different than the detected one,
						// it will return code 277 and terminate the current operation.
						// If we continue with the next module, it will improperly returns
						// code 258.
						break;
					}
				}
			}
			finally
			{
				if (parameter.ClientInstance == null)
				{
					client?.Logout(slaveAddress);
				}
			}

			// Success is reported only when the final result is NoError.
			TaskInstance.Current.OperationStatus = GT._("Operation finished.");
			TaskInstance.Current.OperationResult =
				result == ErrorCodes.NoError ? TaskOperationResult.Success : TaskOperationResult.Failure;
			TaskInstance.Current.CompletionStatus = 100;

			return result;
		}

		/// <summary>
		/// The listed codes stop processing of the remaining register groups. Any other code,
		/// including NoError and unlisted SSCP errors, lets the loop continue.
		/// </summary>
		private static bool IsTerminalErrorCode(ErrorCodes result)
		{
			switch (result)
			{
				case ErrorCodes.InternalError:
				case ErrorCodes.NoSuchFile:
				case ErrorCodes.InsufficientRights:
				case ErrorCodes.EROFS:
				case ErrorCodes.EROFS_address:
				case ErrorCodes.InvalidState:
				case ErrorCodes.EMODPAIR_VALUES:
				case ErrorCodes.EMODRANGE_VALUE:
				case ErrorCodes.Unknown:
					return true;

				default:
					return false;
			}
		}


		/// <summary>
		/// Every pair in children shares one starting register, so the register count is taken from
		/// the first property alone. processedCount is incremented before the read, so progress
		/// counts attempted groups rather than successful ones.
		/// </summary>
		private static ErrorCodes ProcessPropertyGroup(
			(object Child, SolutionModel.PrototypeAssignableProperty Property)[] children,
			SharkClient<byte> client,
			byte slaveAddress,
			uint channelId,
			byte deviceAddress,
			int totalCount,
			ref int processedCount,
			CancellationToken cancellationToken
		)
		{
			// First() would throw on an empty array, but groups produced by GroupBy always contain
			// at least one element.
			var assignedModbusParameters = (SolutionModel.ModbusAssignablePropertyParameters) SolutionModel
				.PrototypeAssignableProperty.AssignedParameters
				.Get(children.First().Property);

			var registerStart = SolutionModel.ModbusAssignablePropertyParameters.StartingRegister.Get(assignedModbusParameters);
			var registerCount = SolutionModel.ModbusAssignablePropertyParameters.RegisterCount.Get(assignedModbusParameters);

			// The start and count are split into high and low bytes. For example, register start
			// 0x0123 is sent as 0x01, 0x23. Values above 0xFFFF lose their upper bits.
			var requestData = new byte[]
			{
				0x02, // Read holding register(s). Mandatory for SSCP protocol.
				deviceAddress, // Device address on the RS485 protocol.
				(byte)(registerStart >> 8), (byte)(registerStart & 0xff), // HIGH BYTE, LOW BYTE - Output register offset.
				(byte)(registerCount >> 8), (byte)(registerCount & 0xff), // HIGH BYTE, LOW BYTE - Number of Input register(s)
			};

			try
			{
				// registerStart + 1 shows a 1-based register number in the message.
				var logMessage = SH.Format(GT._("Reading register {0}/{1} (Completed {2} of {3})..."),
					registerStart + 1, registerCount, ++processedCount, totalCount);

				// For example, the third of four groups sets completion to 75.
				TaskInstance.Current.CompletionStatus = 100.0 * processedCount / totalCount;
				CommonTaskHelpers.EmitInfo("", logMessage);
				TaskInstance.Current.OperationStatus = logMessage;

				// A failed or null read returns InternalError only when registers were requested.
				// A zero-count group counts as success and writes no values.
				if (client.DriverCommand(slaveAddress, channelId, requestData, out var responses, cancellationToken) &&
				    responses != null)
				{
					//NOTE: The parameter `NogaCount` in the descriptor corresponds to the value in `RegisterCount`
					var fixedByteCount = Math.Min(8, 2 * registerCount);

					// At most 8 bytes, which is four registers, fit into the 64-bit accumulator,
					// and any further registers are ignored. For example, a count of 1 gives 2
					// bytes and a count of 6 gives 8 bytes.
					ulong returnedValue = 0;
					// The bytes are assembled big-endian with the first byte most significant. For
					// example, 0x12, 0x34 becomes 0x1234.
					for (int i = 0; i < fixedByteCount; i++)
					{
						int shift = (fixedByteCount - 1 - i) * 8;
						ulong nextValue = (ulong) responses[i] << shift;
						returnedValue |= nextValue;
					}

					// Sorting by ascending shift lets each property's field run from its own shift
					// up to the next property's shift.
					var sortedValues = children.OrderBy(p =>
							SolutionModel.ModbusAssignablePropertyParameters.ShiftValue.Get(SolutionModel
								.PrototypeAssignableProperty.AssignedParameters.Get(p.Property)))
						.ToList();

					var parentShift = 0;
					// The last property has no next shift, so its field extends to the top of the
					// assembled value.
					for (int i = 0; i < sortedValues.Count; i++)
					{
						if (i < sortedValues.Count - 1)
						{
							parentShift = SolutionModel.ModbusAssignablePropertyParameters.ShiftValue.Get(SolutionModel
								.PrototypeAssignableProperty.AssignedParameters.Get(sortedValues[i + 1].Property));
						}
						else
						{
							parentShift = 0;
						}

						var property = sortedValues[i];

						var childShift = SolutionModel.ModbusAssignablePropertyParameters.ShiftValue.Get(SolutionModel
							.PrototypeAssignableProperty.AssignedParameters.Get(property.Property));

						int upperLimit = fixedByteCount * 8;
						// Field width example with 16 bits and shifts 0 and 8: the first property
						// gets width 8 - 0 = 8 and the last gets 16 - 8 = 8. If the next shift is
						// also 0, the width falls back to the remaining bits.
						if (parentShift != 0)
						{
							upperLimit = parentShift - childShift;
						}
						else
						{
							upperLimit -= childShift;
						}

						// The 64-bit case is handled separately because C# masks a ulong shift
						// count to six bits, so 1UL << 64 would give 1 instead of 0.
						var mask = upperLimit >= 64 ? ulong.MaxValue : (1UL << upperLimit) - 1;
						// The shift binds tighter than the mask, so the value is shifted first and
						// then masked. For example, 0x1234 with shift 8 and width 8 gives 0x12.
						var parentValue = returnedValue >> childShift & (mask);

						property.Property.SetPropertyValue(property.Child, parentValue);
					}
				}
				else if (registerCount != 0)
				{
					return ErrorCodes.InternalError;
				}
			}
			catch (SscpErrorException error)
			{
				// SSCP codes are returned as-is so that IsTerminalErrorCode can classify them. Any
				// other exception becomes InternalError.
				return error.ErrorCode;
			}
			catch (Exception)
			{
				return ErrorCodes.InternalError;
			}

			return ErrorCodes.NoError;
		}

		/// <summary>
		/// Builds a list of properties from respective containers.
		/// An entry containing child entry with shifted value greater than zero might be a child
		/// to a parent entry. They must be processed as pair. The values of such pair are processed
		/// and after they are split and send to user's apropriate properties.
		/// 
		/// Aggregation is performed by Starting Register parameter from Modbus Assignable Property.
		/// The GroupBy operation is order guarded, so there is no need to order properties after that operation.
		///
		/// Result is provided in a form of two dimensional array.
		/// The first dimension is processing order.
		/// The second dimension are all Child Objects, Property Pairs linked to
		/// the same Starting Register in the Modbus Registry.
		/// </summary>
		/// <returns>An order-guarded list of shifted values grouped by starting registry.</returns>
		private static IGrouping<int,
			(object Child, SolutionModel.PrototypeAssignableProperty Property)>[] AggregateAssignableProperties(
			Item device
		)
		{
			// OrderBy is stable, so pairs sharing a register keep their descendant order. The
			// groups come out in ascending register order; for example, registers 5, 2, 5 give
			// group 2 followed by group 5.
			return device.DescendantsAndSelf()
				.Select((object x) => (x, components: SolutionModel.AssignableProperties.AssignedHwProperties.Get(x)))
				.Where(x => x.components.Any())
				.SelectMany(x => x.components,
					(x, prop) => (x.x, prop))
				.OrderBy(x =>
					SolutionModel.ModbusAssignablePropertyParameters.StartingRegister.Get(SolutionModel
						.PrototypeAssignableProperty.AssignedParameters.Get(x.prop)))
				.GroupBy(x =>
					SolutionModel.ModbusAssignablePropertyParameters.StartingRegister.Get(SolutionModel
						.PrototypeAssignableProperty.AssignedParameters.Get(x.prop)))
				.ToArray();
		}

		/// <summary>
		/// Each bundle passes its task key as both constructor arguments. The tuple's types match
		/// the parameters of the task method registered under the same key.
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes,
				Tuple<ModbusModuleConfigurationDownloadResult>>
			CheckModuleIdBundle =
				new TaskBundleDefinition<TaskBundleParameters, ErrorCodes,
					Tuple<ModbusModuleConfigurationDownloadResult>>(CheckModuleIdTaskKey, CheckModuleIdTaskKey);

		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes,
				Tuple<ModbusModuleConfigurationDownloadResult>>
			DownloadConfigurationBundle =
				new TaskBundleDefinition<TaskBundleParameters, ErrorCodes,
					Tuple<ModbusModuleConfigurationDownloadResult>>(DownloadConfigurationTaskKey,
					DownloadConfigurationTaskKey);

		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes,
				Tuple<DetectCaldelioModulesResult, DownloadDeviceConfigurationResult>>
			DownloadConfigurationForDetectedBundle =
				new TaskBundleDefinition
					<TaskBundleParameters, ErrorCodes, Tuple<DetectCaldelioModulesResult,
						DownloadDeviceConfigurationResult>>(DownloadConfigurationAfterDetectionTaskKey,
					DownloadConfigurationAfterDetectionTaskKey);
	}
}
