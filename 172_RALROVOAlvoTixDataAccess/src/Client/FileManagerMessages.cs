/*
 * Builds the file manager request and response messages exchanged with the runtime, along with the
 * small value types they carry. On the runtime side, a request's Read rebuilds a
 * FileManagerCommand, and GenerateResponse passes it to the device configuration, which executes
 * it and wraps the result in a FileManagerCommandResponse. Both messages use ReadFileOperation and
 * WriteFileOperation, so the file operation block has one layout in either direction. File content
 * is appended to the stream in two cases: after a RecvFileFromClient request, and after a
 * SendFileToClient response whose code is OK. Read and Send must test the same condition, or the
 * reader falls out of step with the stream.
 */
using System;
using System.Collections;
using System.IO;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.EvaluationEngine.FBD.Platforms;

namespace RALROVO.AlvoTix.DataAccess.Client
{
    /// <summary>The IDE's file manager names some commands differently; the aliases keep each name.</summary>
    public enum FileManagerCommandType
    {
        None,
        GetLogicalDrives,
        GetDeviceEnvironment,
        GetLocalPathContents,
        /// <summary>
        /// The alias takes GetLocalPathContents's value, and counting continues from there. The
        /// values are therefore None 0, GetLogicalDrives 1, GetDeviceEnvironment 2,
        /// GetLocalPathContents/ScanFiles 3, GetLastFileOperationResult 4, DeleteFile 5,
        /// PrepareFileToSend 6, DoDirectoryOperation 7, SendFileToClient 8, RecvFileFromClient 9.
        /// These are the Int32 values on the wire, so inserting a member shifts every value after
        /// it.
        /// </summary>
        ScanFiles = GetLocalPathContents,
        GetLastFileOperationResult,
        DeleteFile,
        /// <summary>
        /// DeleteFileAtServer shares 5, so PrepareFileToSend still gets 6.
        /// </summary>
        DeleteFileAtServer = DeleteFile,
        PrepareFileToSend,
        DoDirectoryOperation,
        // the IDE's (205) file transfers: from the device to the client / from the client to the device
        SendFileToClient,
        RecvFileFromClient,
    }

    public enum FileManagerErrorCode
    {
        OK,
        /// <summary>
        /// OK and NoError are both 0, and IOError is 1. Any nonzero code on a SendFileToClient
        /// response means no file content follows it.
        /// </summary>
        NoError = OK,
        IOError,
    }

    public enum FileItemType
    {
        File,
        Directory,
    }

    public struct FileItem
    {
        /// <summary>
        /// Sent in the response as name, Int64 date ticks, Int32 type and Int64 size, in that
        /// order.
        /// </summary>
        public string Name;
        public DateTime Date;
        public FileItemType ItemType;
        public long Size;
    }

    public struct FileOperationInfo
    {
        /// <summary>
        /// Only the message crosses the wire. ReadFileOperation turns a non-empty message into a
        /// new IOException, so the original exception type is not kept.
        /// </summary>
        public Exception LastException;
        public string FileName;
        public string LocalDirectory;
        public string RemoteDirectory;
        /// <summary>
        /// Sent as ticks only. A value read back is built with new DateTime(ticks), so its Kind is
        /// Unspecified.
        /// </summary>
        public DateTime LastWriteTime;
        public long FileSize;
    }

    public struct DirectoryOperationInfo
    {
        public bool CreateDirectory;
        public string RemoteDirectory;
        public string DirectoryName;
    }

    public struct DeviceEnvironment
    {
        public char DirectorySeparatorChar;
        public string DeviceDirectory;
        public string ConfigurationFile;
    }

    /// <summary>Writes one value of a file transfer to the peer.</summary>
    public delegate void SendDataDelegate(short data);

    /// <summary>
    /// A file manager command executed by the runtime. Layout: Int32 command, path, the file operation
    /// (name, local and remote directory, Int64 write time ticks, Int64 size, last error message or ""),
    /// the directory operation (bool create, remote directory, name). Answered by FileManagerCommandResponse.
    /// </summary>
    public class FileManagerCommandRequest : MessageObjectBase
    {
        private IAlvoTixDeviceConfiguration m_configuration;
        private CancelFileTransferDelegate m_cancel_file_transfer;
        private SendDataDelegate m_send_data;
        /// <summary>
        /// Null when the short constructor is used; Read then fills it.
        /// </summary>
        private FileManagerCommand m_command;

        public FileManagerCommandRequest(BinaryReader reader, SendDataDelegate send_data, CancelFileTransferDelegate cancel_file_transfer, IAlvoTixDeviceConfiguration configuration)
            : this(reader, send_data, cancel_file_transfer, configuration, null)
        {
        }

        public FileManagerCommandRequest(BinaryReader reader, SendDataDelegate send_data, CancelFileTransferDelegate cancel_file_transfer, IAlvoTixDeviceConfiguration configuration, FileManagerCommand command)
        {
            m_cancel_file_transfer = cancel_file_transfer;
            m_send_data = send_data;
            m_configuration = configuration;
            m_command = command;
        }

        public override MessageType MessageType { get { return MessageType.Req_FileManagerCommand; } }

        /// <summary>
        /// Starts at the command. The leading message type Int32 that Send writes must already have
        /// been consumed by whoever picked this class. Field order has to mirror Send exactly.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            m_command = new FileManagerCommand((FileManagerCommandType)reader.ReadInt32());
            m_command.CommandPath = reader.ReadString();
            m_command.FileOperation = FileManagerCommandResponse.ReadFileOperation(reader);
            DirectoryOperationInfo doi;
            doi.CreateDirectory = reader.ReadBoolean();
            doi.RemoteDirectory = reader.ReadString();
            doi.DirectoryName = reader.ReadString();
            m_command.DirectoryOperation = doi;
            if (m_command.Command == FileManagerCommandType.RecvFileFromClient)
            {
                // the file follows the request; the runtime reports how saving it went
                FileOperationInfo fo = m_command.FileOperation;
                fo.LastException = FileManagerCommand.SaveFile(fo, reader, m_send_data, true, m_cancel_file_transfer);
                m_command.FileOperation = fo;
            }
        }

        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Req_FileManagerCommand);
            writer.Write((int)m_command.Command);
            // BinaryWriter.Write(string) rejects null, so null strings go out as "". The reader
            // therefore gets "" back, never null.
            writer.Write(m_command.CommandPath ?? "");
            FileManagerCommandResponse.WriteFileOperation(writer, m_command.FileOperation);
            writer.Write(m_command.DirectoryOperation.CreateDirectory);
            writer.Write(m_command.DirectoryOperation.RemoteDirectory ?? "");
            writer.Write(m_command.DirectoryOperation.DirectoryName ?? "");
            // The file bytes follow the header in the same stream. The receiving Read checks the
            // same command before it reads them.
            if (m_command.Command == FileManagerCommandType.RecvFileFromClient)
                FileManagerCommand.SendFile(m_command.FileOperation, writer, false, m_cancel_file_transfer);
        }

        public override IMessageObject GenerateResponse()
        {
            // Needs m_configuration to be non-null and Read to have run first, so that m_command
            // is filled.
            return new FileManagerCommandResponse(m_configuration.ExecuteFileManagerCommand(m_command, m_cancel_file_transfer));
        }
    }

    /// <summary>
    /// Layout: Int32 command; drives (Int32 count, -1 for none, strings); environment (char, two strings);
    /// file items (Int32 count, -1 for none; name, Int64 date ticks, Int32 type, Int64 size);
    /// operation result (Int32 code, message); the file operation as in the request.
    /// </summary>
    public class FileManagerCommandResponse : MessageObjectBase
    {
        private FileManagerCommandResult m_value;

        public FileManagerCommandResponse(FileManagerCommandResult value) { m_value = value; }
        /// <summary>
        /// Placeholder used by the client's dispatcher before Read replaces m_value.
        /// </summary>
        public FileManagerCommandResponse() : this(new FileManagerCommandResult(FileManagerCommandType.None)) { }

        public FileManagerCommandResult Value { get { return m_value; } }
        public override MessageType MessageType { get { return MessageType.Res_FileManagerCommand; } }

        internal static FileOperationInfo ReadFileOperation(BinaryReader reader)
        {
            FileOperationInfo fo = new FileOperationInfo();
            fo.FileName = reader.ReadString();
            fo.LocalDirectory = reader.ReadString();
            fo.RemoteDirectory = reader.ReadString();
            fo.LastWriteTime = new DateTime(reader.ReadInt64());
            fo.FileSize = reader.ReadInt64();
            string error = reader.ReadString();
            // An empty message means no error. An exception whose Message is empty therefore reads
            // back as null.
            fo.LastException = error.Length > 0 ? new IOException(error) : null;
            return fo;
        }

        internal static void WriteFileOperation(BinaryWriter writer, FileOperationInfo fo)
        {
            writer.Write(fo.FileName ?? "");
            writer.Write(fo.LocalDirectory ?? "");
            writer.Write(fo.RemoteDirectory ?? "");
            writer.Write(fo.LastWriteTime.Ticks);
            writer.Write(fo.FileSize);
            writer.Write(fo.LastException != null ? fo.LastException.Message : "");
        }

        public override void Read(BinaryReader reader)
        {
            m_value = new FileManagerCommandResult((FileManagerCommandType)reader.ReadInt32());
            // A count of -1 stands for a null array and 0 for an empty one, so the two cases stay
            // distinct. For example, -1 leaves LogicalDrives null, while 2 reads two strings.
            int cnt = reader.ReadInt32();
            if (cnt >= 0)
            {
                m_value.LogicalDrives = new string[cnt];
                for (int i = 0; i < cnt; i++)
                    m_value.LogicalDrives[i] = reader.ReadString();
            }
            DeviceEnvironment env;
            // ReadChar uses the reader's encoding, matching writer.Write(char) in Send.
            env.DirectorySeparatorChar = reader.ReadChar();
            env.DeviceDirectory = reader.ReadString();
            env.ConfigurationFile = reader.ReadString();
            m_value.DeviceEnvironment = env;
            cnt = reader.ReadInt32();
            if (cnt >= 0)
            {
                // Same -1/0 rule as the drives. The items are stored as boxed FileItem structs in
                // an ArrayList.
                m_value.FileItems = new ArrayList();
                for (int i = 0; i < cnt; i++)
                {
                    FileItem item;
                    item.Name = reader.ReadString();
                    item.Date = new DateTime(reader.ReadInt64());
                    item.ItemType = (FileItemType)reader.ReadInt32();
                    item.Size = reader.ReadInt64();
                    m_value.FileItems.Add(item);
                }
            }
            FileOperationResult res;
            res.ErrorCode = (FileManagerErrorCode)reader.ReadInt32();
            res.ExceptionMessage = reader.ReadString();
            m_value.FileOperationResult = res;
            m_value.FileOperation = ReadFileOperation(reader);
            // the file follows the response
            if (m_value.Command == FileManagerCommandType.SendFileToClient && m_value.FileOperationResult.ErrorCode == FileManagerErrorCode.OK)
                m_value.FileOperationResult = FileOperationResult.CreateFileOperationResult(FileManagerCommand.SaveFile(m_value.FileOperation, reader, null, false, null));
        }

        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Res_FileManagerCommand);
            writer.Write((int)m_value.Command);
            // -1 marks a null array, so Read leaves LogicalDrives null.
            writer.Write(m_value.LogicalDrives == null ? -1 : m_value.LogicalDrives.Length);
            if (m_value.LogicalDrives != null)
                foreach (string drive in m_value.LogicalDrives)
                    writer.Write(drive ?? "");
            writer.Write(m_value.DeviceEnvironment.DirectorySeparatorChar);
            writer.Write(m_value.DeviceEnvironment.DeviceDirectory ?? "");
            writer.Write(m_value.DeviceEnvironment.ConfigurationFile ?? "");
            // -1 marks a null list, read back as null FileItems.
            writer.Write(m_value.FileItems == null ? -1 : m_value.FileItems.Count);
            if (m_value.FileItems != null)
                foreach (FileItem item in m_value.FileItems)
                {
                    writer.Write(item.Name ?? "");
                    writer.Write(item.Date.Ticks);
                    writer.Write((int)item.ItemType);
                    writer.Write(item.Size);
                }
            writer.Write((int)m_value.FileOperationResult.ErrorCode);
            writer.Write(m_value.FileOperationResult.ExceptionMessage ?? "");
            WriteFileOperation(writer, m_value.FileOperation);
            // File content is only sent for a SendFileToClient response whose code is OK. This is
            // the same test Read uses before calling SaveFile.
            if (m_value.Command == FileManagerCommandType.SendFileToClient && m_value.FileOperationResult.ErrorCode == FileManagerErrorCode.OK)
                FileManagerCommand.SendFile(m_value.FileOperation, writer, true, null);
        }
    }
}
