/*
 * Client-side implementation of the device configuration interface that turns each call into a
 * request object, sends it through the SocketClient and casts the reply to the result type it
 * expects. Login runs either a one-step simplified exchange or a two-phase challenge-response
 * exchange, each in a blocking and an awaitable form. The licence, clock, project and run mode
 * getters send a fresh request on every read, so each read costs one round trip. When a reply is
 * missing or has another type, most members return a default (failed login, empty info,
 * DateTime.MinValue, Stopped) instead of throwing.
 */
using System;

namespace RALROVO.AlvoTix.DataAccess.Client
{
    using RALROVO.AlvoTix.DataAccess.RemoteAccess;
    using RALROVO.AlvoTix.DataAccess.Server;
	using System.Threading.Tasks;

    /// <summary>
    /// Alvotix configuration implementation using sockets (remote access).
    /// </summary>
	public class ConfigurationDeviceAccess: IAlvoTixDeviceConfiguration
	{
		/// <summary>
		/// Please don't use this constructor!
		/// </summary>
		public ConfigurationDeviceAccess(SocketClient socket_client): base()
		{
			// All traffic of this object goes through this client, which DeviceAccess also hands
			// to the data storage and statistics accessors.
			m_socket_client = socket_client;
		}   

		/// <summary>
		/// Private for AlvoTix engine
		/// </summary>
		private SocketClient m_socket_client;

        /// <summary>
        /// Two-phase login: the first send has no response set and must return the challenge bytes.
        /// The response is then computed from name, password and challenge with SHA1, and the same
        /// request is sent again as phase 1. If either reply has an unexpected type, a failed
        /// LoginResult is returned.
        /// </summary>
        private LoginResult NormalLogin(LoginAlgorithm login_algorithm, string name, string password)
        {
            LoginRequest login_req = new LoginRequest(null, login_algorithm);
            ByteArrayResult chal_receiv = m_socket_client.SendObject(login_req, false) as ByteArrayResult;

            if (chal_receiv != null)
            {
                // Reusing login_req keeps the chosen algorithm, so only Phase and Response change
                // for the second round.
                login_req.Phase = 1;
                login_req.Response = Authentication.GenerateResponse(name, password, chal_receiv.Value, AuthenticationType.SHA1);

                LoginResult login_status = m_socket_client.SendObject(login_req, false) as LoginResult;
                if (login_status != null)
                    return login_status;
            }

            return new LoginResult(false, RemoteVersion.DontCareRemoteVersion);
        }

        /// <summary>
        /// Awaitable twin of NormalLogin with the same two rounds and the same failure result.
        /// </summary>
        private async Task<LoginResult> NormalLoginAsync(LoginAlgorithm login_algorithm, string name, string password)
        {
            LoginRequest login_req = new LoginRequest(null, login_algorithm);
            ByteArrayResult chal_receiv = await m_socket_client.SendObjectAsync(login_req, false) as ByteArrayResult;

            if (chal_receiv != null)
            {
                login_req.Phase = 1;
                login_req.Response = Authentication.GenerateResponse(name, password, chal_receiv.Value, AuthenticationType.SHA1);

                LoginResult login_status = await m_socket_client.SendObjectAsync(login_req, false) as LoginResult;
                if (login_status != null)
                    return login_status;
            }

            return new LoginResult(false, RemoteVersion.DontCareRemoteVersion);
        }

        /// <summary>
        /// Single round trip: name and password travel in the request itself, and the reply must
        /// already be a LoginResult.
        /// </summary>
        private LoginResult SimplifiedLogin(string name, string password)
        {
            SimplifiedLoginRequest login_req = new SimplifiedLoginRequest(null, name, password);
            LoginResult login_status = m_socket_client.SendObject(login_req, false) as LoginResult;

            if (login_status != null)
                return login_status;

            return new LoginResult(false, RemoteVersion.DontCareRemoteVersion);
        }

        private async Task<LoginResult> SimplifiedLoginAsync(string name, string password)
        {
            SimplifiedLoginRequest login_req = new SimplifiedLoginRequest(null, name, password);
            LoginResult login_status = await m_socket_client.SendObjectAsync(login_req, false) as LoginResult;

            if (login_status != null)
                return login_status;

            return new LoginResult(false, RemoteVersion.DontCareRemoteVersion);
        }

        /// <summary>
        /// Only LoginAlgorithm.Simplified takes the one-step path; every other value goes through
        /// the challenge exchange.
        /// </summary>
        public LoginResult Login(LoginAlgorithm login_algorithm, string name, string password)
        {
            if (login_algorithm == LoginAlgorithm.Simplified)
                return SimplifiedLogin(name, password);

            return NormalLogin(login_algorithm, name, password);
        }

        public async Task<LoginResult> LoginAsync(LoginAlgorithm login_algorithm, string name, string password)
        {
            if (login_algorithm == LoginAlgorithm.Simplified)
                return await SimplifiedLoginAsync(name, password);

            return await NormalLoginAsync(login_algorithm, name, password);
        }

        #region IAlvoTixDeviceConfiguration Members

        /// <summary>
        /// This interface overload takes raw response and challenge bytes and always reports
        /// failure, so logins from this class go through the name and password overloads.
        /// </summary>
        LoginResult IAlvoTixDeviceConfiguration.Login(LoginAlgorithm login_algorithm, byte[] response, byte[] challenge)
        {
            return new LoginResult(false, RemoteVersion.DontCareRemoteVersion);
        }

        /// <summary>
		/// Licensing information.
		/// </summary>
		public LicenseInfo LicensingInfo
		{
			get
			{
				// The request carries the version negotiated for this connection.
				GetLicenseInfoRequest info_req = new GetLicenseInfoRequest(m_socket_client.ConnectedVersion);
				LicenseInfoResult rtc_result = m_socket_client.SendObject(info_req, false) as LicenseInfoResult;

				if (rtc_result != null)
					return rtc_result.Value;

				return new LicenseInfo();
			}
		}
    
		/// <summary>
		/// Current RTC (real time clock) timestamp (UTC).
		/// </summary>
		public DateTime RTC 
		{
			get
			{
				// For reading, DateTime.MinValue only fills the time slot. A missing or
				// wrong-typed reply also yields DateTime.MinValue.
				RTCRequest rtc_req = new RTCRequest(RTCCommand.GetTime, DateTime.MinValue, m_socket_client.ConnectedVersion);
				DateTimeResult rtc_result = m_socket_client.SendObject(rtc_req, false) as DateTimeResult;

				if (rtc_result != null)
					return (DateTime)rtc_result.Value;
				else
					return DateTime.MinValue;
			}
			set
			{
				RTCRequest rtc_req = new RTCRequest(RTCCommand.SetTime, value, m_socket_client.ConnectedVersion);
				// Sent with true as the second argument, unlike the reads, and no reply is
				// inspected.
				m_socket_client.SendObject(rtc_req, true);
			}
		}

		/// <summary>
		/// Information about the running project.
		/// </summary>
		public ProjectProperties Properties
		{
			get
			{
				ProjectPropertiesRequest req = new ProjectPropertiesRequest(null);
				ProjectPropertiesResult res = m_socket_client.SendObject(req, false) as ProjectPropertiesResult;
				if (res != null)
					return res.Value;

				return new ProjectProperties();
			}
		}

		/// <summary>
		/// Full startup of the AlvoTix.
		/// </summary>
		/// <param name="load_settings_from_disk">Passed to the runtime with the run request.</param>
		/// <param name="run_mode">Requested run mode of the runtime.</param>
		/// <returns>Type of each error occured during project start.</returns>
		public RunStartError[] Run(bool load_settings_from_disk, DeviceRunMode run_mode)
		{
			ProgramRunRequest run_req = new ProgramRunRequest((IAlvoTixDeviceConfiguration)null, load_settings_from_disk, run_mode);
			// Expects a RunStartErrorResult and returns its list of errors raised during project
			// start.
			return (m_socket_client.SendObject(run_req, false) as RunStartErrorResult).Errors;
		}

		/// <summary>
		/// Stop runtime.
		/// </summary>
		public void Stop(AlvoTixEngineStoppedDelegate device_stopped, bool save_data)
		{
			ProgramStopRequest stop_req = new ProgramStopRequest(null);
			// Only a stop request is sent, and its reply is not examined.
			m_socket_client.SendObject(stop_req, false);
		}
    
		/// <summary>
		/// Current run mode.
		/// </summary>
		public DeviceRunMode RunMode
		{
			get
			{
				RunModeRequest run_req = new RunModeRequest(null);
				// The run mode arrives as an Int32 and is cast to DeviceRunMode. No reply gives
				// Stopped.
				Int32Result num_result = m_socket_client.SendObject(run_req, false) as Int32Result;
				if (num_result != null)
					return (DeviceRunMode)num_result.Value;

				return DeviceRunMode.Stopped;
			}
		}

        public FileManagerCommandResult ExecuteFileManagerCommand(FileManagerCommand command, CancelFileTransferDelegate cancel_file_transfer)
		{
            // Only the command and the cancel callback are supplied; the other constructor
            // arguments are null on this side.
            FileManagerCommandRequest request = new FileManagerCommandRequest(null, null, cancel_file_transfer, null, command);
			object response = m_socket_client.SendObject(request, false);

            FileManagerCommandResponse res_response = response as FileManagerCommandResponse;
            if (res_response != null)
                return res_response.Value;

            // A result of type None stands for a missing or unexpected reply.
            return new FileManagerCommandResult(FileManagerCommandType.None);
		}

        /// <summary>
        /// Sends HW priority update list.
        /// </summary>
        public void SetHwPriorityUpdate(Guid[] variableGuids, TimeSpan priorityUpdatePeriod)
        {
            HwPriorityUpdateRequest request = new HwPriorityUpdateRequest(null, variableGuids, priorityUpdatePeriod);
            // Sent like the RTC setter, with true and without reading a reply.
            m_socket_client.SendObject(request, true);
        }
        #endregion
    }
}
