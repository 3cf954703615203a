using System;

namespace RALROVO.Drivers.SscpParser
{
    public enum ErrorCodes : uint
    {
        NoError                     = 0,

        /// <summary>
        /// Unknown is 0xFFF and sits apart from the other codes, so it does not clash with the
        /// 0x1xx or 0x8xx ranges.
        /// </summary>
        Unknown                     = 0x00fff,

        NoResponse                  = 0x00001,
        FailedToConnect             = 0x00002,
        NotImplemented              = 0x00003,
        InvalidFunctionReceived     = 0x00004,
        WrongDateTimeKind           = 0x00005,
        Disconnected                = 0x00006,
        Cancelled                   = 0x00007,
        // The IDE's own failures before a request is sent (invalid connection settings, connect failed);
        // a client-side code like the ones above (no device sends it), its value the next free one
        InternalError               = 0x00008,
        // The licence task's (273) starting result, kept when no SSCP error replaces it; a client-side
        // code like InternalError (no device sends it), its value the next free one
        SynchroLost                 = 0x00009,
        // The HMI upload's export over the terminal's limits (340's DeployTaskUploadHmi reports them: too many
        // files, a file too big, the export too big); client-side codes like InternalError (no device sends them), new
        // values, the next free ones
        TooManyFiles                = 0x0000a,
        FileTooBig                  = 0x0000b,
        ExportTooBig                = 0x0000c,
        // The SSCP driver's (322) own failures: a file-transfer chunk unanswered after its tries is no response;
        // a reply it can't take (longer than its buffer, a file whose CRC doesn't match) a client-side code, a new value
        Timeout                     = NoResponse,
        InvalidDataFormat           = 0x00014,

        /// <summary>
        /// Codes counting down from 0xFFFF make up a separate range.
        /// </summary>
        InsufficientRights          = 0x0ffff,
        InvalidFunction             = 0x0fffe,
        InvalidVersion              = 0x0fffd,
        DeviceNotInitialized        = 0x0fffc,

        WrongLogin                  = 0x00101,
        NoSuchFile                  = 0x00102,
        NoSuchVariable              = 0x00103,
        NoSuchTask                  = 0x00104,
        WrongOrder                  = 0x00105,
        WrongParameter              = 0x00106,
        InvalidGroupId              = 0x00107,
        TransmissionInProgress      = 0x00108,
        /// <summary>
        /// Out of sequence: 0x11F, placed after InsufficientSpace (0x11E) in value.
        /// </summary>
        TransmissionInProgressEx    = 0x0011f,
        NotRegistered               = 0x00109,
        WriteFailed                 = 0x0010a,
        NotAllDataReceived          = 0x0010b,
        InvalidCrc                  = 0x0010c,
        DataTooLong                 = 0x0010d,
        TooLongUseFileTransfer      = 0x0010e,
        FileNameTooLong             = 0x0010f,
        VariableCountLimitExceed    = 0x00110,
        OutOfBounds                 = 0x00111,

        ReadChunkFailed             = 0x0011a,
        WriteChunkFailed            = 0x0011b,

        InsufficientSpace           = 0x0011e,

        SysCmd_NewImage             = 0x00801,
        SysCmd_InvalidImageArea     = 0x00802,
        SysCmd_CreateBootImage      = 0x00803,

        SysCmd_WarmReboot           = 0x00804,
        SysCmd_ColdReboot           = 0x00805,

        SysCmd_StartPlc             = 0x00806,
        SysCmd_StopPlc              = 0x00807,
        SysCmd_Timeout              = 0x00809,
        SysCmdRequestActive         = 0x0080c,
        SysCmdWaitTimeout           = 0x0080d,
        AlreadyRunning              = 0x0080a,
        AlreadyStopped              = 0x0080b,

        InvalidState                = 0x00115,
        SizeMismatch                = 0x00112,
        OperationDenied             = 0x00113,
        NotLogged                   = 0x00114,

        UnknownChannel              = 0x00116,

        DriverCommandTimeout        = 0x00117,
        UnknownDriverCommand        = 0x00118,

        DriverCommandProtocolError  = 0x00121,

        NoResourcesAvailable        = 0x00119,

        NoSuchMetadata              = 0x0011c,

        Async                       = 0x0011d,

        BusError                    = 0x00120,

        // The SSCP driver's (322) names. UserNotLogged is NotLogged (322 logs in again); MessageTooBig is
        // DataTooLong, what this parser throws when a write doesn't fit one message (322 then sends the value as a file).
        // A device's "no direct RAM access" (322 then reads the values as the file /var/direct) and "message lost or
        // corrupt" (322 then logs in with a lower protocol version) are in no part: new device codes
        UserNotLogged               = NotLogged,
        MessageTooBig               = DataTooLong,
        NoDirectRamAccess           = 0x0012e,
        NetMsgLostOrCorrupt         = 0x0012f,
        // The debug engine's (371) names. Those a caller pairs with a code above join it: no error, the
        // device's wrong state and not-logged-in answers, no response in time. The codes its tasks set themselves are
        // client-side ones like InternalError (no device sends them), the next free values; the device answers no part
        // shows (a batched read's invalid range, a server yielding mastership it already holds) get new values that no
        // answer above gives
        NoErrors                    = NoError,
        RALROVO_SSCP_RSP_SUCCESS    = NoError,
        SSCP_STATUS_WRONG_STATE     = InvalidState,
        SSCP_STATUS_NOT_LOGGED_IN   = NotLogged,
        SSCP_COMM_ERROR_RESPONSE_TIMEOUT = NoResponse,
        ImageIncompatible           = 0x0000d,
        TaskParameterMissing        = 0x0000e,
        CpuNotStopped               = 0x0000f,
        CommandNotSupported         = 0x00010,
        InvalidRangeInParameterAccessMessage = 0x00122,
        SSCP_COMM_ERROR_SERVER_CSB_YIELD_MASTERSHIP_ALREADY_SERVER_STATE = 0x00123,

        // Codes the hardware module 424 (Modbus/Caldelio module commissioning, the address view) tests and
        // no part gives a value: new values. Device answers and the IDE's own states (a read
        // not yet made, a driver command without data) take the next free device and client-side values.
        FrameInvalid                = 0x00011,
        StatusInit                  = 0x00012,
        NoDataDefinedByError        = 0x00013,
        NotCommissioningMode        = 0x00124,
        ModuleCommissioningNoCommunicationBlock = 0x00125,
        SERR_ADDRESS_NOT_FOUND      = 0x00126,
        SERR_MDB_ILLEGAL_DATA_ADDRESS = 0x00127,
        SERR_INVALID_DRIVER_NAME    = 0x00128,
        SERR_DRIVER_NOT_SET         = 0x00129,
        EROFS                       = 0x0012a,
        EROFS_address               = 0x0012b,
        EMODPAIR_VALUES             = 0x0012c,
        EMODRANGE_VALUE             = 0x0012d,
        // The HW tools' (375) runtime upload: a controller that didn't come back with the uploaded runtime
        // (the wait after the upload; the upload doesn't retry the first chunk on it) and a platform with no runtime
        // image to upload; no part gives them: new values after the client-side ones above
        WrongApplicationType        = 0x00015,
        SizeOverflow                = 0x00016,
        // The FreeRTOS platforms' (363) runtime migration: the boot loader step interrupted or a runtime that
        // would undo the migration; a client-side code, the next free value
        aRtBootLoadInterruptedOrFailed = 0x00017,
        // The HMI commissioning session (312) drops its cached controller statistics on a refused login: a
        // wrong login is WrongLogin (the device's answer for user and password alike); its wrong-password and
        // wrong-address names are in no part and no device sends them: new client-side values, granting nothing
        InvalidLogin                = WrongLogin,
        InvalidPassword             = 0x00019,
        InvalidSlaveAddress         = 0x0001a,
    };

    /// <summary>
    /// Requests that can be sent with command 0xFF.
    /// </summary>
    public enum SystemCommand : byte
    {
        WarmRestart             = 0x0,
        ColdRestart             = 0x1,
        AcceptNewImage          = 0x2,
        CreateBootProject       = 0x3,
        SetActivePartition      = 0x4,
        StartPlcApplication     = 0x5,
        StopPlcApplication      = 0x6,
        SetMacAddress           = 0x7,
        ClearDirectory          = 0x8,
        FormatFileSystem        = 0x9,
        ResetToFactoryDefaults  = 0xa,
        PortMonitorControl      = 0xc,
        DeleteBootProject       = 0xd,
        DummyQuery              = 0xFF
    }

    public enum DriverCommandResult
    {
        Ok, // 0x00
        Async, // 0x01
        Busy, // 0x02
        Unknown, // 0x03
    }

    public enum DebugCommand
    {
        StepInto            = 0,
        StepOver            = 1,
        RunUntilReturn      = 2,
        Run                 = 3,
        Enable              = 4,
        Disable             = 5,
        Break               = 6,
        GetStack            = 7,
        Halt                = 8,
        ResumeNormalTasks   = 9,
        // The names the debug engine (371) sends, joined to the commands above by the IDE command that sends
        // each: Step Into a step, Step Over a single step over calls, Step Out a resume until the return, Continue a run,
        // Resume Normal Tasks a pause resume; Break pauses all (halt) and then the execution (break)
        DEBUG_EXEC_STEP     = StepInto,
        DEBUG_EXEC_SSTEP    = StepOver,
        DEBUG_EXEC_RESUME   = RunUntilReturn,
        DEBUG_EXEC_CONTINUE = Run,
        PAUSE_RESUME        = ResumeNormalTasks,
        PAUSE_ALL           = Halt,
        PAUSE_EXEC_PERM     = Break,
    };

    public enum GetStacksError
    {
        NoError                 = 0,
        InvalidTask             = 1,
        InvalidStackType        = 2,
        OffsetOutOfRange        = 3
    };

    public enum ExceptionCategory
    {
        Format          = (1 << 24),
        BuiltIn         = (1 << 25),
        Interpret       = (1 << 26)
    };

    public enum ExceptionErrorCode
    {
        NoError                         = 0,
        Format                          = (int)ExceptionCategory.Format,
        BuiltIn                         = (1 << 25),
        /// <summary>
        /// The interpreter codes OR a sequence number into bit 26, so the low bits give the index
        /// within that category.
        /// </summary>
        StackOverflow                   = (int)ExceptionCategory.Interpret | 0,
        InvalidOpcode                   = (int)ExceptionCategory.Interpret | 1,
        InvalidOperands                 = (int)ExceptionCategory.Interpret | 2,
        TwoOperandsRequired             = (int)ExceptionCategory.Interpret | 3,
        OperandRequired                 = (int)ExceptionCategory.Interpret | 4,
        AddrUIDsDoNotMatch              = (int)ExceptionCategory.Interpret | 5,
        NonexistentStackEntry           = (int)ExceptionCategory.Interpret | 6,
        AddressRequired                 = (int)ExceptionCategory.Interpret | 7,
        InvalidAddress                  = (int)ExceptionCategory.Interpret | 8,
        OffsetOutOfRange                = (int)ExceptionCategory.Interpret | 9,
        InvalidParameter                = (int)ExceptionCategory.Interpret | 10,
        ParamCountMismatch              = (int)ExceptionCategory.Interpret | 11,
        IntegerRequired                 = (int)ExceptionCategory.Interpret | 12,
        ParamMissing                    = (int)ExceptionCategory.Interpret | 13,
        InvalidCALLParameter            = (int)ExceptionCategory.Interpret | 14,
        ParamSizeMismatch               = (int)ExceptionCategory.Interpret | 15,
        InvalidReturnValue              = (int)ExceptionCategory.Interpret | 16,
        NoReturnValue                   = (int)ExceptionCategory.Interpret | 17,
        SizeMismatch                    = (int)ExceptionCategory.Interpret | 18,
        HaltedProgram                   = (int)ExceptionCategory.Interpret | 19,
        DivideByZero                    = (int)ExceptionCategory.Interpret | 20,
        BadStackOnReturn                = (int)ExceptionCategory.Interpret | 21,
        ThreeOperandsRequired           = (int)ExceptionCategory.Interpret | 22,
        UserException                   = (int)ExceptionCategory.Interpret | 23,
        OutOfBounds                     = (int)ExceptionCategory.Interpret | 24
    };

    public enum EvaluatorState
    {
        Stopped                         = 0x00,
        RunningNormalTasks              = 0x01,
        StoppingExecution               = 0x02,
        RunningExceptionStateTask       = 0x03,
        ExceptionStateTaskFailed        = 0x04,
        NoExceptionStateTaskDefined     = 0x05,
        Commissioning                   = 0x06,
        InvalidImage                    = 0x07,
        NoImage                         = 0x08,
        WaitingForDebugger              = 0x09,
        PreparedForStart                = 0x0a,
        LoadingImage                    = 0x0b,
        // The debug engine's (371) names: those its waits pair with a state above join it (a start waits for
        // RUN, a commissioning start for COMM, a prepare-only start for POST_LOAD; a stop for STOP; loading; a task
        // paused at a breakpoint waits for the debugger); the others (a dropped start, a step, no state read) get
        // new values that no device state above gives
        RUN                             = RunningNormalTasks,
        Running                         = RunningNormalTasks,
        STOP                            = Stopped,
        COMM                            = Commissioning,
        POST_LOAD                       = PreparedForStart,
        LOAD                            = LoadingImage,
        PAUSE                           = WaitingForDebugger,
        ES_Paused                       = WaitingForDebugger,
        DROP                            = 0x0c,
        ES_Step                         = 0x0d,
        Unknown                         = 0xff,
        // The states 424's commissioning dialog tells apart besides those above (a controller after an
        // online change, not written since power-up, with a valid application and configuration, in an internal
        // error, in its boot loader); no part gives them: new values after the others
        OnlineChange                    = 0x0e,
        NoWriteSincePowerUp             = 0x0f,
        ApplicationAndConfigurationValid = 0x10,
        InternalError                   = 0x11,
        BootLoaderActive                = 0x12,
    };

    public enum StackType : byte
    {
        CallStack           = 0,
        CompStack           = 1,
        /// <summary>
        /// Bit 7 selects the exception-time copy of the same stack kind.
        /// </summary>
        ExceptionCallStack  = 0x80,
        ExceptionCompStack  = 0x81
    };

    public enum StartupFlags
    {
        PowerOnReset        = 0x00001,
        BrownOutReset       = 0x00002,
        ExtPinReset         = 0x00004,
        SwReset             = 0x00008,
        IndependentWDT      = 0x00010,
        WindowWDT           = 0x00020,
        LowPowerReset       = 0x00040,
        HardFault           = 0x00080,
        StackOverflow       = 0x00100,
        SwWdt               = 0x00200,
        Assertion           = 0x00400,

        /// <summary>
        /// The top four bits carry start context; the low bits give the reset cause.
        /// </summary>
        AfterDeploy             = 0x10000000,
        FirstRunAfterPowerOn    = 0x20000000,
        OnlineChanges           = 0x40000000,
        /// <summary>
        /// unchecked is needed because 0x80000000 does not fit in the enum's int base type.
        /// </summary>
        ColdStart               = unchecked((int)0x80000000)
    };

    public enum AlarmCommand
    {
        Acknowledge = 0,
        Reset = 1
    };

    /// <summary>
    /// This is a non-SSCP enumeration of tags that should be supported by all SSCP drivers,
    /// it doesn't define any part of the protocol.
    /// </summary>
    public enum TagType
    {
        Opening,
        Closing,
        Value,
        // The names of 371's port monitor: a structure's open and close tags, a value tag (a fixed numeric
        // one), and the read and write request tags (new values)
        Open = Opening,
        Close = Closing,
        Fixed = Value,
        IntegralNumeric = Value,
        ReadRequest = 3,
        WriteRequest = 4,
    };

    public enum TimeSetupCommand
    {
        GetUTC              = 0x1,
        GetLocal            = 0x2,
        SetUTC              = 0x10,
        SetLocal            = 0x11,
        GetTZOffset         = 0x20,
        GetDSTOffset        = 0x21
    };

    public enum DeviceId
    {
        Generic             =  0,
        uPLC_100            =  1,
        uPLC_HT             =  2,
        uPLC_M007           =  3,
        uPLC_150            =  4,
        uPLC_iMIO100        =  5,
        uPLC_Mark120        =  6,
        uPLC_Mark125        =  7,
        uPLC_Mark150_485s   =  8,
        uPLC_Mark150        =  9,
        uPLC_Mark150_485    = 10,
        uPLC_Mark100        = 11,
        uPLC_iMIO105        = 12,
        uPLC_iCIO200        = 13,
        uPLC_iCIO205        = 14,
        Linux_iPLC5xx       = 15,
        Linux_Mxio          = 16,
        Linux_iPLC_P100     = 17,
        Linux_iPLC220       = 18,
        Linux_iPLC320       = 19,
        Linux_iPLC520       = 20,
        Linux_RaspberryPi   = 21,
        Linux_ralrovo001        = 22,
        Linux_Mark325       = 23,
        Linux_UniPi         = 24,
        Linux_UniPi_Rpi2    = 25,
    }

    public enum PlatformId : uint
    {
        /// <summary>
        /// Platform ids step by 0x10000, so the platform sits in the upper 16 bits and the low half
        /// stays zero.
        /// </summary>
        Windows     = 0x0010000,
        Linux       = 0x0020000,
        uPLC        = 0x0030000,
        CaldelioOblerio   = 0x0040000,
        Generic05   = 0x0050000,
        Generic06   = 0x0060000,
        Generic07   = 0x0070000,
        Generic08   = 0x0080000,
        Generic09   = 0x0090000,
        Generic10   = 0x00A0000,
        Generic11   = 0x00B0000,
        Generic12   = 0x00C0000,
        Generic13   = 0x00D0000,
        Generic14   = 0x00E0000,
        Generic15   = 0x00F0000,
        Generic16   = 0x0100000,
        Generic17   = 0x0110000,
        Generic18   = 0x0120000,
        Generic19   = 0x0130000,
        Generic20   = 0x0140000,
        Generic21   = 0x0150000,
        Generic22   = 0x0160000,
        Generic23   = 0x0170000,
        Generic24   = 0x0180000,
        Generic25   = 0x0190000,
        Generic26   = 0x01A0000,
        Generic27   = 0x01B0000,
        Generic28   = 0x01C0000,
        Generic29   = 0x01D0000,
        Generic30   = 0x01E0000,
        Generic31   = 0x01F0000,
        // The HW tools' (375) and the IdeKit platforms' (163) family: its controllers (a Windows runtime,
        // Linux, Raspberry Pi, Oblerio) are its devices; the platform labels tell it from the others (Windows, uPLC,
        // Linux, CaldelioOblerio), so it takes the first generic id. No part gives it: chosen
        Idekit      = Generic05,
        Legacy      = Idekit,
        // The families the Moxa UC-7112 Plus platforms (160) and the UniPi 2.0 (Neuron, Axon, Lite) platforms
        // (382) report: their device numbers (0, 1, …) are taken in the Linux family, so each is a family of its own.
        // No part gives them: chosen, from the top of the generic ids
        MOXA_UC7112PLUS = Generic30,
        UniPi       = Generic31,
        // The other platform modules' families: the FreeRTOS controllers (363) are the uPLCs; the old
        // identifier of the Linux/Intel controllers (308's conversion entries) is Linux, their current one a family of
        // its own; the Caldelio WPLC (274) is the CaldelioOblerio family; the Fentevo IFG (162) and the MK SSCP 1.0
        // controllers (164) take the next generic ids. No part gives them: chosen
        Freertos    = uPLC,
        Linux_Intel = Linux,
        digichange20140113 = CaldelioOblerio,
        Shark_Linux_Intel = Generic06,
        Ifg         = Generic07,
        SSCP_1_0_BASE = Generic08,
        // The Fentevo 1 platforms (161) are the Fentevo IFG family (their IFG 001 is 162's, device number 0x100);
        // the UPC 001 (165) takes the next generic id. No part gives it: chosen
        FentevoPlatform = Ifg,
        Upc001      = Generic09,
        Devel       = 0xFFFE0000,
        Unknown     = 0xFFFFFFFF,
    }

    public enum ConnectionRights
    {
        Nothing         = 0,
        ReadOnly        = 0x10,
        FullControl     = 0x80,
        Engineering     = 0xFF
    }

    public enum TcpClientStatus
    {
        Disabled            = 0,
        NotUsed             = 1,
        Idle                = 2,
        Connected           = 3,
        Unathorized         = 4,
        NotAvailable        = 5,
        FailedToConnect     = 6,
        HostNotFound        = 7,
        Connecting          = 8,
        PageNotFound        = 9,
        DbError             = 10,
        SslHandshakeError   = 11,
        NoMoreData          = 12
    };

    public enum HistoryStorage
    {
        Unknown = 0,
        Internal = 1,
        SD = 2,
        InternalSDUnavail = 3,
        NotAvailable = 4,
        // The names 371's TorsaRix service model reads
        SDCard = SD,
        InternalNoSD = InternalSDUnavail,
    };

    public enum StatisticsBlockType
    {
        Runtime = 0,
        Memory = 1,
        Sections = 2,
        TorsaRix = 3,
        Proxy = 4,
        License = 5,
        /// <summary>
        /// Last is one past the highest block type and can serve as a count.
        /// </summary>
        Last = 6
    };

    public enum PortMonitorCommand
    {
        Enable          = 0,
        Disable         = 1,
        Clear           = 2,
        GetStatus       = 3,
        // The command 424's address view sends to turn a channel's monitor on while keeping what it
        // recorded ("enabling sends Pause rather than an explicit enable command"); a new value
        Pause           = 4
    };

    public enum VariableMetadataFlags
    {
        CommError       = 0x00001,
        ManualMode      = 0x00002,
        Writable        = 0x00004
    }

    public enum ProjectMetadataId
    {
        All             = 0,
        Guid            = 1,
        BuildNumber     = 2,
        Name            = 3,
        Author          = 4,
        /// <summary>
        /// Last is an alias of Author (4) and marks the highest valid id.
        /// </summary>
        Last            = 4,
    }

    public enum RunMode
    {
        FullRun                     = 0,
        CommunicationOnly           = 1,
        /// <summary>
        /// Declared out of numeric order; the values, not the order of declaration, are what count.
        /// </summary>
        CommunicationWithTransform  = 4,
        EvaluationOnly              = 2,
        Commissioning               = 3,
        PrepareOnly                 = 5,
        /// <summary>
        /// Values from 32 up report why a run did not start, not a run mode that was chosen.
        /// </summary>
        StartDisabledBySwitch       = 32,
        InvalidImageVersion         = 33,
        NoMemoryForImage            = 34,
        // The debug engine's (371) names: a plain run is the full run, commissioning and prepare-only the
        // modes above; the failed starts are reasons a run did not start (from 32 up); the stop's idle, the
        // upload's init and the local (no state read) mode get new values
        Run                         = FullRun,
        M_COMMISIONING              = Commissioning,
        M_PREPARE_ONLY              = PrepareOnly,
        Idle                        = 6,
        Init                        = 7,
        Local                       = 8,
        M_ERROR                     = 35,
        M_ERROR_COMMISIONING        = 36,
        M_ERROR_PREPARE_ONLY        = 37,
        // The commissioning start 424's commissioning dialog asks for, without running program cycles
        // while its command runs; a new value after the others
        CommissioningSkipRunCycle   = 9,
    };

    public enum DeviceClass
    {
        Unknown     = 0,
        Controller  = 1,
        Terminal    = 2,
        Gateway     = 3
    };

    public enum CompStackElementType
    {
        U32         = 0,
        S32         = 1,
        U64         = 2,
        S64         = 3,
        ADDR        = 4,
        F32         = 5,
        F64         = 6,
        INVALID     = 7,
    };

    public enum PlcBasicInfoFwMaturity
    {
        Alpha       = 0x0,
        /// <summary>
        /// Spaced 0x0, 0x5, 0xA, 0xF across the 4-bit field, so comparing raw values keeps maturity
        /// order.
        /// </summary>
        Beta        = 0x5,
        RC          = 0xa,
        Final       = 0xf
    };

    public enum KnownDirectoryId
    {
        Web         = 0,
        HmiText     = 1,
        HmiGui      = 2,
        CertStore   = 3,
        Storage     = 4,
        DynPar      = 5,
        // The FTP terminal's program folders (284's FTP uploader clears ProgramA by deleting its J.txt);
        // no part gives their ids: the next free ones
        ProgramA    = 6,
        ProgramB    = 7,
        // The terminal's permanent logger data (262's terminal deploy clears it); no part gives its id: the
        // next free one
        PermanentLoggerData = 8,
    }

    public enum KnownFilesystemId
    {
        System      = 0,
        User        = 1
    }

    public enum ValueTransferFlags : byte
    {
        /// <summary>
        /// The low values 0-4 select the transfer mode, and the high bits from 0x10 up are option
        /// flags ORed onto it.
        /// </summary>
        GetAllValues                        = 0,
        GetAllValuesWithMetadata            = 1,
        GetChangedValues                    = 2,
        GetChangedValuesWithMetadata        = 3,
        GetCompactValues                    = 4,

        TaskIdPresent                       = 0x10,
        WriteLargeData                      = 0x20,
        UseVmUid                            = 0x40,
        UseOffsetAndLength                  = 0x80,

        // The SSCP driver's (322) names. None is the plain read (no mode, no option). TryToReadViaDirect is
        // UseOffsetAndLength: 322 sets it for variables at a nonzero offset and counts 12 request bytes a variable (uid,
        // offset, length). TryToWriteViaDirect is WriteLargeData: 322 first sends the value as the file /var/direct, and
        // the write then carries no data. AuthorizeChange (on each write of 322) is in no part, and the modes (the low
        // nibble, as RetrieveData reads it) and the options leave no bit for it: it adds nothing to the plain write
        None                                = GetAllValues,
        TryToReadViaDirect                  = UseOffsetAndLength,
        TryToWriteViaDirect                 = WriteLargeData,
        AuthorizeChange                     = GetAllValues,
        // The two steps of the debug engine's variable upload (371), sent together in one write: no bit is
        // left for them and nothing reads them, so they add nothing to the plain write
        Step0                               = GetAllValues,
        Step1                               = GetAllValues
    };

    public enum LicenseStatus
    {
        Unknown         = 0,
        Ok              = 1,
        NotLicensed     = 2,
        Expired         = 3,
        Invalid         = 4,
        WrongProduct    = 5,
        WrongHw         = 6,
        // The names 371's controller state shows (its labels pair them)
        OK              = Ok,
        EXPIRED         = Expired,
        NOT_ENTERED     = NotLicensed,
        INVALID_KEY     = Invalid,
        NOT_FOR_PRODUCT = WrongProduct,
        NOT_FOR_HOST    = WrongHw,
    };
}
