/*
 * Wraps a service channel of type T so callers can log in and move persistent data to and from a
 * server, either blocking or on the thread pool. Each public transfer first calls
 * CheckChannelAndLogin, which builds the channel and logs in under a lock on first use.
 * Communication and authorization errors come back as returned exceptions and go through
 * ThrowIfNeeded, which logs out, closes and forgets the channel so the next call reconnects. Data
 * moves in chunks inside a server-side session that is cancelled on failure. Begin methods
 * register a DataTransferAsyncResult and run the synchronous path on a pool thread with progress
 * reporting; the matching End method waits, unregisters the result and rethrows any stored
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Persistence.Remote.Server;

namespace RALROVO.Core.Access.Client
{
  /// <summary>
  /// Abstract base for clients whose contract offers both login and chunked data transfer; derived
  /// classes reach the shared channel through m_Server or CheckChannelAndLogin.
  /// </summary>
  [Obsolete("Zacneme pouzivat pouze HTTP-SOAP (RPC) a HTTP-REST (prenosy dat)")]
  public abstract class GenericServerClient<T> : IDisposable
    where T: class, ILogin, IDataTransfer
  {
    /// <summary>
    /// Null until a channel is created and again after cleanup; a non-null value lets
    /// CheckChannelAndLogin reuse the channel without logging in again.
    /// </summary>
    protected T m_Server;
    private ServerIdentity m_ServerIdentity;
    /// <summary>
    /// Guards creation and teardown of m_Server; C# locks are reentrant, so ThrowIfNeeded can take
    /// it again while CheckChannelAndLogin already holds it.
    /// </summary>
    private readonly object m_ChannelManipulationLock = new Object();
    /// <summary>
    /// Used as a set of outstanding asynchronous results whose values are always null, guarded by
    /// locking the dictionary itself rather than the channel lock.
    /// </summary>
    private readonly Dictionary<RemoteActionAsyncResult, Object> m_PendingAsyncOperations;

    public GenericServerClient(ServerIdentity serverIdentity)
    {
      m_Server = null;
      m_ServerIdentity = serverIdentity;
      m_PendingAsyncOperations = new Dictionary<RemoteActionAsyncResult, object>();
    }

    protected T CheckChannelAndLogin()
    {
      lock (m_ChannelManipulationLock)
      {
        if (m_Server == null)
        {
          Binding binding = null;
          if (m_ServerIdentity.Uri != null)
          {
            if (m_ServerIdentity.Uri.StartsWith("http")) binding = new BasicHttpBinding(m_ServerIdentity.Uri.StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            if (m_ServerIdentity.Uri.StartsWith("net.tcp")) binding = new NetTcpBinding();
          }
          if (binding is NetTcpBinding) (binding as NetTcpBinding).Security.Mode = SecurityMode.None;
          m_Server = ChannelFactory<T>.CreateChannel(binding, new EndpointAddress(m_ServerIdentity.Uri));


          // FaultException<T> derives from CommunicationException, so the credential fault must be
          // caught first; its Detail is thrown instead of the wrapper, and routing through
          // ThrowIfNeeded discards the half-made channel so the next call tries a fresh login.
          Exception toThrow = null;
          try
          {
            m_Server.Login(m_ServerIdentity.Name, m_ServerIdentity.Password.Text);

          }
          catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex) { toThrow = ex.Detail; }
          catch (CommunicationException ex) { toThrow = ex; }
          ThrowIfNeeded(toThrow);
        }        
        return m_Server;
      }
    }

    /// <summary>
    /// Caller must hold m_ChannelManipulationLock; Logout and Close failures are swallowed so
    /// teardown always ends with m_Server null.
    /// </summary>
    protected void CleanUpServerUnlocked()
    {
      if (m_Server != null)
      {
        try { m_Server.Logout(); } catch { /* omit any problem */ }
        try { (m_Server as ICommunicationObject).Close(); } catch { /* omit any problem */ }
        m_Server = null;
      }
    }

    /// <summary>
    /// Dictionary.Add throws if the same result is registered twice; each Begin method creates a
    /// fresh result, giving one entry per operation.
    /// </summary>
    protected void AddAsyncOperation(RemoteActionAsyncResult asyncResult)
    {
      lock (this.m_PendingAsyncOperations)
      {
        m_PendingAsyncOperations.Add(asyncResult, null);
      }
    }

    /// <summary>
    /// Blocks until the worker signals completion, then unregisters the result and closes its wait
    /// handle, so this is the last use of that handle; an exception stored by the worker is
    /// rethrown on the caller's thread.
    /// </summary>
    protected void WaitRemoveAndThrowOnAsyncOperation(RemoteActionAsyncResult asyncResult)
    {
      asyncResult.AsyncWaitHandle.WaitOne();
      lock (this.m_PendingAsyncOperations)
      {
        if (m_PendingAsyncOperations.ContainsKey(asyncResult))
          m_PendingAsyncOperations.Remove(asyncResult);
      }

      asyncResult.AsyncWaitHandle.Close();

      if (asyncResult.ThrownException != null)
        throw asyncResult.ThrownException;
    }    

    /// <summary>
    /// Only sets a flag on the result; the transfer loops report progress to that same result after
    /// each chunk, which is where a running operation can act on it.
    /// </summary>
    public void CancelAsyncOperation(IAsyncResult ar)
    {
      RemoteActionAsyncResult remoteAr = ar as RemoteActionAsyncResult;
      remoteAr.Cancelled = true;
    }

    

    ~GenericServerClient()
    {
      Dispose(false);      
    }

    public void Close()
    {
      Dispose(true);
    }

    /// <summary>
    /// Null is a no-op; otherwise the channel is torn down before throwing, so a failed transfer or
    /// login forces a fresh connection and login next time.
    /// </summary>
    protected void ThrowIfNeeded(Exception toThrow)
    {
      if (toThrow != null)
      {
        lock (m_ChannelManipulationLock)
        {
          CleanUpServerUnlocked();
          throw toThrow;
        }
      }
    }

    #region IDisposable Members

    void IDisposable.Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// With disposing false, as from the finalizer, nothing is touched; otherwise the channel is
    /// logged out and closed under the channel lock and finalization is suppressed.
    /// </summary>
    private void Dispose(Boolean disposing)
    {
      if (disposing)
      {
        lock (m_ChannelManipulationLock)
        {
          GC.SuppressFinalize(this);
          CleanUpServerUnlocked();
        }
      }
    }

    #endregion
    #region Data transfer
    #region Chunking

    /// <summary>
    /// Turns a byte position into a percentage, e.g. 512 of 2048 gives 25.0; a zero length reports
    /// 0 instead of computing 0/0 as NaN. Synchronous calls pass null and skip reporting.
    /// </summary>
    private void LaunchProgressCallbackAndThrowIfActionIsCancelled(RemoteActionAsyncResult ar, long position, long len)
    {
      if (ar != null)
      {
        double percentDone;
        if (len != 0)
          percentDone = (100.0 * position) / len;
        else
          percentDone = 0.0;

        ar.LaunchProgressCallbackAndThrowIfActionIsCancelled(percentDone);
      }
    }


    /// <summary>
    /// Returns, rather than throws, authorization faults (unwrapped to their Detail) and
    /// communication errors, after trying to cancel the server session; any other exception cancels
    /// the session and propagates. Chunks are appended to a memory stream until the server flags
    /// the last one, and once the session exists its metadata is kept even if the download fails
    /// partway.
    /// </summary>
    private Exception DownloadPersistentData(IDataTransfer server, DataId id, out Metadata metadata, out Content content, RemoteActionAsyncResult asyncResult)
    {
      metadata = Metadata.Empty;
      content = Content.Empty;
      Exception ret = null;

      FileDownloadInfo download = FileDownloadInfo.Empty;
      try
      {
        download = server.CreateDownloadSession(id);
        metadata = download.Metadata;
        LaunchProgressCallbackAndThrowIfActionIsCancelled(asyncResult, 0, download.FileLength);
        using (MemoryStream ms = new MemoryStream())
        {
          bool last = false;
          while (!last)
          {
            byte[] read = server.DownloadChunk(download.SessionId, out last);
            LaunchProgressCallbackAndThrowIfActionIsCancelled(asyncResult, ms.Position, download.FileLength);
            if (read == null) throw new ArgumentNullException("No data downloaded.");
            ms.Write(read, 0, read.Length);
          }

          content = new Content(ms.ToArray());
          metadata = download.Metadata;
          LaunchProgressCallbackAndThrowIfActionIsCancelled(asyncResult, ms.Position, download.FileLength);
        }




      }
      catch (FaultException<UnauthorizedAccessException> ex) { ret = ex.Detail; }
      catch (CommunicationException ex) { ret = ex; }
      catch (Exception ex) { server.CancelDataTransfer(download.SessionId); throw ex; }
      // Cancelling is best effort: a second communication failure here is ignored so the original
      // error is the one returned.
      if (ret != null)
        try { server.CancelDataTransfer(download.SessionId); } catch (CommunicationException) { }

      return ret;
    }

    /// <summary>
    /// Sends content in chunks of the size the server chose, flagging the final one: 2500 bytes
    /// with chunkSize 1000 go as 1000, 1000 and 500, only the last flagged true. Null or empty
    /// content still sends one empty chunk flagged last. Session creation sits outside the try, so
    /// its failures propagate with no cancel; other errors are handled as in the download.
    /// </summary>
    private Exception UploadPersistentData(IDataTransfer server, DataId id, Metadata metadata, Content content, RemoteActionAsyncResult asyncResult)
    {
      int chunkSize;
      long fileLen = content.Data != null ? content.Data.Length : 0;
      Exception ret = null;

      Guid sessionId = server.CreateUploadSession(id, metadata, out chunkSize);
      try
      {
        LaunchProgressCallbackAndThrowIfActionIsCancelled(asyncResult, 0, fileLen);
        if (content.Data == null || content.Data.Length == 0)
        {
          server.UploadChunk(sessionId, new byte[0], true);
        }
        else
        {
          int full = content.Data.Length;
          int done = 0;
          while (done < full)
          {
            int toSend = Math.Min(chunkSize, full - done);
            byte[] send = new byte[toSend];
            for (int n = 0; n < toSend; n++) send[n] = content.Data[done + n];
            done += toSend;
            server.UploadChunk(sessionId, send, done == full);
            LaunchProgressCallbackAndThrowIfActionIsCancelled(asyncResult, done, fileLen);
          }
        }
      }
      catch (FaultException<UnauthorizedAccessException> ex) { ret = ex.Detail; }
      catch (CommunicationException ex) { ret = ex; }
      catch (Exception ex) { server.CancelDataTransfer(sessionId); throw ex; }
      if (ret != null)
        try { server.CancelDataTransfer(sessionId); } catch (CommunicationException) { }

      return ret;
    }
    #endregion

    /// <summary>
    /// Blocking download over the shared channel; a returned error drops the channel and is thrown.
    /// </summary>
    public void DownloadPersistentData(DataId id, out Metadata metadata, out Content content)
    {
      Exception toThrow = DownloadPersistentData(CheckChannelAndLogin(), id, out metadata, out content, null);
      ThrowIfNeeded(toThrow);
    }

    /// <summary>
    /// Carries the request and payload between Begin, the pool worker and End: uploads supply
    /// Metadata and Content up front, downloads have them filled in by the worker.
    /// </summary>
    private class DataTransferAsyncResult : RemoteActionAsyncResult
    {
      private readonly DataId m_DataId;
      private Metadata m_Metadata;
      private Content m_Content;

      public DataId DataId { get { return m_DataId; } }
      public Metadata Metadata { get { return m_Metadata; } set { m_Metadata = value; } }
      public Content Content { get { return m_Content; } set { m_Content = value; } }

      internal DataTransferAsyncResult(DataId id, AsyncActionProgressCallback progressCallback, AsyncCallback callback, Object state)
        : this(id, Metadata.Empty, Content.Empty, progressCallback, callback, state)
      { }

      internal DataTransferAsyncResult(DataId id, Metadata metadata, Content content, AsyncActionProgressCallback progressCallback, AsyncCallback callback, Object state)
        : base(callback, state, progressCallback)
      {
        m_DataId = id;
        m_Metadata = metadata;
        m_Content = content;
      }
    }

    /// <summary>
    /// Returns at once; the transfer runs on a thread-pool thread and the returned object is what
    /// EndDownloadPersistentData expects.
    /// </summary>
    public IAsyncResult BeginDownloadPersistentData(DataId id, AsyncActionProgressCallback progressCallback, AsyncCallback callback, Object state)
    {
      DataTransferAsyncResult ret = new DataTransferAsyncResult(id, progressCallback, callback, state);
      AddAsyncOperation(ret);
      ThreadPool.QueueUserWorkItem(AsyncDownloadPersistentData, ret);
      return ret;
    }

    /// <summary>
    /// Any exception, including one from CheckChannelAndLogin or ThrowIfNeeded, is stored on the
    /// result instead of escaping the pool thread, and CompleteTask sits in finally so completion
    /// is signalled on success and failure alike.
    /// </summary>
    private void AsyncDownloadPersistentData(Object asyncResult)
    {
      DataTransferAsyncResult ar = asyncResult as DataTransferAsyncResult;
      try
      {
        Metadata metadata;
        Content content;
        Exception toThrow = DownloadPersistentData(CheckChannelAndLogin(), ar.DataId, out metadata, out content, ar);
        ThrowIfNeeded(toThrow);
        ar.Metadata = metadata;
        ar.Content = content;
      }
      catch (Exception ex) { ar.ThrownException = ex; }
      finally { ar.CompleteTask(); }
    }


    /// <summary>
    /// The cast means only results from BeginDownloadPersistentData carry the metadata and content
    /// read here.
    /// </summary>
    public void EndDownloadPersistentData(IAsyncResult asyncResult, out Metadata metadata, out Content content)
    {
      DataTransferAsyncResult ar = asyncResult as DataTransferAsyncResult;
      WaitRemoveAndThrowOnAsyncOperation(ar);
      metadata = ar.Metadata;
      content = ar.Content;
    }

    /// <summary>
    /// Reports failure through the out parameter instead of throwing, and returns empty metadata
    /// and content in that case.
    /// </summary>
    public void EndDownloadPersistentData(IAsyncResult asyncResult, out Metadata metadata, out Content content, out Exception exception)
    {
      exception = null;
      try
      {
        EndDownloadPersistentData(asyncResult, out metadata, out content);
      }
      catch (Exception ex)
      {
        exception = ex;
        metadata = Metadata.Empty;
        content = Content.Empty;
      }
    }


    public void UploadPersistentData(DataId id, Metadata metadata, Content content)
    {
      Exception toThrow = UploadPersistentData(CheckChannelAndLogin(), id, metadata, content, null);
      ThrowIfNeeded(toThrow);
    }

    public IAsyncResult BeginUploadPersistentData(DataId id, Metadata metadata, Content content, AsyncActionProgressCallback progressCallback, AsyncCallback callback, Object state)
    {
      DataTransferAsyncResult ret = new DataTransferAsyncResult(id, metadata, content, progressCallback, callback, state);
      AddAsyncOperation(ret);
      ThreadPool.QueueUserWorkItem(AsyncUploadPersistentData, ret);
      return ret;
    }

    /// <summary>
    /// Same pattern as the download worker: errors are stored on the result and completion is
    /// signalled in finally.
    /// </summary>
    private void AsyncUploadPersistentData(Object asyncResult)
    {
      DataTransferAsyncResult ar = asyncResult as DataTransferAsyncResult;
      try
      {
        Exception toThrow = UploadPersistentData(CheckChannelAndLogin(), ar.DataId, ar.Metadata, ar.Content, ar);
        ThrowIfNeeded(toThrow);
      }
      catch (Exception ex) { ar.ThrownException = ex; }
      finally { ar.CompleteTask(); }
    }

    /// <summary>
    /// Waits for the upload worker and rethrows its exception, if any.
    /// </summary>
    public void EndUploadPersistentData(IAsyncResult asyncResult)
    {
      DataTransferAsyncResult ar = asyncResult as DataTransferAsyncResult;
      WaitRemoveAndThrowOnAsyncOperation(ar);
    }

    /// <summary>
    /// Captures any failure in the out parameter instead of throwing; null means the upload
    /// finished without error.
    /// </summary>
    public void EndUploadPersistentData(IAsyncResult asyncResult, out Exception exception)
    {
      exception = null;
      try
      {
        EndUploadPersistentData(asyncResult);
      }
      catch (Exception ex)
      {
        exception = ex;
      }
    }

    #endregion
  }
}
