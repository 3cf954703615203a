/*
 * Scans the M-Bus channel above an endpoint for meters, either over a primary address range or
 * through the controller's secondary-address search, as a cancellable task. SearchForMeters finds
 * the controller and its connection settings, connects, logs in and sends one driver command.
 * While that command runs, progress reports arrive at tcpClient_OperationProgressDrvCmd, which
 * updates the completion percentage and, for secondary search, the status text. The reply is
 * parsed into DetectedMbusMeter entries stored in the DetectMeterResult passed in. The final
 * status shows either a finished message or the exception text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Platforms;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;


namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// One meter found by a search. Import and Create aren't set by this task and stay false.
	/// </summary>
	public class DetectedMbusMeter
	{
		public bool Import { get; set; }
		public bool Create { get; set; }
		public byte Address { get; set; }
		public int IdentNr { get; set; }
		public string Manufacturer { get; set; }
		public byte Version { get; set; }
		public MbusMediumType Medium { get; set; }
	}


    /// <summary>
    /// Input and output of the search. StartAddress and EndAddress are used only for primary
    /// search, and Meters is filled on success. RetrieveMeterInfo isn't read by this task.
    /// </summary>
    public class DetectMeterResult
    {
        public Item Endpoint { get; set; }
        public MbusAddressType AddressType { get; set; }
        public int StartAddress { get; set; }
        public int EndAddress { get; set; }
        public bool RetrieveMeterInfo { get; set; }
        public DetectedMbusMeter[] Meters { get; set; }
    }


    public static class SearchForMetersTask
    {
        public const string SearchForMetersBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.SearchForMeters";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<DetectMeterResult>>
            Bundle
            = new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<DetectMeterResult>>(SearchForMetersBundleKey,
                SearchForMetersBundleKey);

		/// <summary>
		/// Runs for each progress event of the driver command. userData is the DetectMeterResult
		/// passed to DriverCommand, which tells the handler the address type.
		/// </summary>
		private static void tcpClient_OperationProgressDrvCmd(object sender, DriverCommandProgress progress, object userData)
		{
			TaskInstance.Current.CompletionStatus = progress.CompletionStatus;

			// A value of 1 in byte 0 marks a search report. Bytes 1-4 hold the current mask in
			// machine byte order and byte 5 holds the probe outcome.
			if (progress.OptionalData != null && progress.OptionalData[0] == 1)
			{
				// data jsou na pozici 1 jen u hledan√≠ sekund√°rn√≠ adresy
				DetectMeterResult param = userData as DetectMeterResult;
				if (param != null && param.AddressType == MbusAddressType.Secondary)
				{
					// maska
					uint mask = GenericBitConverter.ReadUInt32(Endianness.OS, progress.OptionalData, 0+1);
					// informace o v√Ωsledku rub√°n√≠ slav≈Ø
					string slavesResult = string.Empty;
					// Outcome codes other than 0, 1 and 2 leave the text empty.
					switch (progress.OptionalData[5])
					{
						case 0: slavesResult = GT._("No response"); break;
						case 1: slavesResult = GT._("Collision"); break;
						case 2: slavesResult = GT._("Single slave"); break;
					}

					// A single-slave outcome shows the mask in decimal; the other outcomes show it
					// as 8 hex digits.
					if (progress.OptionalData[5] == 2)
					{
						TaskInstance.Current.OperationStatus = SH.Format(GT._("Found meter with secondary address {0}"), mask);
					}
					else
					{
						TaskInstance.Current.OperationStatus = SH.Format(GT._("Current search mask {0:X8}, result {1}"), mask, slavesResult);
					}

				}
			}
		}

        /// <summary>
        /// Hled√° Mbus meter
        /// </summary>
        [Task(SearchForMetersBundleKey)]
        static ErrorCodes SearchForMeters(DetectMeterResult param)
        {
			// The parent bundle's cancellation token is later passed to DriverCommand, so the
			// search can be cancelled.
			TaskBundleParameters param2 = TaskInstance.Current.ParentBundle.Parameters;

            TaskInstance.Current.OperationStatus = GT._("Search in progress");
            TaskInstance.Current.CompletionStatus = 0;

            // error stays Unknown unless the command succeeds with a non-empty reply, so a false
            // return or an empty reply counts as failure.
            ErrorCodes error = ErrorCodes.Unknown;
            string opMsg = GT._("Operation finished");
            // najdu plc
            Item plc = param.Endpoint.ParentsAndSelfFirstOrDefault("controller");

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

					// hled√°n√≠ za pomoc√≠ SSCP p≈ô√≠kazu DriverCommand

					uint driverCmdCode = HwChannelIdGenerators.Current.Get(param.Endpoint.ParentsAndSelfFirstOrDefault("channel")).ChannelId(param.Endpoint);
					
					// skuten√Ω obsah
					byte[] sendData = new byte[3];

                    try
                    {
                        // Primary search sends command 1 with the start and end address, each cut
                        // to one byte. Secondary search sends command 2, and the other two bytes
                        // stay 0.
                        if (param.AddressType == MbusAddressType.Primary)
                        {
                            sendData[0] = 1; // cmd
                            sendData[1] = (byte)param.StartAddress;
                            sendData[2] = (byte)param.EndAddress;
                        }
                        else
                        {
                            sendData[0] = 2; // cmd
                        }
						// Add Event Handler to get notified on driver command progress
						tcpClient.OperationProgressDriverCommand += tcpClient_OperationProgressDrvCmd;
						byte[] responseData;
						// Progress events reach the handler above while this call runs, with param
						// as userData.
						if (tcpClient.DriverCommand(slvAddress, driverCmdCode, sendData, out responseData, param2.CancellationToken, param) && responseData != null && responseData.Length > 0)
						{
							// The reply starts with a big-endian 4-byte version, and the entries
							// follow from byte 4.
							int version = (responseData[0] << 24) | (responseData[1] << 16) | (responseData[2] << 8) | responseData[3];

							// obsah
							int pos = 4; // p≈ôesko≈ô√≠me a≈æ na devices

							List<DetectedMbusMeter> detectedMeters = new List<DetectedMbusMeter>();
							while (pos < responseData.Length)
							{
								DetectedMbusMeter dMtr = new DetectedMbusMeter();

								dMtr.Address = responseData[pos++];
								// From version 1 on, each entry is 9 bytes: address, 4-byte
								// big-endian identity, 2-byte manufacturer code, version and
								// medium. So 18 entry bytes give two meters. With version 0 only
								// the address byte is read and no meter is added.
								if (version >= 1)
								{
									dMtr.IdentNr = (responseData[pos++] << 24) | (responseData[pos++] << 16) | (responseData[pos++] << 8) | responseData[pos++];
									short manufacturerShort = (short)((responseData[pos++] << 8) | responseData[pos++]);
									// Three 5-bit letters, each plus 64 giving an ASCII capital;
									// 0x0421 reads "AAA", and a zero code shows as unknown.
									byte[] manStr = { (byte)((manufacturerShort >> 10) + 64), (byte)(((manufacturerShort >> 5) & 0x1F) + 64), (byte)((manufacturerShort & 0x1F) + 64) };
									dMtr.Manufacturer = (manufacturerShort != 0) ? Encoding.ASCII.GetString(manStr) : GT._("unknown");
									dMtr.Version = responseData[pos++];
									byte medium = responseData[pos++];
									// Medium bytes outside MbusMediumType map to Unknown instead
									// of an undefined enum value.
									if (Enum.IsDefined(typeof(MbusMediumType), (int)medium))
									{
										dMtr.Medium = (MbusMediumType)medium;
									}
									else
									{
										dMtr.Medium = MbusMediumType.Unknown;
									}
									detectedMeters.Add(dMtr);
								}
							}

							// Meters is set only on this success path; on any failure it keeps its
							// previous value.
							param.Meters = detectedMeters.ToArray();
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
                // The exception text replaces the finished message as the final status.
                opMsg = ex.Message;
            }
			catch (Exception ex)
			{
				error = ErrorCodes.Unknown;
				opMsg = ex.Message;
			}

			TaskInstance.Current.OperationStatus = opMsg;
			TaskInstance.Current.OperationResult = error == 0
                ? TaskOperationResult.Success
                : TaskOperationResult.Error;
            // Completion jumps to 100 whatever the outcome, after the progress handler's last
            // value.
            TaskInstance.Current.CompletionStatus = 100;

            return error;
		}
	}
}
