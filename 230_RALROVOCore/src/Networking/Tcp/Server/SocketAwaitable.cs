/*
 * Lets socket operations be awaited. Each SocketExtensions method resets a SocketAwaitable, starts
 * the Socket *Async call with its SocketAsyncEventArgs and returns the awaitable for await. If the
 * call finishes synchronously, the awaitable is marked completed and the await goes straight to
 * GetResult. Otherwise a finite timeout registers the socket with the static SocketTimeoutPool,
 * and the Completed event resumes the awaiter. GetResult takes the socket out of that pool and
 * turns a failed SocketError into a SocketException. One awaitable carries one operation at a
 * time, since every call overwrites its fields and event args.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Networking.Tcp.Server
{    
    /// <summary>
    /// Serves as both the awaitable and its own awaiter, which is why GetAwaiter returns this.
    /// </summary>
    public sealed class SocketAwaitable : INotifyCompletion, IDisposable
    {
        // has to be static due to static SocketTimeoutPool
        internal static SocketTimeoutPool m_SocketPool = new SocketTimeoutPool();
        
        /// <summary>
        /// Set only when the socket call finished synchronously; IsCompleted reports it so that
        /// await skips OnCompleted.
        /// </summary>
        internal bool m_WasCompleted = false;
        /// <summary>
        /// Holds null before anything registers, then either the awaiter's continuation or
        /// m_EmptyBlock if the operation finished before a continuation was registered.
        /// </summary>
        internal Action m_Continuation = null;
        /// <summary>
        /// Stays null unless a timeout was registered; GetResult passes it to the pool's
        /// RemoveSocket.
        /// </summary>
        internal Socket m_AssociatedSocket = null;

        public SocketAsyncEventArgs m_EventArgs = null;

        /// <summary>
        /// Sentinel stored by the Completed handler to mean finished with no continuation yet;
        /// OnCompleted compares against it by reference.
        /// </summary>
        static readonly Action m_EmptyBlock = () => { };

        /// <summary>SocketAwaitable is being used to mimic await keyword posibilities on Socket.*Async methods.</summary>
        /// <remarks>This structure is not thread safe, do not use more than once at the time.</remarks>
        public SocketAwaitable()
        {
            m_EventArgs = new SocketAsyncEventArgs();

            m_EventArgs.Completed += delegate
            {
                // If a continuation is already stored, it is run here. Otherwise the exchange
                // stores m_EmptyBlock and returns null, so nothing runs and OnCompleted will find
                // the sentinel.
                Action action = m_Continuation ?? Interlocked.CompareExchange(ref m_Continuation, m_EmptyBlock, null);
                if (action != null) action();
            };
        }
        
        /// <summary>
        /// Runs before each new operation so that a completion flag, socket or continuation or
        /// sentinel left by the previous operation is not reused; every SocketExtensions method
        /// calls it first.
        /// </summary>
        internal void Reset()
        {
            m_WasCompleted = false;
            m_AssociatedSocket = null;
            m_Continuation = null;
        }

        public SocketAwaitable GetAwaiter()
        {
            return this;
        }

        /// <summary>Socket is async await complete / not complete</summary>
        public bool IsCompleted
        {
            get
            {
                return m_WasCompleted;
            }
        }

        /// <summary>
        /// Settles the race with the Completed handler. If the sentinel is already there, or the
        /// exchange finds it, the operation is done and the continuation is queued with Task.Run.
        /// If the exchange stores the continuation instead, the handler calls it later.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            if (m_Continuation == m_EmptyBlock || Interlocked.CompareExchange(ref m_Continuation, continuation, null) == m_EmptyBlock)
            {
                Task.Run(continuation);
            }
        }
        
        /// <summary>
        /// Await calls this after completion, whether synchronous or through the handler; a
        /// non-success SocketError becomes a SocketException carrying that error code.
        /// </summary>
        public void GetResult()
        {                                                
            m_SocketPool.RemoveSocket(m_AssociatedSocket);

            if (m_EventArgs.SocketError != SocketError.Success)
            {
                throw new SocketException((int)m_EventArgs.SocketError);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_EventArgs.Dispose();
            }
        }
    }

    public static class SocketExtensions
    {        
        public static SocketAwaitable ConnectAsync(this Socket socket, SocketAwaitable awaitable)
        {   
            return ConnectAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        public static SocketAwaitable ConnectAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {   
            awaitable.Reset();
                        
            // A false return means the operation completed synchronously and Completed will not be
            // raised, so only the flag is set and no timeout is registered.
            if (!socket.ConnectAsync(awaitable.m_EventArgs))            
                awaitable.m_WasCompleted = true;            
            else
                RegisterForTimeout (socket, awaitable, timeout);

            return awaitable;
        }

        public static SocketAwaitable DisconnectAsync(this Socket socket, SocketAwaitable awaitable)
        {
            return DisconnectAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        public static SocketAwaitable DisconnectAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            awaitable.Reset();

            if (!socket.DisconnectAsync(awaitable.m_EventArgs))            
                awaitable.m_WasCompleted = true;            
            else
                RegisterForTimeout (socket, awaitable, timeout);

            return awaitable;
        }



        public static SocketAwaitable ReceiveAsync(this Socket socket, SocketAwaitable awaitable)
        {
            return ReceiveAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        public static SocketAwaitable ReceiveAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            awaitable.Reset();

            if (!socket.ReceiveAsync(awaitable.m_EventArgs))            
                awaitable.m_WasCompleted = true;            
            else                
                RegisterForTimeout (socket, awaitable, timeout);

            return awaitable;
        }

        public static SocketAwaitable SendAsync(this Socket socket, SocketAwaitable awaitable)
        {
            return SendAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        public static SocketAwaitable SendAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            awaitable.Reset();

            if (!socket.SendAsync(awaitable.m_EventArgs))            
                awaitable.m_WasCompleted = true;            
            else                
                RegisterForTimeout (socket, awaitable, timeout);

            return awaitable;
        }



        public static SocketAwaitable SendToAsync(this Socket socket, SocketAwaitable awaitable)
        {
            return SendToAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        public static SocketAwaitable SendToAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            awaitable.Reset();

            if (!socket.SendToAsync(awaitable.m_EventArgs))            
                awaitable.m_WasCompleted = true;            
            else                
                RegisterForTimeout (socket, awaitable, timeout);

            return awaitable;
        }

        public static SocketAwaitable ReceiveFromAsync(this Socket socket, SocketAwaitable awaitable)
        {
            return ReceiveFromAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        public static SocketAwaitable ReceiveFromAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            awaitable.Reset();

            if (!socket.ReceiveFromAsync(awaitable.m_EventArgs))            
                awaitable.m_WasCompleted = true;            
            else
                RegisterForTimeout (socket, awaitable, timeout);

            return awaitable;
        }

        private static void RegisterForTimeout (Socket socket, SocketAwaitable awaitable, TimeSpan timeout)            
        {
            // TimeSpan.MaxValue, used by the overloads without a timeout, means no registration.
            // Otherwise the deadline is the current UTC time plus the timeout, such as 60 seconds
            // ahead for AdvancedNetworkStream.
            if (timeout != TimeSpan.MaxValue)
            {
                awaitable.m_AssociatedSocket = socket;
                SocketAwaitable.m_SocketPool.RegisterSocketTimeout(socket, DateTime.UtcNow.Add(timeout));
            }
        }
    }    
}
