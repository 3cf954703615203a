/*
 * Uploads files to a terminal device over FTP and clears known locations on it, reporting the
 * outcome as an ErrorCodes value. Both methods read the device's connection parameters as
 * FtpTerminalParameters and build a new FtpClient on each call, so no connection or other state is
 * kept between calls. UploadFiles handles the file list in order: for each file it deletes the
 * remote copy, then uploads it and waits for the upload to finish. ClearDirectory turns each
 * directory id into a delete action. Both methods translate FtpErrorCode results into ErrorCodes
 * using the same mapping.
 */
using System;
using System.Collections.Generic;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    public class FtpTerminalUploader : ProtocolUploader
    {
        #region Public Properties

        /// <summary>
        /// A new one-element array holding FtpTerminalProtocol.Key is created on every read.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols => new [] { FtpTerminalProtocol.Key }; 

        #endregion

        #region Public Methods

        /// <summary>
        /// The result is NoError only if at least one local file existed and every existing file
        /// uploaded successfully. For example, with three files where the second is missing locally
        /// and the other two succeed, the result is NoError. Cancellation is checked only between
        /// files, so an upload that has started always runs to completion.
        /// </summary>
        public override ErrorCodes UploadFiles(UploadFileParameters param)
        {
            // Stays Unknown when there are no files, when cancellation is requested before the
            // first file or when no local file exists; an exception below also gives Unknown.
            ErrorCodes errorCode = ErrorCodes.Unknown;

            // Open connection to terminal via FTP.
            var connParam = TerminalProperties.ConnectionParameters.Get(param.Device);
            // The parameter lookup and the FtpClient construction sit outside the try block, so
            // any exception they throw reaches the caller instead of becoming Unknown.
            var ftpParam = TerminalConnectionParameters.ConnectionParametersDefinition.Get(connParam) as FtpTerminalParameters;
            var host = FtpTerminalParameters.Host.Get(ftpParam);
            var port = FtpTerminalParameters.TcpPort.Get(ftpParam);
            var secure = FtpTerminalParameters.BinaryTransfer.Get(ftpParam);
            var user = FtpTerminalParameters.User.Get(ftpParam);
            var password = FtpTerminalParameters.Password.Get(ftpParam);
            var ftp = new FtpClient(host, port, true, secure) 
            { 
                Username = user, 
                Password = password 
            };

            try
            {
                for (var i = 0; i < param.Files.Length && !param.CT.IsCancellationRequested; i++)
                {
                    // A file with no local copy is skipped silently and leaves errorCode
                    // unchanged.
                    if (System.IO.File.Exists(param.Files[i].LocalName))
                    {
                        // The delete result is ignored, so a failed delete, such as when no
                        // earlier remote copy exists, does not stop the upload.
                        ftp.DeleteFile(param.Files[i].RemotePath, param.Files[i].RemoteName);

                        var task = ftp.UploadFileToFtpAsync(param.Files[i].LocalName, param.Files[i].RemotePath, param.Files[i].RemoteName);
                        // This blocks the calling thread. If the task faults, Wait throws an
                        // AggregateException, which the catch below turns into Unknown.
                        task.Wait();
                        switch (task.Result)
                        {
                            case FtpErrorCode.NoError:
                                errorCode = ErrorCodes.NoError;
                                break;
                            case FtpErrorCode.FailedToConnect:
                                errorCode = ErrorCodes.FailedToConnect;
                                break;
                            case FtpErrorCode.OperationFailed:
                                // OperationFailed becomes the bitwise OR of two codes, so the
                                // value equals neither Cancelled nor FailedToConnect on its own.
                                errorCode = ErrorCodes.Cancelled | ErrorCodes.FailedToConnect;
                                break;
                            default:
                                errorCode = ErrorCodes.Unknown;
                                break;
                        }
                        // The loop stops at the first failure, so later files are never attempted
                        // and errorCode keeps that failure.
                        if (errorCode != ErrorCodes.NoError)
                            break;
                    }
                }
            }
            catch (Exception)
            {
                errorCode = ErrorCodes.Unknown;
            }

            return errorCode;
        }

        /// <summary>
        /// errorCode is overwritten for each id and the loop never breaks, so only the last id
        /// decides the result. For example, [ProgramA, ProgramB] returns Unknown even if the
        /// ProgramA delete succeeds, because ProgramB leaves fecode Unspecified. An empty id list
        /// also returns Unknown.
        /// </summary>
        public override ErrorCodes ClearDirectory(ClearDirectoryParameters param)
        {
            ErrorCodes errorCode = ErrorCodes.Unknown;
            var connParam = TerminalProperties.ConnectionParameters.Get(param.Device);
            var ftpParam = TerminalConnectionParameters.ConnectionParametersDefinition.Get(connParam) as FtpTerminalParameters;
            var host = FtpTerminalParameters.Host.Get(ftpParam);
            var port = FtpTerminalParameters.TcpPort.Get(ftpParam);
            var secure = FtpTerminalParameters.BinaryTransfer.Get(ftpParam);
            var user = FtpTerminalParameters.User.Get(ftpParam);
            var password = FtpTerminalParameters.Password.Get(ftpParam);
            var ftp = new FtpClient(host, port, true, secure) 
            { 
                Username = user, 
                Password = password 
            };

            try
            {
                for (var i = 0; i < param.DirectoryIds.Length; i++)
                {
                    // Ids that no case handles keep Unspecified and so map to
                    // ErrorCodes.Unknown.
                    var fecode = FtpErrorCode.Unspecified;
                    switch (param.DirectoryIds[i])
                    {
                        case KnownDirectoryId.ProgramA:
                            // ProgramA deletes the fixed file "J.txt" from the FTP root; ProgramB
                            // performs no FTP action.
                            fecode = ftp.DeleteFile("/", "J.txt");
                            break;
                        case KnownDirectoryId.ProgramB:
                            break;
                    }

                    switch (fecode)
                    {
                        case FtpErrorCode.NoError:
                            errorCode = ErrorCodes.NoError;
                            break;
                        case FtpErrorCode.FailedToConnect:
                            errorCode = ErrorCodes.FailedToConnect;
                            break;
                        case FtpErrorCode.OperationFailed:
                            errorCode = ErrorCodes.Cancelled | ErrorCodes.FailedToConnect;
                            break;
                        default:
                            errorCode = ErrorCodes.Unknown;
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }

            // The catch block above is empty, so after an exception this returns the code from the
            // last completed id, or Unknown if no id completed.
            return errorCode;
        }

        #endregion
    }
}
