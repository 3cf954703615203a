/*
 * Reads the identification data and variable list of one M-Bus meter from a controller as a
 * background task. ProcessMeterResult carries both the request (channel item, address type,
 * primary address or identification number) and the decoded reply. ProcessMeter connects using the
 * parent item's connection settings and logs in. It then sends one driver command addressed by a
 * hash of the channel name, decodes the byte reply into the result, logs out and disconnects.
 * Progress and outcome are reported through TaskInstance.Current, and Bundle exposes the task
 * under the same key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Serves as both input and output of ProcessMeter: Channel, AddressType, Address and IdentNr
    /// are read as the request, while IdentNr, Manufacturer, Version, Medium and Variables are
    /// overwritten with what the meter reports.
    /// </summary>
    public class ProcessMeterResult
    {
        public Item Channel { get; set; }
        public MbusAddressType AddressType { get; set; }
        public int Address{ get; set; }
        public int IdentNr { get; set; }
        public string Manufacturer { get; set; }
        public byte Version { get; set; }
        public MbusMediumType Medium { get; set;}
        public MbusVariableModel[] Variables { get; set; }
    }

    public static class ProcessMeterTask
    {
        public const string ProcessMeterBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.ProcessMeter";

        [Task(ProcessMeterBundleKey)]
        private static ErrorCodes ProcessMeter(ProcessMeterResult param)
        {
            TaskInstance.Current.OperationStatus = GT._("Retrieving meter info");
            TaskInstance.Current.CompletionStatus = 0;

            var result = ErrorCodes.NoError;
            string operationResult = GT._("Operation finished");
            // Defaults are set first so that a failed or empty reply still leaves readable values;
            // Variables stays null unless a reply with data is decoded.
            param.Manufacturer = GT._("unknown");
            param.Version      = 0;
            param.Medium       = MbusMediumType.Other;
            param.Variables    = null;

	        // The connection settings are read from the parent of the channel item, not from the
	        // channel itself.
	        var channel = param.Channel.Parent as Item;

            // Without a parent item there is no controller connection to use, and NoError is
            // returned with the defaults unchanged.
            if (channel == null)
            {
                return result;
            }

            var connectionParametersGroup = ControllerProperties.ConnectionParamsGroup.Get(channel);
	        var user = ConnectionParametersGroup.User.Get(connectionParametersGroup);
	        var password = ConnectionParametersGroup.Password.Get(connectionParametersGroup);
            var addr = ConnectionParametersGroup.SlaveAddress.Get(connectionParametersGroup);

            var connectionParams = ConnectionParametersGroup.ConnectionParametersDefinition.Get(connectionParametersGroup);

            // A proxy id is passed to LoginExtended only when the connection type is "Proxy";
            // otherwise an empty string is sent.
            var proxyId = connectionParams.TypeId == "Proxy"
							? ConnectionProperties.ProxyId.Get(connectionParams) : "";

            var client = ConnectionParametersGroup.ClientInstance.Get(connectionParametersGroup);

            try
		    {
		        // If Connect throws, the inner finally is never entered, so Disconnect runs only
		        // after a successful Connect.
		        client.Connect(ConnectionParametersGroup.ConnectionParameters.Get(connectionParametersGroup));

		        try
		        {
		            client.LoginExtended(addr, user, password, proxyId);

		            // The driver command is addressed by the 32-bit FNV-1 hash of the channel
		            // item's name, so the channel name decides which descriptor is queried.
		            uint descriptorIdFNV = RealTimeChannelDeployHelper.GetStringFNV1Hash32(ItemProperties.NameProperty.Get(param.Channel));

		            byte[] readParams = null;

		            // Request layout: byte 3, then either 0 and one address byte for primary
		            // addressing, or 1 and four BCD bytes for secondary addressing.
		            if (param.AddressType == MbusAddressType.Primary)
		            {
		                readParams    = new byte[] { 3, 0, (byte)(param.Address & 0xFF) };
		            }
		            else
		            {
		                readParams    = new byte[] { 3, 1, 0, 0, 0, 0 };
		                int number = param.IdentNr;
		                // Packs the identification number as BCD, two decimal digits per byte,
		                // lowest pair first; for example 12345678 becomes 0x78, 0x56, 0x34, 0x12.
		                // Only eight digits fit in the four bytes.
		                for (int i = 0; i < 4; i++)
		                {
		                    var digit0 = (byte)(number % 10);
		                    number /= 10;
		                    var digit1 = (byte)(number % 10);
		                    number /= 10;
		                    readParams[2 + i] = (byte)((digit1 << 4) | digit0);
		                }
		            }

		            try
		            {
		                byte[] meterInfo;
		                // A false return or an empty reply leaves the defaults and NoError in
		                // place.
		                if (client.DriverCommand(addr, descriptorIdFNV, readParams, out meterInfo, System.Threading.CancellationToken.None))
		                {
                            if (meterInfo != null && meterInfo.Length > 0)
		                    {
		                        // The first four bytes form a big-endian length, which is used
		                        // here only to decide whether the header fields follow.
		                        int meterInfoLength = (meterInfo[0] << 3*8) | (meterInfo[1] << 2*8) | (meterInfo[2] << 1*8) | meterInfo[3] << 0*8;

		                        var variables = new List<MbusVariableModel>();

		                        int pos = 4;

		                        int offset = 0;
		                        if (meterInfoLength >= 2)
		                        {
			                        // Header after the length: four big-endian bytes of
			                        // identification number, two of manufacturer, then one version
			                        // byte and one medium byte.
			                        param.IdentNr = (meterInfo[pos++] << 3*8) | (meterInfo[pos++] << 2*8) | (meterInfo[pos++] << 1*8) | meterInfo[pos++] << 0*8;
			                        var mfr       = (short)((meterInfo[pos++] << 1*8) | meterInfo[pos++] << 0*8);

			                        byte[] mfrCode = new byte[3];
			                        // The manufacturer word holds three 5-bit letters, highest
			                        // first, each offset by 64 into ASCII; for example 1091 =
			                        // (1<<10)|(2<<5)|3 decodes to "ABC". A zero word is reported
			                        // as unknown.
			                        mfrCode[0] = (byte)((mfr >> 2*5)      + 64);
			                        mfrCode[1] = (byte)(((mfr >> 1*5)&31) + 64);
			                        mfrCode[2] = (byte)((mfr & 31)        + 64);
			                        param.Manufacturer = mfr != 0
				                        ? Encoding.ASCII.GetString(mfrCode)
				                        : GT._("unknown");

			                        param.Version = meterInfo[pos++];
		                            param.Medium  = (MbusMediumType)meterInfo[pos++];
		                        }

                                int parsingDib = -1;
                                int numberOfVariables = 0;
                                // The rest is grouped as a DIB byte, a count byte, then that many
                                // variable records. Consecutive groups with the same DIB continue
                                // one offset sequence, while a different DIB restarts the offset
                                // at 19.
                                while (pos < meterInfo.Length)
                                {
                                    int dib = meterInfo[pos++];

                                    if (dib != parsingDib)
                                    {
                                        offset = 19;
                                        parsingDib = dib;
                                    }

                                    var vib = meterInfo[pos++];

                                    numberOfVariables = 0;

                                    // Stops early if the data ends before the announced count is
                                    // reached.
                                    while (pos < meterInfo.Length && numberOfVariables < vib)
                                    {
                                        // Each model is given the record position and its running
                                        // offset; the offset then advances by the model's
                                        // TotalRecordSize so the next variable follows it.
                                        var model = new MbusVariableModel(dib, meterInfo, pos, offset);
                                        offset += model.TotalRecordSize;
                                        variables.Add(model);

                                        // Skips one record: a length byte L1 and L1 bytes, a
                                        // second length byte L2 and L2 bytes, then one trailing
                                        // byte; for example L1=2 and L2=1 advance pos by 6.
                                        pos += 1 + meterInfo[pos] + 1 + meterInfo[pos + meterInfo[pos] + 1] + 1;
                                        numberOfVariables++;
                                    }
                                }

                                param.Variables = variables.ToArray();
                            }
		                }
                    }
		            catch (SscpErrorException ex)
		            {
		                // A driver error during the command is recorded here, and Logout below
		                // still runs.
		                result = ex.ErrorCode;
		            }

		            client.Logout(addr);
		        }
		        finally
		        {
		            client.Disconnect();
		        }
            }
			catch (SscpErrorException ex)
		    {
		        // Errors from Connect, LoginExtended or Logout end up here; any other exception
		        // maps to InternalError.
		        result = (RALROVO.Drivers.SscpParser.ErrorCodes)ex.ErrorCode;
		    }
		    catch (Exception)
		    {
		        result = ErrorCodes.InternalError;
		    }

            TaskInstance.Current.OperationStatus  = "";
			// Success only for NoError; the progress dialog branches on this value.
			TaskInstance.Current.OperationResult  = result == ErrorCodes.NoError ? TaskOperationResult.Success : TaskOperationResult.Failed;
            TaskInstance.Current.CompletionStatus = 100;

            return result;
        }

        /// <summary>
        /// Uses the same key as the Task attribute on ProcessMeter. The progress dialog invokes it
        /// with a ProcessMeterResult and reads OperationResult and Result back.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<ProcessMeterResult>> Bundle
            = new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<ProcessMeterResult>>(ProcessMeterBundleKey, ProcessMeterBundleKey);
    }
}
