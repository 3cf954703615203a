using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using RALROVO.Core.Persistence.Remote.Server;
using RALROVO.Core.Persistence.Storage;

namespace RALROVO.Core.Access.Connections
{
    /// <summary>
    /// Informations about client connected to the session.
    /// </summary>
    [Obsolete("Jedeme na credentials")]
    public abstract class ClientConnection
    {
        #region Statics

        /// <summary>
        /// Time to expire: Initial value is highier than any other call from user. It is made becouse of server initialization and system start. After starting the system for the first time, user must load settings, which take a longer time.
        /// </summary>
        internal static readonly TimeSpan InitialConnectionTimeSpanAfterExpiration =  TimeSpan.FromMinutes(30);

        /// <summary>
        /// Time to expire after each call of the client.
        /// </summary>
        internal static readonly TimeSpan CallTimeSpanExpiration =  TimeSpan.FromMinutes(10);
        #endregion


        #region Constructors
        /// <summary>
        /// Contructor with all necessary informations about user.
        /// </summary>
        public ClientConnection(string connectionId, IPrincipal principal, string connectionComment, SpecificInformationDictionary clientSpecificInformation)
        {
            m_ConnectionId = connectionId;
            m_Principal = principal;
            m_ConnectionComment = connectionComment;
            m_SpecificInformation = clientSpecificInformation;
            m_FileTransferSessions = new Dictionary<Guid, FileTransferSession>();
            // A fresh connection lives 30 minutes. After that, each successful lookup through
            // ConnectedClients.FindClientConnection moves expiry to 10 minutes after that lookup.
            m_ExpirationDate = DateTime.UtcNow + InitialConnectionTimeSpanAfterExpiration;
            m_ConnectedSince = DateTime.UtcNow;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets expiration date.
        /// </summary>
        public DateTime ExpirationTime
        {
            get
            {
                return m_ExpirationDate;
            }
            // ConnectedClients writes this while holding its own lock. No lock is taken here.
            set
            {
                m_ExpirationDate = value;
            }
        }

        private DateTime m_ExpirationDate;

        /// <summary>
        /// Gets date, when the connection was established.
        /// </summary>
        public DateTime ConnectedSince
        {
            get
            {
                return m_ConnectedSince;
            }
        }
        private DateTime m_ConnectedSince;

        /// <summary>
        /// Gets connection comment.
        /// </summary>
        public string ConnectionComment
        {
            get
            {
                return m_ConnectionComment;
            }
        }

        private string m_ConnectionComment;

        /// <summary>        
        /// Gets client id -> used in higher layer levels.
        /// </summary>
        public string ConnectionId
        {
            get
            {
                return m_ConnectionId;
            }
        }

        private string m_ConnectionId;

        /// <summary>
        /// Gets connection principal.
        /// </summary>
        public IPrincipal ConnectedPrincipal
        {
            get
            {
                return m_Principal;
            }
        }

        private IPrincipal m_Principal;

        protected SpecificInformationDictionary m_SpecificInformation;

        /// <summary>
        /// Gets specific information about client.
        /// </summary>
        public SpecificInformationDictionary SpecificInformation
        {
            get
            {
                return m_SpecificInformation;
            }
        }

        #endregion

        #region Pubilc methods
        /// <summary>
        /// Creates file transfer session and initializes it.
        /// </summary>        
        public FileTransferSession CreateFileTransferSession(FileTransferSessionType type , DataId id, Metadata metadata)
        {
            // The session dictionary is guarded by locking on itself. Add throws if a session with
            // the same Id is already registered.
            FileTransferSession session = new FileTransferSession(type, id, metadata);
            lock (m_FileTransferSessions)
            {
                m_FileTransferSessions.Add(session.Properties.Id, session);
            }
            return session;
        }

        /// <summary>
        /// Deletes file transfer session defined by sessionId from the list of file transfer sessions.
        /// </summary>    
        public void DeleteFileTransferSession(Guid sessionId)
        {
            lock (m_FileTransferSessions)
            {
                FileTransferSession fileTransferSession;
                // The session is disposed before removal while the lock is held. An unknown id is
                // ignored.
                if (m_FileTransferSessions.TryGetValue(sessionId, out fileTransferSession))
                {
                    fileTransferSession.Dispose();
                    m_FileTransferSessions.Remove(sessionId);
                }
            }
        }

        /// <summary>
        /// Gets file transfer session defined by sessionId. Returns null, when session is not exists.
        /// </summary>     
        public FileTransferSession GetFileTransferSession(Guid sessionId)
        {
            // The session is returned outside the lock, so callers use it without synchronization.
            lock (m_FileTransferSessions)
            {
                FileTransferSession session;
                if (m_FileTransferSessions.TryGetValue(sessionId, out session))
                {
                    return session;
                }
            }
            return null;
        }

        public IList<FileTransferSessionInfo> CreateInformationAboutFileTransfers()
        {
            // Builds snapshots under the lock so callers can enumerate them while sessions keep
            // changing.
            List<FileTransferSessionInfo> fileTranferSessionInfos = new List<FileTransferSessionInfo>();
            lock (m_FileTransferSessions)
            {
                foreach (var kvp in m_FileTransferSessions)
                {
                    fileTranferSessionInfos.Add(new FileTransferSessionInfo(kvp.Value));
                }
            }
            return fileTranferSessionInfos;
        }
        #endregion

        #region Privates
        private Dictionary<Guid, FileTransferSession> m_FileTransferSessions;
        #endregion
    }
}
