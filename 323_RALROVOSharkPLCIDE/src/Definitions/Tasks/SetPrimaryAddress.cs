/*
 * Changes the primary address of one M-Bus meter, chosen by its current primary or secondary
 * address, through the controller that owns the given channel. SetPrimaryAddress validates the
 * controller's connection settings, connects, logs in and sends one driver command. Success means
 * only that the command returned true; the reply bytes are not read. The final status shows a
 * finished message or the exception text.
 */
using System;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;


namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// OldAddress holds a primary address or a 32-bit secondary address, depending on AddressType.
    /// NewAddress is sent as one byte.
    /// </summary>
    public class SetPrimaryAddressResult
    {
		public Item Channel { get; set; }
		public MbusAddressType AddressType { get; set; }
		public int OldAddress { get; set; }
		public int NewAddress { get; set; }
	}



	public static class SetPrimaryAddressTask
	{
		public const string SetPrimaryAddressBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.SetPrimaryAddress";

		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<SetPrimaryAddressResult>>
			Bundle
			= new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<SetPrimaryAddressResult>>(SetPrimaryAddressBundleKey,
				SetPrimaryAddressBundleKey);

		/// <summary>
		/// Nastavuje prim√°rn√≠ adresu Mbus slave
		/// </summary>
		[Task(SetPrimaryAddressBundleKey)]
		static ErrorCodes SetPrimaryAddress(SetPrimaryAddressResult param)
		{
			TaskInstance.Current.OperationStatus = GT._("Setting meter address");
			TaskInstance.Current.CompletionStatus = 0;

			ErrorCodes error = ErrorCodes.Unknown;
			string opMsg = GT._("Operation finished");
			// najdu plc
			Item plc = param.Channel.Parent as Item;

			if (plc == null) return ErrorCodes.Unknown;

			ConnectionParametersGroup cpg = ControllerProperties.ConnectionParamsGroup.Get(plc);

			if (!ConnectionParametersGroup.ValidateConnectionParameters(cpg,
				msg => ControllerCommonTasks.EmitError(plc, null, msg), msg => ControllerCommonTasks.EmitWarning(plc, null, msg)))
			{
				TaskInstance.Current.OperationResult = TaskOperationResult.Error;
				return ErrorCodes.InternalError;
			}

			string plcUser = ConnectionParametersGroup.User.Get(cpg);
			string plcPassword = ConnectionParametersGroup.Password.Get(cpg);
			byte slvAddress = ConnectionParametersGroup.SlaveAddress.Get(cpg);
			ConnectionParameters connectParams = ConnectionParametersGroup.ConnectionParametersDefinition.Get(cpg);
			string proxyID = connectParams.TypeId == "Proxy" ? ConnectionProperties.ProxyId.Get(connectParams) : String.Empty;

			var tcpClient = ConnectionParametersGroup.ClientInstance.Get(cpg);

			try
			{
				tcpClient.Connect(ConnectionParametersGroup.ConnectionParameters.Get(cpg));

				try
				{
					tcpClient.LoginExtended(slvAddress, plcUser, plcPassword, proxyID);

					// The command code is a 32-bit hash of the channel's name, so renaming the
					// channel changes the code sent.
					uint driverCmdCode = RealTimeChannelDeployHelper.GetStringFNV1Hash32(ItemProperties.NameProperty.Get(param.Channel));

					// skuten√Ω obsah
					byte[] driverCmdData = new byte[11];

					try
					{
						// The 11-byte frame is: byte 0 command 4, byte 1 address type, the old
						// address from byte 2, and the new address at byte 10. Unused bytes stay
						// 0.
						driverCmdData[0] = 4;
						if (param.AddressType == MbusAddressType.Primary)
						{
							driverCmdData[1] = 0;
							driverCmdData[2] = (byte)param.OldAddress;
							driverCmdData[10] = (byte)param.NewAddress;
						}
						else
						{
							driverCmdData[1] = 1;
							// The secondary address is written most significant byte first, as
							// plain binary: 0x01020304 gives 01 02 03 04.
							driverCmdData[2] = (byte)(param.OldAddress >> 24);
							driverCmdData[3] = (byte)(param.OldAddress >> 16);
							driverCmdData[4] = (byte)(param.OldAddress >> 8);
							driverCmdData[5] = (byte)(param.OldAddress & 0xff);
							driverCmdData[10] = (byte)param.NewAddress;
						}

						byte[] responseData;
						// Success depends only on this return value; responseData is ignored.
						if (tcpClient.DriverCommand(slvAddress, driverCmdCode, driverCmdData, out responseData, System.Threading.CancellationToken.None))
						{
							error = ErrorCodes.NoError;
						}
					}
					catch (SscpErrorException ex)
					{
						error = ex.ErrorCode;
					}

					tcpClient.Logout(slvAddress);
				}
				finally
				{
					tcpClient.Disconnect();
				}
			}
			catch (SscpErrorException ex)
			{
				error = ex.ErrorCode;
				opMsg = ex.Message;
			}
			catch (Exception ex)
			{
				error = ErrorCodes.Unknown;
				opMsg = ex.Message;
			}

			TaskInstance.Current.OperationStatus = opMsg;
			TaskInstance.Current.OperationResult = error == ErrorCodes.NoError
				? TaskOperationResult.Success
				: TaskOperationResult.Error;
			TaskInstance.Current.CompletionStatus = 100;

			return error;
		}
	}
}
