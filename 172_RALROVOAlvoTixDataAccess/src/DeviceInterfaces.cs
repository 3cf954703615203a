using System;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;

namespace RALROVO.AlvoTix.DataAccess
{
    /// <summary>
    /// A runtime: the engine itself (in process) or DeviceAccess over the socket client.
    /// </summary>
    public interface IAlvoTixDevice
    {
        IAlvoTixDeviceConfiguration AlvoTixDeviceConfiguration { get; }
        IAlvoTixDataStorage AlvoTixDataStorage { get; }
        IAlvoTixStatistics AlvoTixStatistics { get; }
    }

    public interface IAlvoTixDeviceConfiguration
    {
        /// <summary>Login with a plain name and password (client side, simplified runtimes).</summary>
        LoginResult Login(LoginAlgorithm login_algorithm, string name, string password);
        /// <summary>Checks the client's response to the challenge this connection was sent.</summary>
        LoginResult Login(LoginAlgorithm login_algorithm, byte[] response, byte[] challenge);
        LicenseInfo LicensingInfo { get; }
        DateTime RTC { get; set; }
        ProjectProperties Properties { get; }
        RunStartError[] Run(bool load_settings_from_disk, DeviceRunMode run_mode);
        void Stop(AlvoTixEngineStoppedDelegate device_stopped, bool save_data);
        DeviceRunMode RunMode { get; }
        FileManagerCommandResult ExecuteFileManagerCommand(FileManagerCommand command, CancelFileTransferDelegate cancel_file_transfer);
        void SetHwPriorityUpdate(Guid[] variableGuids, TimeSpan priorityUpdatePeriod);
    }

    public interface IAlvoTixDataStorage
    {
        VariableDescriptionList ListAvailableVariables(VariableSelection selection);
        VariableDescriptionList GetDescriptionsByName(string[] variable_names);
        VariableImageList GetVariablesByGUIDs(Guid[] guids);
        VariableImageList GetVariablesByGUIDs(Guid[] guids, int offset, int length);
        void SetVariables(VariableImageList new_values, RemoteVersion remoteVersion);
        void SetEverythingToAutomat();
    }

    public interface IAlvoTixStatistics
    {
        BasicDeviceStatistics BasicStatistics { get; }
    }

    public delegate void AlvoTixEngineStoppedDelegate(IAlvoTixDeviceConfiguration device_configuration);

    /// <summary>Progress of a file transfer in percent; returns true to cancel it.</summary>
    public delegate bool CancelFileTransferDelegate(double percent);

    /// <summary>
    /// Run mode bits. The callers name the same values differently; the aliases keep each name.
    /// Not [Flags], whose ToString lists every zero alias beside the set bits: ToString gives the one
    /// name its search of the sorted values meets (Stopped, RunRT, EvaluationOnly, Monitor, ShutDown).
    /// </summary>
    public enum DeviceRunMode
    {
        None = 0,
        Stopped = None,
        NotRunning = None,
        StopMode = None,
        /// <summary>Communication (hardware) part runs.</summary>
        RunRT = 0x01,
        CommunicationRun = RunRT,
        CommunicationOnly = RunRT,
        /// <summary>Evaluation (program) part runs.</summary>
        RunEvaluation = 0x02,
        EvaluationRun = RunEvaluation,
        EvaluationOnly = RunEvaluation,
        FullRun = RunRT | RunEvaluation,
        Full = FullRun,
        RunMode = FullRun,
        Trial = FullRun,
        Monitor = FullRun,
        /// <summary>Stop has been requested and the runtime is shutting down.</summary>
        StopRequestSent = 0x04,
        ShuttingDown = StopRequestSent,
        ShutDown = StopRequestSent,
        /// <summary>No runtime answered (client side only).</summary>
        Invalid = 0x100,
        UnknownOrDuringConfiguration = 0x200,
    }

    /// <summary>
    /// Login kinds: a challenge/response login, or the simplified one sending name and password.
    /// </summary>
    public enum LoginAlgorithm
    {
        None = 0,
        Normal = 1,
        Complicated = Normal,
        Strong = Normal,
        PublicKeyAlgorithm = Normal,
        PCAlgorithm = Normal,
        FullPLC = Normal,
        Plain = Normal,
        PlatformLogin = Normal,
        Simplified = 2,
        Simple = Simplified,
        SimpleMD5 = Simplified,
        NoChangeNoAudit = Simplified,
        MiniPLC = Simplified,
        MiniPLCAlgorithm = Simplified,
    }

    [Serializable]
    public struct LicenseInfo
    {
        public bool Authorized;
        public string AuthorizationType;
        public string LicenseNumber;
        public string Comment;
    }

    [Serializable]
    public struct RunStartError
    {
        public string Error;
    }

    [Serializable]
    public struct ProjectProperties
    {
        public Guid GUID;
        public DateTime SaveTime;
        public char DirectorySeparator;
        public string Name;
        public string Location;
        /// <summary>The engine's settings load/save lock, filled only by an in-process runtime (not sent).</summary>
        [NonSerialized] public object LoadSaveLockFillJustOnRuntime;
    }

    public enum DeviceStatus
    {
        Stopped,
        ProgramOK,
        ProgramCheckError,
        ProgramIOError,
    }

    [Serializable]
    public struct BasicDeviceStatistics
    {
        public double LastCycleDuration;
        /// <summary>Seconds since start.</summary>
        public long UpTime;
        public DeviceStatus Status;
    }
}
