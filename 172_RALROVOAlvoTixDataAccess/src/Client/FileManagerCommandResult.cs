/*
 * Reply to a file manager command: the command type it answers, plus whichever payload that
 * command fills, such as logical drives, device environment, a file listing, a file operation
 * outcome or file details. The constructor sets only the command and leaves drives and file list
 * null until they are filled. A result of FileManagerCommandType.None is what
 * ConfigurationDeviceAccess returns when no valid reply arrives.
 */
using System.Collections;

namespace RALROVO.AlvoTix.DataAccess.Client
{
    using RALROVO.AlvoTix.DataAccess.RemoteAccess;

    public class FileManagerCommandResult
    {
        private FileManagerCommandType m_command;

        public FileManagerCommandType Command
        {
            get { return m_command; }
            set { m_command = value; }
        }

        private string[] m_logical_drives;

        public string[] LogicalDrives
        {
            get { return m_logical_drives; }
            set { m_logical_drives = value; }
        }

        private DeviceEnvironment m_device_environment;

        public DeviceEnvironment DeviceEnvironment
        {
            get { return m_device_environment; }
            set { m_device_environment = value; }
        }

        private ArrayList m_file_items;

        public ArrayList FileItems
        {
            get { return m_file_items; }
            set { m_file_items = value; }
        }

        private FileOperationResult m_file_operation_result;

        public FileOperationResult FileOperationResult
        {
            get { return m_file_operation_result; }
            set { m_file_operation_result = value; }
        }

        private FileOperationInfo m_file_operation_info;

        public FileOperationInfo FileOperation
        {
            get { return m_file_operation_info; }
            set { m_file_operation_info = value; }
        }

        public FileManagerCommandResult(FileManagerCommandType command)
        {
            m_command = command;
            m_logical_drives = null;
            m_file_items = null;
        }
    }
}
