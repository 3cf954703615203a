using System;
using System.Collections.Generic;
using RALROVO.Core.Extensibility;
using System.Security.Principal;
using RALROVO.Core.Persistence.Remote.Server;
using RALROVO.Core.Persistence.Storage;

namespace RALROVO.Core.Access.Connections
{
    /// <summary>
    /// Represents one client connection.
    /// </summary>
    [Obsolete("Jedeme na credentials")]
    public abstract class ClientConnection
    {
        #region Static
        /// <summary>
        /// A new connection expires this long after it is created, measured in UTC.
        /// </summary>
        internal static readonly TimeSpan InitialConnectionTimeSpanAfterExpiration = TimeSpan.FromMinutes(30);
        internal static readonly TimeSpan CallTimeSpanExpiration = TimeSpan.FromMinutes(10);
        #endregion

        #region fields
        /// <summary>
        /// Comment.
        /// </summary>
        private String m_ConnectionComment;
        /// <summary>
        /// ExpireDateTime.
        /// </summary>
        private DateTime m_ExpirationDate;

        /// <summary>
        /// Time of constructor call.
        /// </summary>
        private DateTime m_ConnectedSince;

        /// <summary>
        /// Client specific information.
        /// </summary>
        protected SpecificInformationDictionary m_SpecificInformation;
        /// <summary>
        /// Principal.
        /// </summary>
        private IPrincipal m_Principal;
        /// <summary>
        /// ConnectionId.
        /// </summary>
        private String m_ConnectionId;

        /// <summary>
        /// File transfer sessions by id.
        /// </summary>
        private Dictionary<Guid, FileTransferSession> m_FileTransferSessions;
        #endregion

        /// <summary>
        /// Date and time when connection will expire.
        /// </summary>
        public DateTime ExpirationTime
        {
            get
            {
                return m_ExpirationDate;
            }
            set
            {
                m_ExpirationDate = value;
            }
        }

        /// <summary>
        /// DatTime when connection was opened.
        /// </summary>
        public DateTime ConnectedSince
        {
            get
            {
                return m_ConnectedSince;
            }
        }


        /// <summary>
        /// Comment information.
        /// </summary>
        public String ConnectionComment
        {
            get
            {
                return m_ConnectionComment;
            }
        }

        /// <summary>
        /// Unique connectionId.
        /// </summary>
        public String ConnectionId
        {
            get
            {
                return m_ConnectionId;
            }
        }

        /// <summary>
        /// Principal.
        /// </summary>
        public IPrincipal ConnectedPrincipal
        {
            get
            {
                return m_Principal;
            }
        }

        /// <summary>
        /// Client specific information.
        /// </summary>
        public SpecificInformationDictionary SpecificInformation
        {
            get
            {
                return m_SpecificInformation;
            }
        }

        /// <summary>
        /// Create connection
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="principal">Identity object.</param>
        /// <param name="clientSpecificInformation">null možný</param>
        public ClientConnection(String connectionId, IPrincipal principal, String connectionComment, SpecificInformationDictionary clientSpecificInformation)
        {
            m_ConnectionId = connectionId;
            m_Principal = principal;
            m_ConnectionComment = connectionComment;
            m_SpecificInformation = clientSpecificInformation;
            // Each connection owns its sessions; deleting one through this connection disposes it.
            m_FileTransferSessions = new Dictionary<Guid, FileTransferSession>();

            // Both timestamps use UtcNow, so comparisons against ExpirationTime must use UTC too.
            m_ExpirationDate = DateTime.UtcNow + InitialConnectionTimeSpanAfterExpiration;
            m_ConnectedSince = DateTime.UtcNow;
        }



        #region FileTransfer
        /// <summary>
        /// Create file transfer session and register it in this connection.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="metadata"></param>
        /// <returns></returns>
        public FileTransferSession CreateFileTransferSession(FileTransferSessionType type, DataId id, Metadata metadata)
        {
            FileTransferSession result = new FileTransferSession(type,id, metadata);
            lock (m_FileTransferSessions)
            {
                // Dictionary.Add throws on a duplicate session id, and the new session is then not
                // registered.
                m_FileTransferSessions.Add(result.Properties.Id, result);
            }
            return result;
        }
       

        /// <summary>
        /// Delete file transfer session
        /// </summary>
        /// <param name="sessionId"></param>
        public void DeleteFileTransferSession(Guid sessionId)
        {
            lock (m_FileTransferSessions)
            {
                FileTransferSession session;
                if (m_FileTransferSessions.TryGetValue(sessionId, out session))
                {
                    // The session is disposed before removal while the lock is still held, so no
                    // other call can return it half-disposed.
                    session.Dispose();
                    m_FileTransferSessions.Remove(sessionId);
                }
            }
        }

        /// <summary>
        /// Return file transfer session or null 
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public FileTransferSession GetFileTransferSession(Guid sessionId)
        {
            lock (m_FileTransferSessions)
            {
                FileTransferSession session;
                if (m_FileTransferSessions.TryGetValue(sessionId, out session))
                {
                    return session;
                }
                return null;
            }
        }


        /// <summary>
        /// Create list of information about file transfers.
        /// </summary>
        /// <returns></returns>
        public IList<FileTransferSessionInfo> CreateInformationAboutFileTransfers()
        {
            List<FileTransferSessionInfo> result = new List<FileTransferSessionInfo>();
            lock (m_FileTransferSessions)
            {
                // The snapshot is taken under the lock so the list reflects one consistent moment.
                foreach (KeyValuePair<Guid, FileTransferSession> item in m_FileTransferSessions)
                {
                    result.Add(new FileTransferSessionInfo(item.Value));

                }
            }
            return result;
        }

        #endregion
    }

    /// <summary>
    /// Represents collection of specific informations, collected on the server from transferRequest parameter.
    /// </summary>
    public class SpecificInformationDictionary
    {
        private Dictionary<String, Object> m_Dictionary;

        public SpecificInformationDictionary()
        {
            m_Dictionary = new Dictionary<String, Object>();
        }

        public void SetItem(string key, object value)
        {
            // The indexer overwrites an existing key instead of throwing.
            m_Dictionary[key] = value;
        }

        public object this[string key]
        {
            get
            {
                // A missing key yields null, so a stored null and an absent key look the same.
                Object result = null;
                m_Dictionary.TryGetValue(key, out result);
                return result;
            }
        }
    }
}
