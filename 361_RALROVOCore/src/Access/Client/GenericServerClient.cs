/*
 * Keeps one WCF channel to a remote server that handles both login and data transfer. The channel
 * is opened and logged in on first use, then reused until a failure or disposal tears it down.
 * Downloads and uploads move content in chunks through server-side sessions. Each can run
 * synchronously, or as the same routine queued on the thread pool that hands back a
 * RemoteActionAsyncResult. That result carries the outcome, any exception and a completion event;
 * the matching End method waits on it, removes it from the pending table and rethrows. Creating
 * and tearing down the channel share one lock, so a failure on any thread closes the channel and
 * the next call reconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using System.Security.Authentication;
using System.IO;
using RALROVO.Core.Access.Server;

using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Persistence.Remote.Server;

namespace RALROVO.Core.Access.Client
{
    //jde o nedefinitivni kostru
    [Obsolete("Zacneme pouzivat pouze HTTP-SOAP (RPC) a HTTP-REST (prenosy dat)")]
    public abstract class GenericServerClient<T>: IDisposable
        where T:class, ILogin, IDataTransfer
    {
        #region datove polozky, zakladni metody
        /// <summary>
        /// Guards creation, login and teardown of m_Server; ThrowIfNeeded and Dispose take it as
        /// well, so a teardown cannot interleave with a reconnect.
        /// </summary>
        object m_ChannelManipulationLock = new object();

        /// <summary>
        /// Null until CheckChannelAndLogin opens and logs in a channel; CleanUpServerUnlocked sets
        /// it back to null so that the next call reconnects.
        /// </summary>
        protected T m_Server;

        /// <summary>
        /// Supplies the URI, user name and password used for every reconnect.
        /// </summary>
        ServerIdentity m_ServerIdentity;
        /// <summary>
        /// Used as a set of operations started by a Begin method and not yet ended; the values
        /// stored are always null. The dictionary is also its own lock object.
        /// </summary>
        Dictionary<RemoteActionAsyncResult, object> m_PendingAsyncOperations;

        public GenericServerClient(ServerIdentity serverIdentity)
        {
            m_Server = null;
            m_ServerIdentity = serverIdentity;
            m_PendingAsyncOperations = new Dictionary<RemoteActionAsyncResult, object>();
        }

        /// <summary>
        /// Returns the live channel, creating and logging in one if none exists. Rejected
        /// credentials come back as a fault whose InvalidCredentialException detail is thrown, not
        /// the fault itself. Both that and communication errors close the channel through
        /// ThrowIfNeeded before propagating.
        /// </summary>
        protected T CheckChannelAndLogin()
        {
            lock (m_ChannelManipulationLock)
            {
                if (m_Server == null)
                {
                    System.ServiceModel.Channels.Binding binding = null;

                    // If the URI is null or matches neither prefix, binding stays null and is
                    // passed to CreateChannel as it is.
                    if (m_ServerIdentity.Uri != null)
                    {
                        // "https" also starts with "http", so this single test covers both schemes
                        // and the conditional picks the security mode: transport security for
                        // "https", none otherwise.
                        if (m_ServerIdentity.Uri.StartsWith("http"))
                            binding = new BasicHttpBinding(m_ServerIdentity.Uri.StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                        if (m_ServerIdentity.Uri.StartsWith("net.tcp"))
                            binding = new NetTcpBinding();
                    }
                    // TCP channels are created with security turned off.
                    if (binding is NetTcpBinding)
                        (binding as NetTcpBinding).Security.Mode = SecurityMode.None;
                    m_Server = ChannelFactory<T>.CreateChannel(binding,
                        new EndpointAddress(m_ServerIdentity.Uri));
                    // Collected rather than thrown from the catch blocks so ThrowIfNeeded can
                    // close the channel before rethrowing.
                    Exception exception = null;
                    try
                    {
                        m_Server.Login(m_ServerIdentity.Name, m_ServerIdentity.Password.Text);
                    }
                    catch (FaultException<InvalidCredentialException> ce)
                    {
                        exception = ce.Detail;
                    }
                    catch (CommunicationException ce)
                    {
                        exception = ce;
                    }
                    // ThrowIfNeeded takes the same lock again; Monitor locks are reentrant, so
                    // this does not deadlock.
                    ThrowIfNeeded(exception);
                }
                return m_Server;
            }
        }

        /// <summary>
        /// Logs out and closes the channel, swallowing any error from either step so teardown
        /// always reaches the line that clears m_Server. It takes no lock itself; every caller in
        /// this class already holds m_ChannelManipulationLock.
        /// </summary>
        protected void CleanUpServerUnlocked()
        {
            if (m_Server != null)
            {
                try
                {
                    m_Server.Logout();
                }
                catch { }
                try
                {
                    (m_Server as ICommunicationObject).Close();
                }
                catch { }
                m_Server = null;
            }
        }

        #region asynchronni operace

        /// <summary>
        /// Registers a started operation; adding the same result a second time makes Dictionary
        /// throw ArgumentException.
        /// </summary>
        protected void AddAsyncOperation(RemoteActionAsyncResult asyncResult)
        {
            lock (m_PendingAsyncOperations)
            {
                m_PendingAsyncOperations.Add(asyncResult, null);
            }
        }

        /// <summary>
        /// Blocks until the worker calls CompleteTask, then drops the operation from the pending
        /// table, closes its wait handle and rethrows any exception the worker stored. Because the
        /// handle is closed here, a second End on the same result fails at WaitOne.
        /// </summary>
        protected void WaitRemoveAndThrowOnAsyncOperation(RemoteActionAsyncResult asyncResult)
        {
            asyncResult.AsyncWaitHandle.WaitOne();
            lock (m_PendingAsyncOperations)
            {
                if (m_PendingAsyncOperations.ContainsKey(asyncResult))
                    m_PendingAsyncOperations.Remove(asyncResult);
            }
            asyncResult.AsyncWaitHandle.Close();
            if (asyncResult.ThrownException != null)
                throw asyncResult.ThrownException;
        }

        /// <summary>
        /// Only sets a flag. The worker sees it at its next progress check and throws
        /// ActionInterruptedException, which is stored on the result and rethrown by End. A result
        /// that is not a RemoteActionAsyncResult becomes null here and causes a
        /// NullReferenceException.
        /// </summary>
        public void CancelAsyncOperation(IAsyncResult ar)
        {
            (ar as RemoteActionAsyncResult).Cancelled = true;
        }
        #endregion
        #endregion
        #region ukonceni

        /// <summary>
        /// Passes false, and Dispose(false) does nothing, so the finalizer never logs out or closes
        /// the channel.
        /// </summary>
        ~GenericServerClient()
        {
            Dispose(false);
        }

        /// <summary>
        /// Same effect as IDisposable.Dispose. The object stays usable afterwards, because the next
        /// operation simply reconnects.
        /// </summary>
        public void Close()
        {
            Dispose(true);
        }

        /// <summary>
        /// Does nothing for null. Otherwise it closes the channel under the lock before throwing,
        /// so the next operation starts with a fresh login.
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

        #region asynchronni ukonceni

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the disposing path does any work: it suppresses finalization and tears down the
        /// channel while holding the channel lock.
        /// </summary>
        private void Dispose(bool disposing)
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

        #endregion

        #region pomocne metody pro prenosy dat

        #region pro zpetnou vazbu z prenosu
        /// <summary>
        /// Turns a byte position into a percentage for the progress callback; for example, position
        /// 512 of length 2048 gives 25.0. A zero length reports 0 rather than dividing by zero. The
        /// synchronous paths pass null and so skip both reporting and cancellation.
        /// </summary>
        void LaunchProgressCallbackAndThrowIfActionIsCancelled(RemoteActionAsyncResult ar, long position,
            long len)
        {
            if (ar != null)
            {
                double pd;
                if (len != 0)
                    pd = 100.0 * position / len;
                else
                    pd = 0;
                ar.LaunchProgressCallbackAndThrowIfActionIsCancelled(pd);
            }
        }
        #endregion

        #region synchronni cast prenosu dat

        /// <summary>
        /// Opens a download session, pulls chunks until the server flags the last one and joins
        /// them in memory. Access-denied faults and communication errors are returned rather than
        /// thrown, after a best-effort cancel of the session, so the caller can close the channel.
        /// Any other exception, including cancellation from the progress callback, cancels the
        /// session and is rethrown.
        /// </summary>
        Exception DownloadPersistentData(IDataTransfer server,
            DataId id, out Metadata metadata, out Content content,
            RemoteActionAsyncResult asyncResult)
        {
            // These empty values are what the caller receives if the transfer fails.
            metadata = Metadata.Empty;
            content = Content.Empty;

            Exception exception = null;
            FileDownloadInfo fdi = FileDownloadInfo.Empty;
            try
            {
                fdi = server.CreateDownloadSession(id);
                metadata = fdi.Metadata;
                this.LaunchProgressCallbackAndThrowIfActionIsCancelled(asyncResult, 0, fdi.FileLength);

                using (MemoryStream ms = new MemoryStream())
                {
                    bool last = false;
                    while (!last)
                    {
                        byte[] chunk = server.DownloadChunk(fdi.SessionId, out last);
                        // Reported before the chunk is written, so it shows the bytes received
                        // before this chunk; the report after the loop is the one that can reach
                        // 100 percent.
                        this.LaunchProgressCallbackAndThrowIfActionIsCancelled(asyncResult, ms.Position, fdi.FileLength);

                        // Goes to the general catch below, which cancels the session and rethrows.
                        if (chunk == null)
                            throw new ArgumentNullException("No data downloaded.");

                        ms.Write(chunk, 0, chunk.Length);
                    }
                    content = new Content(ms.ToArray());
                    metadata = fdi.Metadata;
                    this.LaunchProgressCallbackAndThrowIfActionIsCancelled(asyncResult, ms.Position, fdi.FileLength);
                }
            }
            catch (FaultException<UnauthorizedAccessException> uae)
            {
                exception = uae.Detail;
            }
            catch (CommunicationException ce)
            {
                exception = ce;
            }
            catch (Exception e)
            {
                server.CancelDataTransfer(fdi.SessionId);
                throw e;
            }
            if (exception != null)
            {
                try
                {
                    server.CancelDataTransfer(fdi.SessionId);
                }
                catch (CommunicationException) { }
            }
            return exception;
        }

        /// <summary>
        /// Mirrors the download: the server opens an upload session and dictates chunkSize, then
        /// the content is sent in slices with the final one flagged. Session creation sits outside
        /// the try, so a failure there propagates without any cancel call.
        /// </summary>
        Exception UploadPersistentData(IDataTransfer server,
            DataId id, Metadata metadata, Content content,
            RemoteActionAsyncResult asyncResult)
        {
            int chunkSize;
            long length = content.Data == null ? 0 : content.Data.Length;

            Exception exception = null;
            Guid uploadSessionId = server.CreateUploadSession(id, metadata, out chunkSize);
            try
            {
                this.LaunchProgressCallbackAndThrowIfActionIsCancelled(asyncResult, 0, length);

                // Null or empty content is still sent as a single empty chunk marked last, so the
                // server session is completed.
                if (content.Data == null || content.Data.Length == 0)
                    server.UploadChunk(uploadSessionId, new byte[0], true);
                else
                {
                    int length2 = content.Data.Length;
                    int pos = 0;
                    while (pos < length2)
                    {
                        // Example: 10,000 bytes with chunkSize 4,096 go out as 4,096, 4,096 and
                        // 1,808 bytes, and only the third is flagged last because pos then equals
                        // length2.
                        int len = Math.Min(chunkSize, length2 - pos);
                        byte[] data = new byte[len];
                        for (int i = 0; i < len; i++)
                            data[i] = content.Data[pos + i];
                        pos += len;
                        server.UploadChunk(uploadSessionId, data, pos == length2);
                        this.LaunchProgressCallbackAndThrowIfActionIsCancelled(asyncResult, pos, length);
                    }
                }
            }
            catch (FaultException<UnauthorizedAccessException> uae)
            {
                exception = uae.Detail;
            }
            catch (CommunicationException ce)
            {
                exception = ce;
            }
            catch (Exception e)
            {
                server.CancelDataTransfer(uploadSessionId);
                throw e;
            }
            if (exception != null)
            {
                try
                {
                    server.CancelDataTransfer(uploadSessionId);
                }
                catch (CommunicationException) { }
            }
            return exception;
        }
        #endregion

        #region classes that represent data transfer session

        /// <summary>
        /// Carries the data id and payload between the Begin call, the worker thread and End. For
        /// uploads, metadata and content are inputs; for downloads, the worker fills them in.
        /// </summary>
        class DataTransferAsyncResult : RemoteActionAsyncResult
        {
            DataId m_DataId;
            Metadata m_Metadata;
            Content m_Content;

            public DataId DataId { get { return m_DataId; } }
            public Metadata Metadata { set { m_Metadata = value; } get { return m_Metadata; } }
            public Content Content { set { m_Content = value; } get { return m_Content; } }

            /// <summary>
            /// Download form: metadata and content start empty and are set by the worker on
            /// success.
            /// </summary>
            internal DataTransferAsyncResult(DataId id,
                AsyncActionProgressCallback progressCallback, AsyncCallback callback, object state)
                : this(id, Metadata.Empty, Content.Empty, progressCallback, callback, state)
            { }

            internal DataTransferAsyncResult(DataId id, Metadata metadata, Content content,
                AsyncActionProgressCallback progressCallback, AsyncCallback callback, object state)
                : base(callback, state, progressCallback)
            {
                m_DataId = id;
                m_Metadata = metadata;
                m_Content = content;
            }
        }
        #endregion
        #region download

        #region synchronni
        /// <summary>
        /// Runs without progress reporting or cancellation; a returned error closes the channel and
        /// is thrown.
        /// </summary>
        public void DownloadPersistentData(DataId id, out Metadata metadata, out Content content)
        {
            Exception exception = DownloadPersistentData(CheckChannelAndLogin() as IDataTransfer,
                id, out metadata, out content, null);
            ThrowIfNeeded(exception);
        }
        #endregion

        #region asynchronni
        /// <summary>
        /// Registers the result before queuing the work, so the entry is in the pending table even
        /// if the worker finishes at once; returns without waiting.
        /// </summary>
        public IAsyncResult BeginDownloadPersistentData(DataId id,
            AsyncActionProgressCallback progressCallback, AsyncCallback callback, object state)
        {
            DataTransferAsyncResult ar = new DataTransferAsyncResult(id, progressCallback, callback, state);
            AddAsyncOperation(ar);
            ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncDownloadPersistentData), ar);
            return ar;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Every exception, including cancellation or a login
        /// failure, is stored on the result instead of escaping the thread. CompleteTask in finally
        /// always signals waiters and invokes the callback.
        /// </summary>
        void AsyncDownloadPersistentData(object asyncResult)
        {
            DataTransferAsyncResult ar = asyncResult as DataTransferAsyncResult;
            try
            {
                Metadata metadata;
                Content content;

                Exception exception = DownloadPersistentData(CheckChannelAndLogin() as IDataTransfer,
                    ar.DataId, out metadata, out content, ar);
                ThrowIfNeeded(exception);

                ar.Metadata = metadata;
                ar.Content = content;
            }
            catch (Exception e)
            {
                ar.ThrownException = e;
            }
            finally
            {
                ar.CompleteTask();
            }
        }

        /// <summary>
        /// Blocks until completion, rethrows any stored exception, and otherwise returns what the
        /// worker stored.
        /// </summary>
        public void EndDownloadPersistentData(IAsyncResult asyncResult,
            out Metadata metadata, out Content content)
        {
            DataTransferAsyncResult ar = asyncResult as DataTransferAsyncResult;
            WaitRemoveAndThrowOnAsyncOperation(ar);

            metadata = ar.Metadata;
            content = ar.Content;
        }

        /// <summary>
        /// Variant that does not throw: returns the exception with empty metadata and content
        /// instead.
        /// </summary>
        public void EndDownloadPersistentData(IAsyncResult asyncResult,
            out Metadata metadata, out Content content, out Exception exception)
        {
            exception = null;
            try
            {
                EndDownloadPersistentData(asyncResult, out metadata, out content);
            }
            catch (Exception e)
            {
                exception = e;
                metadata = Metadata.Empty;
                content = Content.Empty;
            }
        }
        #endregion

        #endregion

        #region Upload

        #region synchronni
        /// <summary>
        /// Synchronous upload without progress reporting or cancellation; a returned error closes
        /// the channel and is thrown.
        /// </summary>
        public void UploadPersistentData(DataId id, Metadata metadata, Content content)
        {
            Exception exception = UploadPersistentData(CheckChannelAndLogin() as IDataTransfer,
                id, metadata, content, null);
            ThrowIfNeeded(exception);
        }
        #endregion

        #region asynchronni
        /// <summary>
        /// Registers the result before queuing the work, as the download does, and returns without
        /// waiting.
        /// </summary>
        public IAsyncResult BeginUploadPersistentData(DataId id, Metadata metadata, Content content,
            AsyncActionProgressCallback progressCallback, AsyncCallback callback, object state)
        {
            DataTransferAsyncResult ar = new DataTransferAsyncResult(
                id, metadata, content, progressCallback, callback, state);
            AddAsyncOperation(ar);
            ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncUploadPersistentData), ar);
            return ar;
        }

        /// <summary>
        /// Same pattern as the download worker: errors are stored on the result, and completion is
        /// always signalled in finally.
        /// </summary>
        void AsyncUploadPersistentData(object asyncResult)
        {
            DataTransferAsyncResult ar = asyncResult as DataTransferAsyncResult;
            try
            {
                Exception exception = UploadPersistentData(CheckChannelAndLogin() as IDataTransfer,
                    ar.DataId, ar.Metadata, ar.Content, ar);
                ThrowIfNeeded(exception);
            }
            catch (Exception e)
            {
                ar.ThrownException = e;
            }
            finally
            {
                ar.CompleteTask();
            }
        }

        /// <summary>
        /// Blocks until the upload finishes and rethrows any exception it stored.
        /// </summary>
        public void EndUploadPersistentData(IAsyncResult asyncResult)
        {
            DataTransferAsyncResult ar = asyncResult as DataTransferAsyncResult;
            WaitRemoveAndThrowOnAsyncOperation(ar);
        }

        /// <summary>
        /// Variant that does not throw: the exception is handed back through the out parameter, or
        /// null on success.
        /// </summary>
        public void EndUploadPersistentData(IAsyncResult asyncResult, out Exception exception)
        {
            exception = null;
            try
            {
                EndUploadPersistentData(asyncResult);
            }
            catch (Exception e)
            {
                exception = e;
            }
        }

        #endregion

        #endregion

        #endregion
    }

    /// <summary>
    /// Completion token shared by the worker and the caller. The worker reports progress through it
    /// and stores any exception, then CompleteTask sets the manual-reset event so that every waiter
    /// is released.
    /// </summary>
    public class RemoteActionAsyncResult : IAsyncResult
    {
        ManualResetEvent m_CompletedHandle;
        AsyncCallback m_Callback;
        object m_State;
        Exception m_ThrownException;
        /// <summary>
        /// Volatile because these flags are written on one thread and read on another.
        /// </summary>
        volatile bool m_Completed;
        volatile bool m_Cancelled;
        AsyncActionProgressCallback m_Progress;

        public Exception ThrownException { get { return m_ThrownException; } set { m_ThrownException = value; } }
        internal bool Cancelled { set { m_Cancelled = value; } }

        public RemoteActionAsyncResult(AsyncCallback callback, object state,
            AsyncActionProgressCallback progressCallback)
        {
            m_Callback = callback;
            m_State = state;
            m_Progress = progressCallback;
            m_CompletedHandle = new ManualResetEvent(false);
            m_Completed = false;
            m_ThrownException = null;
        }

        /// <summary>
        /// The flag and event are set before the callback runs, so a callback that calls End
        /// returns without blocking. The callback runs on the worker thread.
        /// </summary>
        public void CompleteTask()
        {
            m_Completed = true;
            m_CompletedHandle.Set();
            if (m_Callback != null)
                m_Callback(this);
        }

        /// <summary>
        /// A cancel flag already set by CancelAsyncOperation skips the progress callback and throws
        /// at once. Otherwise the callback may request cancellation through its out parameter,
        /// which also throws ActionInterruptedException.
        /// </summary>
        public void LaunchProgressCallbackAndThrowIfActionIsCancelled(double percentDone)
        {
            bool cancel = m_Cancelled;
            if (!cancel && m_Progress != null)
                m_Progress(this, percentDone, out cancel);
            if (cancel)
                throw new ActionInterruptedException();
        }

        public object AsyncState { get { return m_State; } }
        public WaitHandle AsyncWaitHandle { get { return m_CompletedHandle; } }
        /// <summary>
        /// Always false, because the work always runs on a thread-pool thread.
        /// </summary>
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get { return m_Completed; } }
    }

    /// <summary>
    /// Setting cancel to true stops the transfer at this progress point.
    /// </summary>
    public delegate void AsyncActionProgressCallback(IAsyncResult sender, double percentDone, out bool cancel);
    public delegate object SynchronousAttemptAfterNoSessionExceptionDelegate();
}
