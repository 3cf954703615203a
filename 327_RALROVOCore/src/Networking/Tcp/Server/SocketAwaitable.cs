/*
 * Awaitable wrapper around one reusable SocketAsyncEventArgs, so socket async operations can be
 * awaited without allocating a Task each time. The await handshake is lock-free. The Completed
 * handler and OnCompleted race to store either the continuation or a shared empty-delegate marker
 * in m_Continuation. Whichever side arrives second runs the continuation, so it runs exactly once
 * whether the operation finishes before or after the await registers. GetResult removes the
 * associated socket from the shared SocketTimeoutPool and turns a failed SocketError into a
 * SocketException.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Networking.Tcp.Server
{
    [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
    public sealed class SocketAwaitable : INotifyCompletion, IDisposable
    {
        private static readonly Action m_EmptyBlock = () => { };
        internal static SocketTimeoutPool m_SocketPool = new SocketTimeoutPool();

        internal bool m_WasCompleted;
        internal Action m_Continuation;
        internal Socket m_AssociatedSocket;

        public SocketAsyncEventArgs m_EventArgs;

        public SocketAwaitable()
        {
            m_EventArgs = new SocketAsyncEventArgs();
            m_EventArgs.Completed += delegate
            {
                // If no continuation is stored yet, the marker is installed. If OnCompleted stored
                // one in the meantime, the exchange returns that continuation and it is invoked
                // here.
                var continuation = m_Continuation ?? Interlocked.CompareExchange(ref m_Continuation, m_EmptyBlock, null);
                continuation?.Invoke();
            };
        }

        /// <summary>
        /// Clears the per-operation state so the instance can be awaited again; it must run before
        /// the next operation starts.
        /// </summary>
        internal void Reset()
        {
            this.m_WasCompleted = false;
            this.m_AssociatedSocket = null;
            this.m_Continuation = null;
        }

        public SocketAwaitable GetAwaiter() { return this; }

        public bool IsCompleted => m_WasCompleted;

        public void OnCompleted(Action continuation)
        {
            // Seeing the marker means the operation has already completed, so the continuation is
            // queued to the thread pool instead of waiting for a Completed event that will not
            // come again.
            if (m_Continuation == m_EmptyBlock ||
                Interlocked.CompareExchange(ref m_Continuation, continuation, null) == m_EmptyBlock)
            {
                Task.Run(continuation);
            }
        }

        /// <summary>
        /// Runs when the await resumes, whether the operation succeeded or failed, so the socket
        /// always leaves the pool before any exception is thrown.
        /// </summary>
        public void GetResult()
        {
            // odebrání z cache
            m_SocketPool.RemoveSocket(this.m_AssociatedSocket);

            if (m_EventArgs.SocketError != SocketError.Success)
                throw new SocketException((int)m_EventArgs.SocketError);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
                m_EventArgs.Dispose();
        }
    }
}
