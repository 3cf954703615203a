/*
 * Reads identity and data records from one M-Bus meter through the controller that owns the given
 * endpoint, as a task registered under the explore-meter bundle key. ExploreMeterImpl finds the
 * controller and its connection settings, then connects and logs in. It sends one driver command
 * that addresses the meter either by primary address or by its BCD-packed identity number. If the
 * meter is reported as not found, it retries once without the secondary-address check. The reply
 * is parsed into the ExploreMeterResult passed in: header fields, a list of MbusVariableModel
 * records and, where text records are present, manufacturer, model and firmware strings.
 * Disconnect runs in a finally once Connect has returned, and the task instance's status, result
 * and completion fields are set at the start and at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;


namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Carries both the input (Endpoint, AddressType, Address or IdentNr) and the output of the
    /// explore task. IdentNr is overwritten from the reply when the reply version is 2 or more.
    /// </summary>
    public class ExploreMeterResult
    {
        public Item Endpoint { get; set; }
        public MbusAddressType AddressType { get; set; }
        public int Address { get; set; }
        public int IdentNr { get; set; }
        public string Manufacturer { get; set; }
        public byte Version { get; set; }
        public MbusMediumType Medium { get; set; }
        public string ManufacturerString { get; set; }
        public string ModelString { get; set; }
        public string VersionString { get; set; }
        public MbusVariableModel[] Variables { get; set; }

        /// <summary>
        /// The three text fields start as a localized "Not retrieved". They change only when the
        /// reply holds a matching non-empty text record and the first attempt succeeded.
        /// </summary>
        public ExploreMeterResult()
        {
            ManufacturerString = GT._("Not retrieved");
            ModelString = GT._("Not retrieved");
            VersionString = GT._("Not retrieved");
        }
    }

    public static class ExploreMeterTask
    {
        /// <summary>
        /// The same key names the bundle and ties ExploreMeterImpl to it through the Task attribute
        /// below.
        /// </summary>
        public const string ExploreMeterBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.ExploreMeter";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<ExploreMeterResult>>
            Bundle
            = new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<ExploreMeterResult>>(ExploreMeterBundleKey,
                ExploreMeterBundleKey);

        [Task(ExploreMeterBundleKey)]
        static ErrorCodes ExploreMeterImpl(ExploreMeterResult param)
        {
            // Progress starts at 0 here and is set to 100 only at the end; no intermediate
            // progress is reported.
            TaskInstance.Current.OperationStatus = GT._("Retrieving meter info");
            TaskInstance.Current.CompletionStatus = 0;

            ErrorCodes error = ErrorCodes.NoError;
            string opMsg = GT._("Operation finished");

            // tyhle se po≈°lou pokud je chyba komunikace
            param.Manufacturer = GT._("unknown");
            param.Version = 0;
            param.Medium = MbusMediumType.Other;
            param.Variables = null;

            // najdu plc
            Item plc = param.Endpoint.ParentsAndSelfFirstOrDefault("controller");

            // With no controller above the endpoint, this returns NoError at once. The defaults
            // above stay in param and no connection is attempted.
            if (plc == null) return error;

            ConnectionParametersGroup cpg = ControllerProperties.ConnectionParamsGroup.Get(plc);

            // Validation problems are reported as errors or warnings on the controller item.
            // Failure ends the task as InternalError before any connection is made.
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
            // A proxy id goes to the login only for connections of type Proxy; otherwise an empty
            // string is passed.
            string proxyID = connectParams.TypeId == "Proxy" ? ConnectionProperties.ProxyId.Get(connectParams) : String.Empty;

            var tcpClient = ConnectionParametersGroup.ClientInstance.Get(cpg);

            try
            {
                // The order is connect, log in, then command. Disconnect in the finally below runs
                // only once Connect has returned, and errors from any step end up in the outer
                // catches.
                tcpClient.Connect(ConnectionParametersGroup.ConnectionParameters.Get(cpg));

                try
                {
                    tcpClient.LoginExtended(slvAddress, plcUser, plcPassword, proxyID);

                    // The command code identifies the hardware channel above the endpoint, as
                    // produced by the current channel-id generator for that channel.
                    uint driverCmdCode = HwChannelIdGenerators.Current.Get(param.Endpoint.ParentsAndSelfFirstOrDefault("channel")).ChannelId(param.Endpoint);

                    // skuten√Ω obsah
                    byte[] driverCmdData = null;
                    byte[] driverResponseData = null;

                    // Primary addressing sends 3 bytes: command 5, type 0, and the low byte of
                    // Address. For example, Address 300 would go out as 44.
                    if (param.AddressType == MbusAddressType.Primary)
                    {
                        driverCmdData = new byte[3];
                        driverCmdData[0] = 5;
                        driverCmdData[1] = 0;
                        driverCmdData[2] = (byte) (param.Address & 0xff);
                    }
                    else
                    {
                        // Secondary addressing sends command 5 and type 1, then IdentNr as 8 BCD
                        // digits, two per byte, least significant pair first. IdentNr 12345678
                        // gives 78 56 34 12 (hex); any digits above the eighth are dropped.
                        driverCmdData = new byte[6];
                        driverCmdData[0] = 5;
                        driverCmdData[1] = 1;
                        int tempIdentNr = param.IdentNr;
                        for (int i = 0; i < 4; i++)
                        {
                            byte digit1 = (byte) (tempIdentNr % 10);
                            tempIdentNr /= 10;
                            byte digit2 = (byte) (tempIdentNr % 10);
                            tempIdentNr /= 10;
                            driverCmdData[2 + i] = (byte) (digit2 * 16 + digit1);
                        }
                    }

                    try
                    {
                        bool result = false;
                        bool secCheckOK = true;
                        // At most two attempts; an address-not-found error on the first switches the command
                        // code from 5 to 3 and clears secCheckOK, so the second attempt runs
                        // without the secondary-address check and text records are then not
                        // decoded.
                        for (int retry = 0; retry < 2; retry++)
                        {
                            try
                            {
                                // No cancellation token is passed, so the command can't be
                                // cancelled from the task. A false result without an exception
                                // leads to a second attempt with the same data.
                                result = tcpClient.DriverCommand(slvAddress, driverCmdCode, driverCmdData, out driverResponseData, System.Threading.CancellationToken.None);
                                if (result) break;
                            }
                            catch (SscpErrorException ex)
                            {
                                // Neexistuj√≠c√≠ identifik√°tor prim√°rn√≠/sekund√°rn√≠ adresy ‚Äì uk√°z√°n√≠ bez kontroly sekund√°rn√≠ adresy
                                if (ex.ErrorCode == ErrorCodes.SERR_ADDRESS_NOT_FOUND)
                                {
                                    driverCmdData[0] = 3;
                                    secCheckOK = false;
                                }
                                else
                                {
                                    // Any other SSCP error leaves the loop and is caught below,
                                    // where it becomes the task's error code.
                                    throw ex;
                                }
                            }
                        }

                        // If neither attempt succeeded, or the reply is empty, Variables stays
                        // null and the header defaults remain.
                        if (result && driverResponseData != null && driverResponseData.Length > 0)
                        {
                            // The first four bytes are a big-endian format version. Data records
                            // start at byte 4, or at byte 12 when the version is 2 or more and an
                            // 8-byte meter header comes first.
                            int version = (driverResponseData[0] << 24) | (driverResponseData[1] << 16) | (driverResponseData[2] << 8) | driverResponseData[3];
                            List<MbusVariableModel> variables = new List<MbusVariableModel>();
                            int index = 4;
                            int count = 0;
                            if (version >= 2)
                            {
                                // The header for version 2 and up is a 4-byte big-endian identity,
                                // a 2-byte manufacturer code, one version byte and one medium
                                // byte.
                                param.IdentNr = (driverResponseData[index++] << 24) | (driverResponseData[index++] << 16) | (driverResponseData[index++] << 8) | driverResponseData[index++];
                                short manufacturerShort = (short) ((driverResponseData[index++] << 8) | driverResponseData[index++]);
                                // The manufacturer code packs three 5-bit letters, each plus 64
                                // giving an ASCII capital; 0x0421 splits into 1, 1, 1 and reads
                                // "AAA". A zero code shows as the localized unknown.
                                byte[] manStr = { (byte)((manufacturerShort >> 10) + 64), (byte)(((manufacturerShort >> 5) & 0x1F) + 64), (byte)((manufacturerShort & 0x1F) + 64) };
                                param.Manufacturer = (manufacturerShort != 0) ? Encoding.ASCII.GetString(manStr) : GT._("unknown");
                                param.Version = driverResponseData[index++];
                                param.Medium = (MbusMediumType)driverResponseData[index++];
                            }

                            // The rest of the reply is a run of groups: one VIF byte, one count
                            // byte, then that many records. lastVIF stays -1 in this method, so
                            // every group starts its offset at 19, and within a group the offset
                            // grows by each record's TotalRecordSize.
                            int lastVIF = -1;
                            int offset = 0;
                            while (index < driverResponseData.Length)
                            {
                                int VIF = driverResponseData[index++];
                                if (VIF != lastVIF)
                                {
                                    offset = 19;
                                }

                                int numberOfValues = driverResponseData[index++];
                                // A group's records stop at its count or at the end of the buffer,
                                // whichever comes first.
                                count = 0;
                                int recordSize;
                                for (; index < driverResponseData.Length && count < numberOfValues; index += recordSize, count++)
                                {
                                    MbusVariableModel mbusVarMdl = new MbusVariableModel(VIF, driverResponseData, index, offset);
                                    offset += mbusVarMdl.TotalRecordSize;
                                    variables.Add(mbusVarMdl);

                                    // The record length comes from two length bytes: one at index,
                                    // and one right after the bytes it counts, plus three fixed
                                    // bytes. Lengths 2 and 1 give 1+2+1+1+1 = 6.
                                    recordSize = 1/*storage*/ + driverResponseData[index] + 1/*funcfield*/ + driverResponseData[index + driverResponseData[index] + 1] + 1/*VIF*/;

                                    // Text values are decoded only when the first attempt
                                    // succeeded. After a fallback to command 3 this whole block is
                                    // passed over, including the step past variable-length value
                                    // bytes.
                                    if (secCheckOK)
                                    {
                                        string strValue = null;
                                        if (mbusVarMdl.ContainsVariableLengthValue)
                                        {
                                            switch (mbusVarMdl.ValueInformation)
                                            {
                                                case ValueInformation.Manufacturer:
                                                case ValueInformation.ModelVersion:
                                                case ValueInformation.FirmwareVersion:
                                                    // variable data field - ASCII string (least significant character first)
                                                    byte[] data = new byte[mbusVarMdl.ValueLength];
                                                    // The bytes are reversed into place, so received
                                                    // 'C','B','A' becomes "ABC". They are read from just
                                                    // after the record, starting at index + recordSize.
                                                    for (int i = 0; i < mbusVarMdl.ValueLength; i++)
                                                    {
                                                        data[mbusVarMdl.ValueLength-i-1] = driverResponseData[index + recordSize + i];
                                                    }
                                                    strValue = Encoding.ASCII.GetString(data);
                                                    break;
                                            }

                                            // The value bytes follow the record, so index also
                                            // moves past them before the loop adds recordSize.
                                            index += mbusVarMdl.ValueLength;
                                        }

                                        // Other value kinds, or an empty string, leave the result
                                        // strings at their defaults.
                                        if (!String.IsNullOrEmpty(strValue))
                                        {
                                            switch (mbusVarMdl.ValueInformation)
                                            {
                                                case ValueInformation.Manufacturer:
                                                    param.ManufacturerString = strValue;
                                                    break;
                                                case ValueInformation.ModelVersion:
                                                    param.ModelString = strValue;
                                                    break;
                                                case ValueInformation.FirmwareVersion:
                                                    param.VersionString = strValue;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Variables gets every parsed record, including those whose text was
                            // not decoded.
                            param.Variables = variables.ToArray();
                        }
                    }
                    catch (SscpErrorException ex)
                    {
                        // SSCP errors raised while sending or parsing become the task error, and
                        // Logout below still runs.
                        error = ex.ErrorCode;
                    }

                    // Logout is skipped if a non-SSCP exception escapes, but Disconnect in the
                    // finally still follows.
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
            }
            catch (Exception)
            {
                // Any other failure is reported only as Unknown; the exception text is not kept.
                error = ErrorCodes.Unknown;
            }

            // The status text is cleared, and the result is Success only when error is still zero
            // (NoError).
            TaskInstance.Current.OperationStatus = String.Empty;
            TaskInstance.Current.OperationResult = error == 0
                ? TaskOperationResult.Success
                : TaskOperationResult.Error;
            TaskInstance.Current.CompletionStatus = 100;

            return error;
        }
    }
}
