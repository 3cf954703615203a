/*
 * Defines the server's telegrams for the data-access protocol and the login helpers they use.
 * Every telegram's Send writes an Int32 message type followed by its body, but Read consumes only
 * the body, so whatever dispatches incoming data must read the type first and then pick the
 * object. Request objects keep the configuration, data storage or statistics object they act on,
 * are filled by Read, and then GenerateResponse performs the action and returns the telegram to
 * send back, or null when no reply is expected. Result objects only carry a value in both
 * directions. Authentication provides the random challenge and the SHA1 response that the login
 * exchange compares.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTixProxy.Engine;
using RALROVO.Core.Networking.Tcp.Server;
using RALROVO.EvaluationEngine.FBD.Platforms;

namespace RALROVO.AlvoTix.DataAccess.Server
{
    /// <summary>The listener that owns the socket servers; a server unregisters itself when done.</summary>
    public interface IListener
    {
        void RemoveServer(SocketServer server);
    }

    /// <summary>The two sides name the same hash differently (client SHA1, runtime NoSuffix).</summary>
    public enum AuthenticationType
    {
        SHA1 = 0,
        /// <summary>
        /// Both names have the value 0, so they compare equal and either one can be passed where
        /// the other is expected.
        /// </summary>
        NoSuffix = SHA1,
    }

    /// <summary>
    /// Challenge/response login: the response is SHA1 over the UTF-8 name, the UTF-8 password and the challenge.
    /// </summary>
    public static class Authentication
    {
        /// <summary>
        /// Returns 20 bytes from the platform's cryptographic random generator, which is the same
        /// length as a SHA1 digest; a new array is made on every call.
        /// </summary>
        public static byte[] GenerateChallenge()
        {
            byte[] challenge = new byte[20];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(challenge);
            return challenge;
        }

        /// <summary>
        /// Concatenates the name bytes, the password bytes and the challenge with no separators and
        /// hashes the result; null name or password count as empty, and a null challenge adds
        /// nothing. Example: name "ab", password "c" and a 20-byte challenge give a 23-byte buffer,
        /// with the name at 0..1, the password at 2 and the challenge at 3..22, and always a
        /// 20-byte hash.
        /// </summary>
        public static byte[] GenerateResponse(string name, string password, byte[] challenge, AuthenticationType type)
        {
            byte[] n = Encoding.UTF8.GetBytes(name ?? "");
            byte[] p = Encoding.UTF8.GetBytes(password ?? "");
            byte[] data = new byte[n.Length + p.Length + (challenge == null ? 0 : challenge.Length)];
            n.CopyTo(data, 0);
            p.CopyTo(data, n.Length);
            if (challenge != null)
                challenge.CopyTo(data, n.Length + p.Length);
            using (SHA1 sha = SHA1.Create())
                return sha.ComputeHash(data);
        }

        /// <summary>
        /// Returns true only when both arrays are non-null, have equal length and match byte for
        /// byte; two empty arrays count as a match.
        /// </summary>
        public static bool CheckChallenge(byte[] response, byte[] expected_response)
        {
            if (response == null || expected_response == null || response.Length != expected_response.Length)
                return false;
            for (int i = 0; i < response.Length; i++)
                if (response[i] != expected_response[i])
                    return false;
            return true;
        }
    }

    /// <summary>
    /// Base of the telegrams here: the non-blocking read path is served by the runtime proxy only.
    /// </summary>
    public abstract class MessageObjectBase : IServerMessageObject
    {
        public abstract MessageType MessageType { get; }
        /// <summary>
        /// Ignored by default, so telegrams here never see the previous message.
        /// </summary>
        public virtual IMessageObject LastReceivedMessage { set { } }
        /// <summary>
        /// By default there is no body, which suits telegrams that carry only their type.
        /// </summary>
        public virtual void Read(BinaryReader reader) { }
        public virtual Task ReadNonBlock(IDataCommunicator dataCommunicator, MemoryStreamWithDifferentReadAndWritePosition stream)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Writes just the type as Int32; overrides write the type themselves before their body
        /// instead of calling this.
        /// </summary>
        public virtual void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType);
        }
        /// <summary>
        /// Null means the request is handled without sending anything back.
        /// </summary>
        public virtual IMessageObject GenerateResponse() { return null; }
    }

    /// <summary>
    /// Normal login: phase 0 asks for a challenge (ByteArrayResult), phase 1 sends the response (LoginResult).
    /// Layout: Int32 phase, then in phase 1 Int32 length and the response bytes.
    /// The simplified login arrives as name and password and counts as phase 1.
    /// </summary>
    public class LoginRequest : MessageObjectBase
    {
        private IAlvoTixDeviceConfiguration m_configuration;
        private LoginAlgorithm m_login_algorithm;
        /// <summary>
        /// Name and password are only filled by the simplified login's Read.
        /// </summary>
        private string m_name;
        private string m_password;

        public int Phase { get; set; }
        /// <summary>
        /// Read never sets this; the owner has to assign it before GenerateResponse, because phase
        /// 0 sends it out and phase 1 checks the response against it.
        /// </summary>
        public byte[] Challenge { get; set; }
        public byte[] Response { get; set; }

        public LoginRequest(IAlvoTixDeviceConfiguration configuration, LoginAlgorithm login_algorithm)
        {
            m_configuration = configuration;
            m_login_algorithm = login_algorithm;
        }

        public override MessageType MessageType { get { return MessageType.Req_Login; } }

        /// <summary>
        /// The simplified form reads two length-prefixed strings with BinaryReader.ReadString and
        /// forces Phase to 1. In the normal form, any phase other than 1 ends the body after the
        /// phase Int32.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            if (m_login_algorithm == LoginAlgorithm.Simplified)
            {
                m_name = reader.ReadString();
                m_password = reader.ReadString();
                Phase = 1;
                return;
            }
            Phase = reader.ReadInt32();
            if (Phase == 1)
                Response = reader.ReadBytes(reader.ReadInt32());
        }

        /// <summary>
        /// Always writes the challenge/response layout; Response must be non-null when Phase is 1.
        /// </summary>
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Req_Login);
            writer.Write(Phase);
            if (Phase == 1)
            {
                writer.Write(Response.Length);
                writer.Write(Response);
            }
        }

        /// <summary>
        /// Simplified login goes straight to Login with name and password. Phase 0 returns the
        /// challenge wrapped in a ByteArrayResult. Every other phase value is treated as phase 1
        /// and passes the received response together with the stored challenge to Login.
        /// </summary>
        public override IMessageObject GenerateResponse()
        {
            if (m_login_algorithm == LoginAlgorithm.Simplified)
                return m_configuration.Login(m_login_algorithm, m_name, m_password);
            if (Phase == 0)
                return new ByteArrayResult(Challenge);
            return m_configuration.Login(m_login_algorithm, Response, Challenge);
        }
    }

    /// <summary>Layout: Int32 length, bytes.</summary>
    public class ByteArrayResult : MessageObjectBase
    {
        public byte[] Value { get; set; }
        public ByteArrayResult(byte[] value) { Value = value; }
        /// <summary>
        /// Defaults to an empty array so that Send writes a length of 0 instead of failing on null.
        /// </summary>
        public ByteArrayResult() : this(new byte[0]) { }
        public override MessageType MessageType { get { return MessageType.Res_ByteArray; } }
        /// <summary>
        /// Example: an Int32 length of 3 followed by 3 bytes gives a 3-byte Value.
        /// </summary>
        public override void Read(BinaryReader reader) { Value = reader.ReadBytes(reader.ReadInt32()); }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Res_ByteArray);
            writer.Write(Value.Length);
            writer.Write(Value);
        }
    }

    public class Int32Result : MessageObjectBase
    {
        public int Value { get; set; }
        public Int32Result(int value) { Value = value; }
        public Int32Result() { }
        public override MessageType MessageType { get { return MessageType.Res_Int32; } }
        public override void Read(BinaryReader reader) { Value = reader.ReadInt32(); }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Res_Int32);
            writer.Write(Value);
        }
    }

    /// <summary>Layout: Int64 ticks (the kind is not kept).</summary>
    public class DateTimeResult : MessageObjectBase
    {
        public DateTime Value { get; set; }
        public DateTimeResult(DateTime value) { Value = value; }
        public DateTimeResult() { }
        public override MessageType MessageType { get { return MessageType.Res_DateTime; } }
        /// <summary>
        /// Ticks are read back with DateTimeKind.Unspecified whatever kind the sender had.
        /// </summary>
        public override void Read(BinaryReader reader) { Value = new DateTime(reader.ReadInt64()); }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Res_DateTime);
            writer.Write(Value.Ticks);
        }
    }

    /// <summary>Layout: bool authorized, then authorization type, licence number and comment (null sent as "").</summary>
    public class LicenseInfoResult : MessageObjectBase
    {
        public LicenseInfo Value { get; set; }
        public LicenseInfoResult(LicenseInfo value) { Value = value; }
        public LicenseInfoResult() { }
        public override MessageType MessageType { get { return MessageType.Res_LicenseInfo; } }
        public override void Read(BinaryReader reader)
        {
            // BinaryReader.ReadString never returns null, so a null string that was sent as ""
            // arrives as "".
            LicenseInfo li = new LicenseInfo();
            li.Authorized = reader.ReadBoolean();
            li.AuthorizationType = reader.ReadString();
            li.LicenseNumber = reader.ReadString();
            li.Comment = reader.ReadString();
            Value = li;
        }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Res_LicenseInfo);
            // Value must be set; the nullable strings are replaced by "" because
            // BinaryWriter.Write(string) does not accept null.
            writer.Write(Value.Authorized);
            writer.Write(Value.AuthorizationType ?? "");
            writer.Write(Value.LicenseNumber ?? "");
            writer.Write(Value.Comment ?? "");
        }
    }

    public class GetLicenseInfoRequest : MessageObjectBase
    {
        private IAlvoTixDeviceConfiguration m_configuration;
        public GetLicenseInfoRequest(IAlvoTixDeviceConfiguration configuration) { m_configuration = configuration; }
        public GetLicenseInfoRequest(RemoteVersion remote_version) { }
        public override MessageType MessageType { get { return MessageType.Req_GetLicenseInfo; } }
        /// <summary>
        /// Reads LicensingInfo when the answer is built, not when the request is read.
        /// </summary>
        public override IMessageObject GenerateResponse() { return new LicenseInfoResult(m_configuration.LicensingInfo); }
    }

    /// <summary>Layout: Int32 selection. Answered by ListDataResponse.</summary>
    public class ListDataRequest : MessageObjectBase
    {
        private IAlvoTixDataStorage m_data_storage;
        private VariableSelection m_selection;
        public ListDataRequest(IAlvoTixDataStorage data_storage) { m_data_storage = data_storage; }
        /// <summary>
        /// Constructor for the sending side, which carries the selection to Send.
        /// </summary>
        public ListDataRequest(IAlvoTixDataStorage data_storage, VariableSelection selection) : this(data_storage) { m_selection = selection; }
        public override MessageType MessageType { get { return MessageType.Req_ListData; } }
        /// <summary>
        /// The Int32 is cast without a range check, so any value is passed on to
        /// ListAvailableVariables as it is.
        /// </summary>
        public override void Read(BinaryReader reader) { m_selection = (VariableSelection)reader.ReadInt32(); }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Req_ListData);
            writer.Write((int)m_selection);
        }
        public override IMessageObject GenerateResponse()
        {
            return new ListDataResponse(m_data_storage.ListAvailableVariables(m_selection));
        }
    }

    /// <summary>Layout: the description list (with units). The client reads it with its connected version.</summary>
    public class ListDataResponse : MessageObjectBase
    {
        private VariableDescriptionList m_descriptions;
        public ListDataResponse(VariableDescriptionList descriptions) { m_descriptions = descriptions; }
        /// <summary>
        /// Receiving side: creates an empty list for the connected version so that Read has
        /// something to fill.
        /// </summary>
        public ListDataResponse(RemoteVersion remote_version) { m_descriptions = new VariableDescriptionList(remote_version); }
        public VariableDescriptionList TransferredDescriptions { get { return m_descriptions; } }
        public override MessageType MessageType { get { return MessageType.Res_ListData; } }
        /// <summary>
        /// Needs m_descriptions to exist, which only the RemoteVersion constructor or a non-null
        /// list guarantees.
        /// </summary>
        public override void Read(BinaryReader reader) { m_descriptions.Read(reader); }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Res_ListData);
            // A missing list is written as a single Int32 0 in place of the list body.
            if (m_descriptions == null)
                writer.Write(0);
            else m_descriptions.Send(writer);
        }
    }

    /// <summary>Layout: the image list, versioned from 0.6 on. No reply.</summary>
    public class SetValuesRequest : MessageObjectBase
    {
        private IAlvoTixDataStorage m_data_storage;
        private VariableImageList m_values;
        private RemoteVersion m_remote_version;
        public SetValuesRequest(IAlvoTixDataStorage data_storage, RemoteVersion remote_version) : this(data_storage, new VariableImageList(), remote_version) { }
        public SetValuesRequest(IAlvoTixDataStorage data_storage, VariableImageList values, RemoteVersion remote_version)
        {
            m_data_storage = data_storage;
            m_values = values;
            m_remote_version = remote_version;
        }
        public override MessageType MessageType { get { return MessageType.Req_SetValues; } }
        /// <summary>
        /// IsVersionData selects the layout from the remote version; Read and Send have to use the
        /// same flag or the two sides parse different bodies.
        /// </summary>
        public override void Read(BinaryReader reader) { m_values.Read(reader, DataRequest.IsVersionData(m_remote_version)); }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Req_SetValues);
            m_values.Send(writer, DataRequest.IsVersionData(m_remote_version));
        }
        public override IMessageObject GenerateResponse()
        {
            // Writes the received values into storage together with the sender's version, and
            // returns null so that no reply is sent.
            m_data_storage.SetVariables(m_values, m_remote_version);
            return null;
        }
    }

    /// <summary>No body, no reply.</summary>
    public class SetEverythingToAutomatRequest : MessageObjectBase
    {
        private IAlvoTixDataStorage m_data_storage;
        public SetEverythingToAutomatRequest(IAlvoTixDataStorage data_storage, RemoteVersion remote_version) { m_data_storage = data_storage; }
        public override MessageType MessageType { get { return MessageType.Req_SetEverythingToAutomat; } }
        public override IMessageObject GenerateResponse()
        {
            // Runs the storage action and returns null, so the caller gets no confirmation.
            m_data_storage.SetEverythingToAutomat();
            return null;
        }
    }

    /// <summary>Layout: Int32 count, the GUIDs, Int64 period ticks. No reply.</summary>
    public class HwPriorityUpdateRequest : MessageObjectBase
    {
        private IAlvoTixDeviceConfiguration m_configuration;
        private Guid[] m_guids;
        private TimeSpan m_period;
        public HwPriorityUpdateRequest(IAlvoTixDeviceConfiguration configuration) { m_configuration = configuration; }
        public HwPriorityUpdateRequest(IAlvoTixDeviceConfiguration configuration, Guid[] variable_guids, TimeSpan period) : this(configuration)
        {
            m_guids = variable_guids;
            m_period = period;
        }
        public override MessageType MessageType { get { return MessageType.Req_SetHwPriorityUpdate; } }
        public override void Read(BinaryReader reader)
        {
            // The count sizes the array directly; a negative count throws OverflowException when
            // the array is created.
            m_guids = new Guid[reader.ReadInt32()];
            for (int i = 0; i < m_guids.Length; i++)
                m_guids[i] = new Guid(reader.ReadBytes(16));
            m_period = new TimeSpan(reader.ReadInt64());
        }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Req_SetHwPriorityUpdate);
            // Example: two GUIDs with a one-second period give a body of 4 + 2*16 + 8 = 44 bytes,
            // where the period is written as 10,000,000 ticks.
            writer.Write(m_guids.Length);
            foreach (Guid g in m_guids)
                writer.Write(g.ToByteArray());
            writer.Write(m_period.Ticks);
        }
        public override IMessageObject GenerateResponse()
        {
            // Passes the GUIDs and the period on to the configuration, with no reply.
            m_configuration.SetHwPriorityUpdate(m_guids, m_period);
            return null;
        }
    }

    /// <summary>Layout: bool load settings from disk, Int32 run mode. Answered by RunStartErrorResult.</summary>
    public class ProgramRunRequest : MessageObjectBase
    {
        private IAlvoTixDeviceConfiguration m_configuration;
        private bool m_load_settings_from_disk;
        private DeviceRunMode m_run_mode;
        public ProgramRunRequest(IAlvoTixDeviceConfiguration configuration) { m_configuration = configuration; }
        public ProgramRunRequest(IAlvoTixDeviceConfiguration configuration, bool load_settings_from_disk, DeviceRunMode run_mode) : this(configuration)
        {
            m_load_settings_from_disk = load_settings_from_disk;
            m_run_mode = run_mode;
        }
        public override MessageType MessageType { get { return MessageType.Req_ProgramRun; } }
        public override void Read(BinaryReader reader)
        {
            m_load_settings_from_disk = reader.ReadBoolean();
            // As in ListDataRequest, the run mode is cast without checking that the value is
            // defined.
            m_run_mode = (DeviceRunMode)reader.ReadInt32();
        }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Req_ProgramRun);
            writer.Write(m_load_settings_from_disk);
            writer.Write((int)m_run_mode);
        }
        public override IMessageObject GenerateResponse()
        {
            // Calls Run while the answer is built, and its result becomes the reply telegram.
            return new RunStartErrorResult(m_configuration.Run(m_load_settings_from_disk, m_run_mode));
        }
    }

    /// <summary>No body. Answered by the run mode as Int32Result.</summary>
    public class RunModeRequest : MessageObjectBase
    {
        private IAlvoTixDeviceConfiguration m_configuration;
        public RunModeRequest(IAlvoTixDeviceConfiguration configuration) { m_configuration = configuration; }
        public override MessageType MessageType { get { return MessageType.Req_RunMode; } }
        /// <summary>
        /// The enum is sent as its Int32 value.
        /// </summary>
        public override IMessageObject GenerateResponse() { return new Int32Result((int)m_configuration.RunMode); }
    }

    public enum RTCCommand
    {
        GetTime = 0,
        SetTime = 1,
    }

    /// <summary>Layout: Int32 command, Int64 time ticks. GetTime is answered by DateTimeResult, SetTime has no reply.</summary>
    public class RTCRequest : MessageObjectBase
    {
        private IAlvoTixDeviceConfiguration m_configuration;
        private RTCCommand m_command;
        private DateTime m_time;
        public RTCRequest(IAlvoTixDeviceConfiguration configuration) { m_configuration = configuration; }
        /// <summary>
        /// Constructor for the sending side: the configuration stays unset and the object only
        /// carries the command and the time for Send.
        /// </summary>
        public RTCRequest(RTCCommand command, DateTime time, RemoteVersion remote_version)
        {
            m_command = command;
            m_time = time;
        }
        public override MessageType MessageType { get { return MessageType.Req_RTCCommand; } }
        public override void Read(BinaryReader reader)
        {
            m_command = (RTCCommand)reader.ReadInt32();
            // The ticks are labelled UTC on arrival, while Send writes raw ticks whatever the
            // kind; a local time therefore arrives with the same clock reading marked as UTC.
            m_time = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Req_RTCCommand);
            writer.Write((int)m_command);
            writer.Write(m_time.Ticks);
        }
        public override IMessageObject GenerateResponse()
        {
            // Only SetTime changes the clock. GetTime, and any other command value, is answered
            // with the current RTC.
            if (m_command == RTCCommand.SetTime)
            {
                m_configuration.RTC = m_time;
                return null;
            }
            return new DateTimeResult(m_configuration.RTC);
        }
    }

    /// <summary>No body. Answered by BasicDeviceStatisticsResult.</summary>
    public class GetBasicDeviceStatisticsRequest : MessageObjectBase
    {
        private IAlvoTixStatistics m_statistics;
        public GetBasicDeviceStatisticsRequest(IAlvoTixStatistics statistics) { m_statistics = statistics; }
        public override MessageType MessageType { get { return MessageType.Req_GetBasicDeviceStatistics; } }
        public override IMessageObject GenerateResponse() { return new BasicDeviceStatisticsResult(m_statistics.BasicStatistics); }
    }

    /// <summary>Layout: double last cycle duration, Int64 up time, Int32 status.</summary>
    public class BasicDeviceStatisticsResult : MessageObjectBase
    {
        public BasicDeviceStatistics Value { get; set; }
        public BasicDeviceStatisticsResult(BasicDeviceStatistics value) { Value = value; }
        public BasicDeviceStatisticsResult() { }
        public override MessageType MessageType { get { return MessageType.Res_BasicDeviceStatistics; } }
        public override void Read(BinaryReader reader)
        {
            // The struct is declared without new, so C# definite assignment requires every field
            // to be set before use; a field added to BasicDeviceStatistics has to be read here as
            // well.
            BasicDeviceStatistics s;
            s.LastCycleDuration = reader.ReadDouble();
            s.UpTime = reader.ReadInt64();
            s.Status = (DeviceStatus)reader.ReadInt32();
            Value = s;
        }
        public override void Send(BinaryWriter writer, IPlatform platform, ref ActionAfterSend action_after_send)
        {
            writer.Write((int)MessageType.Res_BasicDeviceStatistics);
            // Example: the body is 8 bytes of double, 8 bytes of Int64 and 4 bytes of status, 20
            // bytes in all.
            writer.Write(Value.LastCycleDuration);
            writer.Write(Value.UpTime);
            writer.Write((int)Value.Status);
        }
    }

    /// <summary>
    /// A value the client could not write (connection lost); DataStorageDeviceAccess sends it again later.
    /// </summary>
    public class UnsettableVariableItem
    {
        public VariableImage VarImage { get; private set; }
        public UnsettableVariableItem(VariableImage var_image) { VarImage = var_image; }
    }
}
