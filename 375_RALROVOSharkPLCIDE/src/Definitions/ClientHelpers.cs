/*
 * Connects to a controller and logs in on a separate background thread, so that a caller can stop
 * waiting on cancellation even though the login itself blocks. The async entry point runs the
 * synchronous path on the thread pool. That path creates a cancellation source and a reset event,
 * and BackgroundConnect then starts a thread running ThreadConnect and waits for either one. The
 * waiter and the thread share captured locals for the client, address and exception, and they
 * share a Flag that, once cancellation has won, tells the thread to log out and disconnect on its
 * own instead of signalling.
 */
using System;
using System.Threading;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class ClientHelpers
    {
        public static async System.Threading.Tasks.Task<(SharkClient<byte> client, byte slaveAddress)>
            CreateClientAndLoginAsync(this Item controller, CancellationToken cancellationToken)
        {
            return await System.Threading.Tasks.Task.Run
                (delegate { return CreateClientAndLogin(controller, cancellationToken); });
        }

        public static (SharkClient<byte> client, byte slaveAddress) CreateClientAndLogin
            (Item controller, CancellationToken cancellationToken)
        {
            SharkClient<byte> client = null;
            byte? slaveAddress = null;
            var cancelledFlag = new Flag();
            // A token that cannot be cancelled falls back to a fresh source that nothing here
            // cancels, so the wait then ends only when the thread signals.
            using (var cts = (cancellationToken.CanBeCanceled)
                        ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken)
                        : new CancellationTokenSource())
            using (var connectedEvent = new ManualResetEventSlim())
            {
                BackgroundConnect(controller, cancelledFlag, cts, connectedEvent, out client, out slaveAddress);
            }
            // A normal return with no client or no address is reported as an internal SSCP error
            // rather than returning a half-filled tuple.
            if (client == null || slaveAddress == null)
                throw new SscpErrorException(ErrorCodes.InternalError);
            return (client, (byte)slaveAddress);
        }

        private static void BackgroundConnect(Item controller,
            Flag cancelledFlag, CancellationTokenSource cts, ManualResetEventSlim signal,
            out SharkClient<byte> client, out byte? slaveAddress)
        {
            byte? innerAddress = null;
            SharkClient<byte> innerClient = null;
            Exception capturedException = null;

            var thread = new Thread(
                () => ThreadConnect(controller, cancelledFlag, signal, ref innerClient, ref innerAddress,ref capturedException))
            {
                IsBackground = true
            };

            thread.Start();

            if (cts.Token.CanBeCanceled)
            {
                // The wait returns as soon as either handle fires: cancellation of the linked
                // token or the connect thread finishing.
                WaitHandle.WaitAny(new WaitHandle[] {cts.Token.WaitHandle, signal.WaitHandle});
            }
            else
            {
                signal.Wait();
            }

            if (cts.Token.IsCancellationRequested)
            {
                // Nobody will consume the connection after this throw, so the flag hands its
                // teardown to the thread, which checks it in its finally block.
                cancelledFlag.IsSet = true;
                throw new OperationCanceledException();
            }
            
            if (capturedException != null)
            {
                // An exception captured on the connect thread is rethrown here on the caller's
                // thread.
                throw capturedException;
            }

            client = innerClient;
            slaveAddress = innerAddress;
        }

        private static void ThreadConnect(Item controller, Flag cancelledFlag, ManualResetEventSlim signal,
            ref SharkClient<byte> innerClient, ref byte? innerAddress, ref Exception capturedException)
        {
            try
            {
                innerClient = ConnectionParametersGroup.CreateClientAndLogin(controller, out var saddr);
                innerAddress = saddr;
            }
            catch (Exception exception)
            {
                capturedException = exception;
            }
            finally
            {
                // When the waiter has already given up, any client that was created is logged out
                // (only if an address was obtained) and disconnected, and the signal is skipped.
                if (cancelledFlag.IsSet && innerClient != null)
                {
                    if (innerAddress != null)
                    {
                        innerClient.Logout((byte) innerAddress);
                        innerAddress = null;
                    }
                    innerClient.Disconnect();
                    innerClient = null;
                }
                else
                {
                    signal.Set();
                }
            }
        }

        /// <summary>
        /// A reference holder, so that the lambda's thread and the waiter read and write one shared
        /// bool; volatile makes the waiter's write visible to the thread.
        /// </summary>
        private sealed class Flag
        {
            public volatile bool IsSet;
        }
    }
}
