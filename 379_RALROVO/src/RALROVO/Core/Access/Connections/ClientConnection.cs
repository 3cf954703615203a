namespace RALROVO.Core.Access.Connections
{
    using System;
    using System.Collections.Generic;
    using System.Security.Principal;
    using Persistence.Remote.Server;
    using Persistence.Storage;

    /// <summary>
    /// Represents a connection of a particular client to the service (created automatically by the service at the service side)
    /// </summary>
    [Obsolete("Jedeme na credentials")]
    public abstract class ClientConnection 
    {
        /// <summary>
        /// A new connection lives 30 minutes before its first prolongation. After that, each lookup
        /// extends it to 10 minutes from the time of the lookup.
        /// </summary>
        internal static readonly TimeSpan InitialConnectionTimeSpanAfterExpiration = TimeSpan.FromMinutes(30);
        internal static readonly TimeSpan CallTimeSpanExpiration = TimeSpan.FromMinutes(10);


        private string m_ConnectionComment;
        private DateTime m_ExpirationDate;
        private DateTime m_ConnectedSince;
        protected SpecificInformationDictionary m_SpecificInformation;
        private IPrincipal m_Principal;
        private string m_ConnectionId;


        /// <summary>
        /// File transfer sessions are kept in the client (logged in the session context)
        /// </summary>
        private Dictionary<Guid, FileTransferSession> m_FileTransferSessions;

        public DateTime ExpirationTime
        {
            get { return m_ExpirationDate; }
            set { m_ExpirationDate = value; }
        }

        public DateTime ConnectedSince
        {
            get { return m_ConnectedSince; }
        }

        public string ConnectionComment
        {
            get { return m_ConnectionComment; }
        }

        public string ConnectionId
        {
            get { return m_ConnectionId; }
        }

        public IPrincipal ConnectedPrincipal
        {
            get { return m_Principal; }
        }

        public SpecificInformationDictionary SpecificInformation
        {
            get { return m_SpecificInformation; }
        }


        public ClientConnection(string connectionId, IPrincipal principal, string connectionComment, SpecificInformationDictionary clientSpecificInformation)
        {
            m_ConnectionId = connectionId;
            m_Principal = principal;
            m_ConnectionComment = connectionComment;
            m_SpecificInformation = clientSpecificInformation;
            m_FileTransferSessions = new Dictionary<Guid, FileTransferSession>();
            // Both times are UTC. An expiration time at or before now counts as expired.
            m_ExpirationDate = DateTime.UtcNow + InitialConnectionTimeSpanAfterExpiration;  // Expiration time - first update
            m_ConnectedSince = DateTime.UtcNow;    // Current time - expiration time is to be moved when the session is "touched" from the cs
        }

        /// <summary>
        /// Create file transfer session
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="metadata"></param>
        /// <returns></returns>
        public FileTransferSession CreateFileTransferSession(FileTransferSessionType type, DataId id, Metadata metadata)
        {
            FileTransferSession session = new FileTransferSession(type, id, metadata);
            lock (this.m_FileTransferSessions)
            {
                // Dictionary.Add throws ArgumentException if a session with the same Id is already
                // registered.
                this.m_FileTransferSessions.Add(session.Properties.Id, session);
            }
            return session;
        }

        /// <summary>
        /// Delete/dispose the specific file transfer sessions
        /// </summary>
        /// <param name="sessionId"></param>
        public void DeleteFileTransferSession(Guid sessionId)
        {
            lock (this.m_FileTransferSessions)
            {
                FileTransferSession session;
                if (this.m_FileTransferSessions.TryGetValue(sessionId, out session))
                {
                    // The session is disposed before it is removed. An unknown id does nothing.
                    session.Dispose();
                    this.m_FileTransferSessions.Remove(sessionId);
                }
            }
        }

        /// <summary>
        /// Get the session of the specified id
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public FileTransferSession GetFileTransferSession(Guid sessionId)
        {
            lock (this.m_FileTransferSessions)
            {
                FileTransferSession session;
                if (this.m_FileTransferSessions.TryGetValue(sessionId, out session))
                {
                    return session;
                }
            }
            return null;
        }

        public IList<FileTransferSessionInfo> CreateInformationAboutFileTransfers()
        {
            // The session info objects are built as a snapshot while the lock is held, so callers
            // never enumerate the live dictionary.
            List<FileTransferSessionInfo> temp = new List<FileTransferSessionInfo>();
            lock (m_FileTransferSessions)
            {
                foreach (var item in m_FileTransferSessions)
                {
                    temp.Add(new FileTransferSessionInfo(item.Value));
                }
            }

            return temp;
        }
    }
}
