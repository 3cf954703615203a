/*
 * Routes the completion of system data transfers to one of four events, chosen by the transfer
 * kind stored in the request's user state. SystemDataUserState wraps the caller's own state
 * together with that kind and an extra string parameter. ReactOnTransferCompleted overrides the
 * base manager, reads the kind, and calls the matching Launch method, which raises its event with
 * the transfer id and result. The two event argument classes add a downloaded configuration or
 * untyped data to the shared error, cancel, user state and transfer id values.
 */
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.Core.RemoteAccess;
using System;
using System.Linq;

namespace RALROVO.AlarmServer.ServerAccess
{
    #region Transfer state

    /// <summary>
    /// The DataType set when a request is made decides which completion event fires later, so it
    /// must be one of the four kinds handled in ReactOnTransferCompleted for the result to be
    /// routed.
    /// </summary>
    internal class SystemDataUserState : TransferUserStateWrapper
    {

        #region Public member variables

        public SystemDataType DataType;
        public string AdditionalParameter;

        #endregion

        #region Constructors

        /// <summary>
        /// Hands userState to the base wrapper so the caller's own state stays with the transfer,
        /// while the kind and parameter are kept here as public, writable fields.
        /// </summary>
        public SystemDataUserState(SystemDataType type, string additionalParams, Object userState) : base(userState)
        {
            this.DataType = type;
            this.AdditionalParameter = additionalParams;
        }

        #endregion

    }

    #endregion

    #region Transfer complete event arguments

    /// <summary>
    /// Carries the downloaded server configuration alongside the common completion values.
    /// </summary>
    public class ConfigurationDownloadCompletedEventArgs : DataTransferCompletedEventArgs
    {

        #region Private member variables

        private ServerConfiguration m_Configuration;

        #endregion

        #region Properties

        public ServerConfiguration Configuration { get { return this.m_Configuration; } }        

        #endregion

        #region Public constructors

        public ConfigurationDownloadCompletedEventArgs(Exception error, bool cancelled, object userState, string transferId, ServerConfiguration configuration) : base (error,cancelled,userState, transferId)
        {
            this.m_Configuration = configuration;
        }
        #endregion

    }

    /// <summary>
    /// Data is typed as Object, so receivers must cast it to whatever type the client data download
    /// produced.
    /// </summary>
    public class ClientDataDownloadCompletedEventArgs : DataTransferCompletedEventArgs
    {

        #region Private member variables

        private Object m_Data;

        #endregion

        #region Properties

        public Object Data { get { return this.m_Data; } }

        #endregion

        #region Public constructors

        public ClientDataDownloadCompletedEventArgs(Exception error, bool cancelled, object userState, string transferId, Object data) : base(error, cancelled, userState, transferId)
        {
            this.m_Data = data;
        }

        #endregion

    }

    #endregion

    #region Data Transfer Manager

    /// <summary>
    /// Manage system data transfers from server
    /// </summary>
    internal class AlarmServerDataTransferManager : DataTransferManager
    {

        #region Events

        public event DataTransferResultEventHandler OnConfigurationDownloadCompleted;
        public event DataTransferResultEventHandler OnClientDataDownloadCompleted;
        public event DataTransferResultEventHandler OnClientDataUploadCompleted;
        public event DataTransferResultEventHandler OnConfigurationUploadCompleted;

        #endregion

        #region Public constructors

        public AlarmServerDataTransferManager() : base() { }

        #endregion

        /// <summary>
        /// Returns true whenever the wrapper is a SystemDataUserState whose DataType is one of the
        /// four listed kinds, even if no handler is attached or transferId is null, because each
        /// Launch method's result is ignored. For example, a download-configuration transfer with
        /// no subscriber still returns true, while any other wrapper type returns false.
        /// </summary>
        public override bool ReactOnTransferCompleted(DataIdentification dataIdentification, string transferId, DataTransferResult result)
        {
            // We are expecting to have a user state object
            if (dataIdentification.UserStateWrapper != null && dataIdentification.UserStateWrapper is SystemDataUserState)
            {

                // Check the source of the request
                switch (((SystemDataUserState)dataIdentification.UserStateWrapper).DataType)
                {

                    case SystemDataType.DownloadConfiguration:
                        LaunchConfigurationDownloadCompleted(transferId, result);
                        return true;

                    case SystemDataType.DownloadClientData:
                        LaunchClientDataDownloadCompleted(transferId, result);
                        return true;

                    case SystemDataType.UploadClientData:
                        LaunchClientDataUploadCompleted(transferId, result);
                        return true;

                    case SystemDataType.UploadConfiguration:
                        LaunchConfigurationUploadCompleted(transferId, result);
                        return true;

                }
            }

            // Reached for a missing wrapper, a wrapper of another type, or a DataType value not
            // listed above.
            return false;
        }

        #region Private methods

        /// <summary>
        /// Raises the event only when a handler is attached and transferId is not null, and returns
        /// whether it did; handlers run synchronously on the thread that reported the completion.
        /// </summary>
        private bool LaunchConfigurationDownloadCompleted(string transferId, DataTransferResult result)
        {
            // Check if it has a delegate set
            if (this.OnConfigurationDownloadCompleted != null && transferId != null)
            {
                // Fire the data transfer complete event
                OnConfigurationDownloadCompleted(transferId, result);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as the configuration download: no event, and false, when there is no
        /// subscriber or no transfer id.
        /// </summary>
        private bool LaunchClientDataDownloadCompleted(string transferId, DataTransferResult result)
        {
            // Check if it has a delegate set
            if (this.OnClientDataDownloadCompleted != null && transferId != null)
            {
                // Fire the data transfer complete event
                OnClientDataDownloadCompleted(transferId, result);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule for finished client data uploads; the result object is passed on to handlers
        /// without being checked.
        /// </summary>
        private bool LaunchClientDataUploadCompleted(string transferId, DataTransferResult result)
        {
            // Check if it has a delegate set
            if (this.OnClientDataUploadCompleted != null && transferId != null)
            {
                // Fire the data transfer complete event
                OnClientDataUploadCompleted(transferId, result);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule for finished configuration uploads, the last of the four kinds
        /// ReactOnTransferCompleted dispatches.
        /// </summary>
        private bool LaunchConfigurationUploadCompleted(string transferId, DataTransferResult result)
        {
            // Check if it has a delegate set
            if (this.OnConfigurationUploadCompleted != null && transferId != null)
            {
                // Fire the data transfer complete event
                OnConfigurationUploadCompleted(transferId, result);

                return true;
            }

            return false;
        }         

        #endregion

    }

    #endregion

}
