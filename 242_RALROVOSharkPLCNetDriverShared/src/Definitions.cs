/*
 * Declares the shared numeric codes of the driver protocol: channel kinds, command status, error
 * codes, 16-bit function codes, port monitor record tags and server states. Each enum fixes its
 * underlying width (byte or ushort), which bounds the values that fit. Several members are second
 * names for an existing value. They are the same number, so converting a number back to its name
 * can yield any of the names that share it.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Sockets;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public enum ChannelType : byte
    {
        Signaling,
        Data,
        PortMonitor
    }

    public enum CommandStatus : byte
    {
        Idle,
        InProgress
    }

    public enum ErrorCode : byte
    {
        Ok,
        InvalidParameter,
        InternalError,
        ImageNotLoaded,
        /// <summary>
        /// Numbering jumps here. The members before this one are 0 to 3, so 4 to 9 have no name,
        /// and the members that follow count up from 10, which makes RemoteDeviceNotAvailable 24.
        /// </summary>
        InvalidDeviceId = 10,
        InvalidGroupId,
        InvalidServerState,
        ChannelIdInvalid,
        InvalidChannelType,
        NotEnoughDataOrDataCorrupt,
        UnrecognizedFunctionCode,
        RequestedAsyncOperationNotComplete,
        DeviceFailure,
        UndefinedError,
        NativeError,
        FieldDataInvalid,
        RemoteDataProcessingError,
        RemoteDeviceNotAcceptingRequest,
        RemoteDeviceNotAvailable,
        // the names the engine and the drivers use for the codes above
        InvalidState = InvalidServerState,
        ParameterParseError = InvalidParameter,
        ServerError = InternalError,
        DEVICE_DOES_NOT_EXIST = InvalidDeviceId,
        GROUP_DOES_NOT_EXIST = InvalidGroupId,
    }

    public enum Function : ushort
    {
        InsufficientRights = 0xFFFF,
        InvalidFunction = 0xFFFE,
        InvalidVersion = 0xFFFD,
        /// <summary>
        /// These two masks differ only in bit 0x4000: 0xC000 sets both top bits and 0x8000 only the
        /// top bit. Both lie above every command code listed below, the highest of which is 0x0200.
        /// </summary>
        ErrorResponseMask = 0xC000,
        OkResponseMask = 0x8000,
        Undefined = 0x0000,
        // commands
        SetChannelType = 0x0001,
        GetStatus = 0x0010,
        StopAndUnloadImage = 0x0012,
        UploadImageInit = 0x0013,
        UploadImageSegment = 0x0014,
        StartImage = 0x0015,
        SendOemKeyValue = 0x0016,
        SendSerialPortMapItem = 0x0017,
        ReadGroup = 0x0100,
        WriteGroup = 0x0101,
        DriverCommand = 0x0150,
        GetPortMonitorRecords = 0x200,
        // the names the engine and the drivers use for the codes above: the signaling steps in
        // their order (status, image upload, OEM parameters, serial port map, start, stop) and
        // the data channel's group read/write
        Error = Undefined,
        /// <summary>
        /// An alias is the same constant, so a switch over Function cannot list a name and its
        /// alias as separate cases, because the compiler rejects duplicate labels.
        /// </summary>
        Echo = GetStatus,
        SendOemKeyValuePairs = UploadImageInit,
        SendingOemKeyValuePairs = UploadImageSegment,
        SendSerialPortMap = SendOemKeyValue,
        SendingSerialPortMap = SendSerialPortMapItem,
        SendImage = StartImage,
        SendOemCommissioningMode = StopAndUnloadImage,
        /// <summary>
        /// This name and the three after it all equal ReadGroup (0x0100), and the three write names
        /// further down all equal WriteGroup (0x0101).
        /// </summary>
        ReadData = ReadGroup,
        ReadGroupResponse = ReadGroup,
        READ_GROUP_RESPONSE = ReadGroup,
        ReadFrame = ReadGroup,
        WriteData = WriteGroup,
        WRITE_GROUP_QUERY = WriteGroup,
        WriteValue = WriteGroup,
    }

    public enum OemParameterType : byte
    {
        Unspecified,
        Bool,
        Sint32,
        String
    }

    public enum PortMonitorTag : ushort
    {
        /// <summary>
        /// Tags count up by one from 0x8001, so Receive is 0x8002 and GroupResponse is 0x800F.
        /// Driver-specific tags start at 0x8080.
        /// </summary>
        Send = 0x8001,
        Receive,
        PortInit,
        PortFailed,
        Timeout,
        WrongTelegram,
        PortIoCtl,
        FailedToConnect,
        GroupRead,
        GroupWrite,
        WriteFailed,
        SendTruncated,
        ReceiveTruncated,
        GroupStart,
        GroupResponse,
        PortMonitorTags_DriverSpecific = 0x8080,
        // the names the engine and the drivers use for the tags above
        CommunicatedDataSent = Send,
        CommunicatedDataReceived = Receive,
        PortSentDataTruncated = SendTruncated,
        PortReceivedDataTruncated = ReceiveTruncated,
        ReadData = GroupRead,
        WriteData = GroupWrite,
        ClientRequestRaw = Send,
        ServerResponseRaw = Receive,
    }

    public enum ServerState : byte
    {
        Initialized,
        UploadingImage,
        SendingOemParameters,
        Starting,
        Running,
        Stopping,
        Commissioning,
        SendingSerialPortMap,
        /// <summary>
        /// The error states start at 0x80, which makes ErrorOnStop 0x81. The normal states are 0 to
        /// 7 and leave the high bit clear.
        /// </summary>
        ErrorOnImageUpload = 0x80,
        ErrorOnStop,
        // the names the engine uses for the states above
        ServerRunningWithoutImage = Initialized,
        Ready = Initialized,
        Uploading = UploadingImage,
        Monitoring = Running,
        CommissioningMode = Commissioning,
        UploadError = ErrorOnImageUpload,
        StopError = ErrorOnStop,
    }

}
