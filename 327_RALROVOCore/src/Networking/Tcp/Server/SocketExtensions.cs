using System;
using System.Net.Sockets;

namespace RALROVO.Core.Networking.Tcp.Server
{
    /// <summary>
    /// Socket extensions
    /// </summary>
    public static class SocketExtensions
    {
        /// <summary>
        /// Connects to a remote host asynchronously.
        /// </summary>
        public static SocketAwaitable ConnectAsync(this Socket socket, SocketAwaitable awaitable)
        {
            // Passing TimeSpan.MaxValue means no timeout: RegisterForTimeout skips registration
            // for that value, so the socket is never closed by the timeout pool.
            return ConnectAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        /// <summary>
        /// Connects to a remote host asynchronously.
        /// </summary>
        public static SocketAwaitable ConnectAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            // Reset must come before the call, because a synchronous completion sets
            // m_WasCompleted right after and the reset would otherwise wipe it.
            awaitable.Reset();
            // Socket.ConnectAsync returns false when the operation finished synchronously; the
            // Completed event is then not raised, so the awaitable has to be marked complete here.
            if (!socket.ConnectAsync(awaitable.m_EventArgs))
            {
                awaitable.m_WasCompleted = true;
            }
            else
            {
                // Only a pending operation is registered, so a synchronously finished call never
                // puts the socket in the timeout pool.
                RegisterForTimeout(socket, awaitable, timeout);
            }

            return awaitable;
        }



        /// <summary>
        /// Disconnects from the remote host asynchronously.
        /// </summary>
        public static SocketAwaitable DisconnectAsync(this Socket socket, SocketAwaitable awaitable)
        {
            // Same pattern as ConnectAsync: MaxValue disables the timeout registration.
            return DisconnectAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        /// <summary>
        /// Disconnects from the remote host asynchronously.
        /// </summary>
        public static SocketAwaitable DisconnectAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            awaitable.Reset();
            // A false return means synchronous completion with no Completed event, so the flag is
            // set directly.
            if (!socket.DisconnectAsync(awaitable.m_EventArgs))
            {
                awaitable.m_WasCompleted = true;
            }
            else
            {
                RegisterForTimeout(socket, awaitable, timeout);
            }

            return awaitable;
        }

        /// <summary>
        /// Receives data from a connected socket asynchronously.
        /// </summary>
        public static SocketAwaitable ReceiveAsync(this Socket socket, SocketAwaitable awaitable)
        {
            // No timeout overload; the receive can wait indefinitely unless something else closes
            // the socket.
            return ReceiveAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        /// <summary>
        /// Receives data from a connected socket asynchronously.
        /// </summary>
        public static SocketAwaitable ReceiveAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            awaitable.Reset();
            // On synchronous completion the result is already in m_EventArgs and the awaitable
            // finishes without a callback.
            if (!socket.ReceiveAsync(awaitable.m_EventArgs))
            {
                awaitable.m_WasCompleted = true;
            }
            else
            {
                // The timeout is enforced by closing the socket when the deadline passes, which
                // fails the pending receive.
                RegisterForTimeout(socket, awaitable, timeout);
            }

            return awaitable;
        }

        /// <summary>
        /// Sends data on a connected socket asynchronously.
        /// </summary>
        public static SocketAwaitable SendAsync(this Socket socket, SocketAwaitable awaitable)
        {
            // No timeout overload for sends.
            return SendAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        /// <summary>
        /// Sends data on a connected socket asynchronously.
        /// </summary>
        public static SocketAwaitable SendAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            awaitable.Reset();
            // A false return means the send finished synchronously and BytesTransferred is already
            // valid.
            if (!socket.SendAsync(awaitable.m_EventArgs))
            {
                awaitable.m_WasCompleted = true;
            }
            else
            {
                RegisterForTimeout(socket, awaitable, timeout);
            }

            return awaitable;
        }

        /// <summary>
        /// Sends data to a specific remote host asynchronously.
        /// </summary>
        public static SocketAwaitable SendToAsync(this Socket socket, SocketAwaitable awaitable)
        {
            // No timeout overload for SendTo.
            return SendToAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        /// <summary>
        /// Sends data to a specific remote host asynchronously.
        /// </summary>
        public static SocketAwaitable SendToAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            awaitable.Reset();
            // A false return means synchronous completion, so the flag is set without waiting for
            // Completed.
            if (!socket.SendToAsync(awaitable.m_EventArgs))
            {
                awaitable.m_WasCompleted = true;
            }
            else
            {
                RegisterForTimeout(socket, awaitable, timeout);
            }

            return awaitable;
        }

        /// <summary>
        /// Receives data from a specific remote host asynchronously.
        /// </summary>
        public static SocketAwaitable ReceiveFromAsync(this Socket socket, SocketAwaitable awaitable)
        {
            // No timeout overload for ReceiveFrom.
            return ReceiveFromAsync(socket, awaitable, TimeSpan.MaxValue);
        }

        /// <summary>
        /// Receives data from a specific remote host asynchronously.
        /// </summary>
        public static SocketAwaitable ReceiveFromAsync(this Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            awaitable.Reset();
            // A false return means synchronous completion, so the flag is set without waiting for
            // Completed.
            if (!socket.ReceiveFromAsync(awaitable.m_EventArgs))
            {
                awaitable.m_WasCompleted = true;
            }
            else
            {
                RegisterForTimeout(socket, awaitable, timeout);
            }

            return awaitable;
        }

        /// <summary>
        /// Registers the socket with a timeout
        /// </summary>
        private static void RegisterForTimeout(Socket socket, SocketAwaitable awaitable, TimeSpan timeout)
        {
            // MaxValue is the "no timeout" marker; it is also skipped because
            // DateTime.UtcNow.Add(TimeSpan.MaxValue) would throw ArgumentOutOfRangeException.
            if (timeout != TimeSpan.MaxValue)
            {
                // The socket is remembered on the awaitable so the registration can be matched to
                // it later.
                awaitable.m_AssociatedSocket = socket;
                // The deadline is absolute UTC; for example, a 5 s timeout at 12:00:00 gives
                // 12:00:05, and the pool closes the socket on its first sweep at or after that
                // time.
                SocketAwaitable.m_SocketPool.RegisterSocketTimeout(socket, DateTime.UtcNow.Add(timeout));
            }
        }
    }
}
