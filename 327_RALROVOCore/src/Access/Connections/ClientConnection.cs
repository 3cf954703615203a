/*
 * Tracks one connected client on the server side: its id, principal, comment, extra key-value
 * information, connection and expiry times, and its open file transfer sessions. The sessions are
 * kept in a dictionary keyed by each session's Properties.Id. Every create, look-up, delete and
 * listing locks that dictionary, so calls from several threads are serialized.
 * SpecificInformationDictionary is a small string-keyed bag whose indexer returns null for an
 * absent key instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace RALROVO.Core.Access.Connections
{
	[Obsolete("Jedeme na credentials")]
  public abstract class ClientConnection
  {
    /// <summary>
    /// A new connection expires 30 minutes after construction unless ExpirationTime is changed.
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
    /// Keyed by FileTransferSession.Properties.Id and accessed only while holding a lock on this
    /// dictionary itself.
    /// </summary>
    private Dictionary<Guid, RALROVO.Core.Persistence.Remote.Server.FileTransferSession> m_FileTransferSessions;

    #region Properties

    /// <summary>
    /// Date when the connection shoud/will expire.
    /// </summary>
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

    #endregion // Properties

    #region Constructor

    public ClientConnection(string connectionId, IPrincipal principal, string connectionComment, SpecificInformationDictionary clientSpecificInformation)
    {
      m_ConnectionId = connectionId;
      m_Principal = principal;
      m_ConnectionComment = connectionComment;
      m_SpecificInformation = clientSpecificInformation;

      m_FileTransferSessions = new Dictionary<Guid, RALROVO.Core.Persistence.Remote.Server.FileTransferSession>();

      // The two times come from separate UtcNow reads, so ExpirationTime equals ConnectedSince
      // plus 30 minutes, give or take a few ticks.
      m_ExpirationDate = DateTime.UtcNow + InitialConnectionTimeSpanAfterExpiration;
      m_ConnectedSince = DateTime.UtcNow;

    }

    #endregion // Constructor

    public RALROVO.Core.Persistence.Remote.Server.FileTransferSession CreateFileTransferSession(RALROVO.Core.Persistence.Remote.Server.FileTransferSessionType type, RALROVO.Core.Persistence.Storage.DataId id, RALROVO.Core.Persistence.Storage.Metadata metadata)
    {
      RALROVO.Core.Persistence.Remote.Server.FileTransferSession fileTransferSession = new RALROVO.Core.Persistence.Remote.Server.FileTransferSession(type, id, metadata);

      // Dictionary.Add throws ArgumentException if a session with the same Id is already
      // registered, and the existing session stays in place.
      lock (m_FileTransferSessions)
        m_FileTransferSessions.Add(fileTransferSession.Properties.Id, fileTransferSession);

      return fileTransferSession;
    }

    public void DeleteFileTransferSession(Guid sessionId)
    {
      lock (m_FileTransferSessions)
      {
        RALROVO.Core.Persistence.Remote.Server.FileTransferSession fileTransferSession;

        // An unknown id is ignored. A session that is found is disposed and then removed, both
        // under the lock, so no other caller can fetch it in between.
        if (m_FileTransferSessions.TryGetValue(sessionId, out fileTransferSession) == true)
        {
          fileTransferSession.Dispose();
          m_FileTransferSessions.Remove(sessionId);
        }
      }
    }

    public RALROVO.Core.Persistence.Remote.Server.FileTransferSession GetFileTransferSession(Guid sessionId)
    {
      lock (m_FileTransferSessions)
      {
        RALROVO.Core.Persistence.Remote.Server.FileTransferSession fileTransferSession;

        // Returns null instead of throwing when no session has that id.
        if (m_FileTransferSessions.TryGetValue(sessionId, out fileTransferSession) == true)
          return fileTransferSession;
      }

      return null;
    }

    public IList<Persistence.Remote.Server.FileTransferSessionInfo> CreateInformationAboutFileTransfers()
    {
      List<Persistence.Remote.Server.FileTransferSessionInfo> listInformation = new List<Persistence.Remote.Server.FileTransferSessionInfo>();

      // Builds the list under the lock, so it is a snapshot that does not change when sessions are
      // added or removed later.
      lock (m_FileTransferSessions)
      {
        foreach (KeyValuePair<Guid, RALROVO.Core.Persistence.Remote.Server.FileTransferSession> keyValuePair in m_FileTransferSessions)
        {
          listInformation.Add(new Persistence.Remote.Server.FileTransferSessionInfo(keyValuePair.Value));
        }
      }

      return listInformation;
    }
  }



  public class SpecificInformationDictionary
  {
    #region Constructor

    public SpecificInformationDictionary()
    {
      m_Dictionary = new Dictionary<string, object>();
    }

    #endregion // Constructor

    #region Public methods

    /// <summary>
    /// Overwrites any value already stored under the key; a null key makes the dictionary throw
    /// ArgumentNullException.
    /// </summary>
    public void SetItem(string key, object value)
    {
      m_Dictionary[key] = value;
    }
    
    #endregion // Public methods

    #region Privatefields

    Dictionary<string, object> m_Dictionary;

    #endregion // Private fields

    #region Indexer

    public object this[string key]
    {
      get
      {
        object value = null;
        // TryGetValue leaves value null when the key is missing, so a stored null and an absent
        // key look the same to the caller.
        m_Dictionary.TryGetValue(key, out value);
        return value;
      }
    }

    #endregion // Indexer
  }
}
