namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public enum ErrorCodes : uint
    {
        /// <summary>
        /// 
        /// </summary>
        NoError         = 0x00000000u,	// no error
        //General errors
        /// <summary>
        /// 
        /// </summary>
        Unknown         = 0xffffffffu,  // unknown error (mostly internal driver code)
        /// <summary>
        /// 
        /// </summary>
        NoResponse      = 0x00000001u,  // no response received in defined time interval
        /// <summary>
        /// 
        /// </summary>
        FailedToConnect = 0x00000002u,  // failed to connect to the server
        /// <summary>
        /// 
        /// </summary>
        NotImplemented  = 0x00000003u,  // reserved variable/function (not implemented yet)
        /// <summary>
        /// 
        /// </summary>
        InsufficientRights = 0x0000FFFFu,  // forbidden for a given group id
        /// <summary>
        /// 
        /// </summary>
        InvalidFunction = 0x0000FFFEu, // function code is not in our dispatch table
        /// <summary>
        /// 
        /// </summary>
        InvalidVersion  = 0x0000FFFDu, // outdated request (header V.1.0)
        /// <summary>
        /// 
        /// </summary>
        Disconnected    = 0x0000FFFCu, // channel disconnected (pc disconnected, restart etc.)
        /// <summary>
        /// 
        /// </summary>
        Cancelled       = 0x0000FFFBu, // operation cancelled (by driver)
        // Application-level errors
        /// <summary>
        /// 
        /// </summary>
        WrongLogin      = 0x0101u,	// incorrect username/password
        /// <summary>
        /// 
        /// </summary>
        NoSuchFile      = 0x0102u,	// no such file/directory
        /// <summary>
        /// 
        /// </summary>
        NoSuchVariable  = 0x0103u,	// no such variable metadata
        /// <summary>
        /// 
        /// </summary>
        NoSuchTask      = 0x0104u,      // no such task
        /// <summary>
        /// 
        /// </summary>
        WrongOrder      = 0x0105u,	// invalid order
        /// <summary>
        /// 
        /// </summary>
        WrongParameter  = 0x0106u,    // invalid parameter in the packet
        /// <summary>
        /// 
        /// </summary>
        InvalidGroupId	= 0x0107u,    // unknown group id
        /// <summary>
        /// 
        /// </summary>
        TransmissionInProgress = 0x0108u, // file transmission is in progress
        /// <summary>
        /// 
        /// </summary>
        NotRegistered = 0x0109u,        // channel not registered
        /// <summary>
        /// 
        /// </summary>
        WriteFailed = 0x010Au,          // write operation failed (access error, lack of space...)
        /// <summary>
        /// 
        /// </summary>
        NotAllDataReceived = 0x010Bu,   // client tries to close file transmission prematurely
        /// <summary>
        /// 
        /// </summary>
        InvalidCrc = 0X010Cu,           // CRC check failed during transmission
        /// <summary>
        /// 
        /// </summary>
        DataTooLong = 0x010Du,          // file which is being open is too long
        /// <summary>
        /// 
        /// </summary>
        TooLongUseFileTransfer = 0x010Eu,  // RPB detects long file name or to many values for single SSCP packet
        /// <summary>
        /// 
        /// </summary>
        FileNameTooLong = 0x010Fu,      // file name exceed maximum length
        /// <summary>
        /// 
        /// </summary>
        VariableCountLimitExceed = 0x0110u, // defined in client code (not used by server)
        /// <summary>
        /// 
        /// </summary>
        OutOfBounds = 0x0111u,          // asked for non existent memory area
        // File transfer command execution
        /// <summary>
        /// 
        /// </summary>
        ReadChunkFailed = 0x011Au,      // error detected on reading feed
        /// <summary>
        /// 
        /// </summary>
        WriteChunkFailed = 0x011Bu,	// error detected during downloading to uPLC/PC104
        /// <summary>
        /// 
        /// </summary>
        SysCmd_NewImage = 0x0801u,      // request for new image timeout
        /// <summary>
        /// 
        /// </summary>
        SysCmd_InvalidImageArea = 0x0802u,
        /// <summary>
        /// 
        /// </summary>
        SysCmd_CreateBootImage = 0x0803u, // unable to create /apl/image.lnk
        /// <summary>
        /// 
        /// </summary>
        SysCmd_WarmReboot = 0x0804u,    // operation timeout
        /// <summary>
        /// 
        /// </summary>
        SysCmd_ColdReboot = 0x0805u,    // operation timeout
        /// <summary>
        /// 
        /// </summary>
        SysCmd_StartPlc = 0x0806u,      // operation timeout
        /// <summary>
        /// 
        /// </summary>
        SysCmd_StopPlc = 0x0807u,       // operation timeout
        /// <summary>
        /// 
        /// </summary>
        SysCmd_Timeout = 0x0809u,       // operation timeout
        /// <summary>
        /// 
        /// </summary>
        SysCmdRequestActive = 0x080Cu,  // server is waiting for response from attached process (server will not respond to requests from node during this time)
        /// <summary>
        /// 
        /// </summary>
        SysCmdWaitTimeout = 0x080Du,    //  server is waiting for reboot (or anything else) to take effect
        /// <summary>
        /// 
        /// </summary>
        AlreadyRunning = 0x080Au,       // attempt to start PLC although is already running
        /// <summary>
        /// 
        /// </summary>
        AlreadyStopped = 0x080Bu,	// attempt to stop PLC although is already stopped
        /// <summary>
        /// 
        /// </summary>
        InvalidState = 0x0115u,         // the operation can not be performed in this state
        /// <summary>
        /// 
        /// </summary>
        SizeMismatch = 0x0112u,         // attempt to write variable with mismatched size
        /// <summary>
        /// 
        /// </summary>
        OperationDenied = 0x0113u,      // operation denied (incorrect password, insufficient rights, etc.)
        /// <summary>
        /// 
        /// </summary>
        NotLogged = 0x0114u,        // operation denied - need to do login first
        /// <summary>
        /// 
        /// </summary>
        UnknownChannel = 0x0116u,       // specified channel ID is not active
        /// <summary>
        /// 
        /// </summary>
        DriverCommandTimeout = 0x0117u, // specific driver command timed out
        /// <summary>
        /// 
        /// </summary>
        UnknownDriverCommand = 0x0118u, // unimplemented or unsupported driver command
        /// <summary>
        /// 
        /// </summary>
        NoResourcesAvailable = 0x0119u, // internal resource limit reached (buffer overflow, queue overflow, etc.)
        /// <summary>
        /// 
        /// </summary>
        NoSuchMetadata = 0x011Au        // metadata not assigned to a given variable
    }
}
