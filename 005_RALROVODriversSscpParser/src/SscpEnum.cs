namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public enum GetStacksError
    {
        /// <summary>
        /// 
        /// </summary>
        NoError         = 0, 
        /// <summary>
        /// 
        /// </summary>
        InvalidTask     = 1, 
        /// <summary>
        /// 
        /// </summary>
        InvalidStackType= 2,
        /// <summary>
        /// 
        /// </summary>
        OffsetOutOfRange= 3,
    };

    /// <summary>
    /// 
    /// </summary>
    public enum StackType : byte
    {
        /// <summary>
        /// 
        /// </summary>
        CallStack = 0,
        /// <summary>
        /// 
        /// </summary>
        CompStack = 1,
        /// <summary>
        /// 
        /// </summary>
        ExceptionCallStack=128,
        /// <summary>
        /// 
        /// </summary>
        ExceptionCompStack = 129,
    };

    /// <summary>
    /// 
    /// </summary>
    public enum CompStackElementType
    {
        /// <summary>
        /// 
        /// </summary>
        U32 = 0,
        /// <summary>
        /// 
        /// </summary>
        S32 = 1,
        /// <summary>
        /// 
        /// </summary>
        U64 = 2,
        /// <summary>
        /// 
        /// </summary>
        S64 = 3,
        /// <summary>
        /// 
        /// </summary>
        ADDR = 4,
        /// <summary>
        /// 
        /// </summary>
        F32 = 5,
        /// <summary>
        /// 
        /// </summary>
        F64 = 6,
        /// <summary>
        /// 
        /// </summary>
        INVALID = 7,
    };

    /// <summary>
    /// 
    /// </summary>
    public enum SystemCommand : byte
    {
        /// <summary>
        /// 
        /// </summary>
        WarmRestart = 0,
        /// <summary>
        /// 
        /// </summary>
        ColdRestart = 1,
        /// <summary>
        /// 
        /// </summary>
        AcceptNewImage = 2,
        /// <summary>
        /// 
        /// </summary>
        CreateBootProject = 3,
        /// <summary>
        /// 
        /// </summary>
        SetActivePartition = 4,
        /// <summary>
        /// 
        /// </summary>
        StartPlcApplication = 5,
        /// <summary>
        /// 
        /// </summary>
        StopPlcApplication = 6,
        /// <summary>
        /// 
        /// </summary>
        SetMacAddress = 7,
        /// <summary>
        /// 
        /// </summary>
        ClearWebDirectory = 8,
        /// <summary>
        /// 
        /// </summary>
        FormatFileSystem = 9,
        /// <summary>
        /// 
        /// </summary>
        ResetToFactoryDefaults = 10,
        /// <summary>
        /// 
        /// </summary>
        SaveHistory = 11,
        /// <summary>
        /// 
        /// </summary>
        PortMonitorControl = 12,
        /// <summary>
        /// 
        /// </summary>
        DeleteBootProject = 13,
    }

    /// <summary>
    /// 
    /// </summary>
    public enum RunMode
    {
        /// <summary>
        /// 
        /// </summary>
        FullRun = 0,
        /// <summary>
        /// 
        /// </summary>
        CommunicationOnly = 1,
        /// <summary>
        /// 
        /// </summary>
        CommunicationWithTransform = 4,
        /// <summary>
        /// 
        /// </summary>
        EvaluationOnly = 2,
        /// <summary>
        /// 
        /// </summary>
        Commissioning = 3
    };

    /// <summary>
    /// 
    /// </summary>
    public enum StatisticsBlockType
    {
        /// <summary>
        /// 
        /// </summary>
        Runtime = 0,
        /// <summary>
        /// 
        /// </summary>
        Memory = 1,
        /// <summary>
        /// 
        /// </summary>
        Sections = 2,
        /// <summary>
        /// 
        /// </summary>
        TorsaRix = 3,
        /// <summary>
        /// 
        /// </summary>
        Proxy = 4,

        /// <summary>
        /// 
        /// </summary>
        Last = (Proxy + 1),
    };
    /// <summary>
    /// 
    /// </summary>
    public enum TcpClientStatus
    {
        /// <summary>
        /// 
        /// </summary>
        Disabled = 0,
        /// <summary>
        /// 
        /// </summary>
        NotUsed = 1,
        /// <summary>
        /// 
        /// </summary>
        Idle = 2,
        /// <summary>
        /// 
        /// </summary>
        Connected = 3,
        /// <summary>
        /// 
        /// </summary>
        Unathorized = 4,
        /// <summary>
        /// 
        /// </summary>
        NotAvailable = 5,
        /// <summary>
        /// 
        /// </summary>
        FailedToConnect = 6,
        /// <summary>
        /// 
        /// </summary>
        HostNotFound = 7,
        /// <summary>
        /// 
        /// </summary>
        Connecting = 8,
        /// <summary>
        /// 
        /// </summary>
        PageNotFound = 9,
        /// <summary>
        /// 
        /// </summary>
        DbError = 10,
    }
}
