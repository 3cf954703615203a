/*
 * Drives a serial port as an asynchronous byte stream: writes, reads, fixed-length block reads
 * with a round limit, polling for input, and line control through IoControl, while
 * ExecuteRequestAsync is not supported. The port is created lazily from the first parameter set,
 * and OpenAsync runs at the start of each operation, so callers never open it explicitly. When an
 * operation fails with InvalidOperationException or ObjectDisposedException, CloseAndCleanUp drops
 * the port and, unless the channel is suspended, raises OnDisconnect on the registered callbacks.
 * Close(true) suspends the channel, and every later read, write, wait, clear or control call
 * throws until Init clears the flag.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using static RALROVO.Core.Multithreading.AsyncSleep;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    [SerializationGuid("CA855C86-DB50-4FB0-B1FF-8EECA1B90C77")]
    public class SerialCommunicationChannel : IAsyncCommunicationChannel
    {
        #region private variables

        /// <summary>
        /// Sleeper handed to AsyncSleepHelper on each polling pause in WaitForDataAsync.
        /// </summary>
        Sleeper m_Sleeper = new Sleeper();

        /// <summary>
        /// Request codes accepted by IoControl; any other code is silently ignored.
        /// </summary>
        public const int Ioctl_SetParity = 1;

        public const int Ioctl_SetBaudRate = 2;

        public const int Ioctl_SetRts = 3;

        public const int Ioctl_SetDtr = 4;

        /// <summary>
        /// Created by the first OpenAsync and kept across Close(true), but set to null by
        /// Close(false), so the next operation builds a fresh port from m_Params[0].
        /// </summary>
        SerialPort m_SerialPort;

        SerialConnectionParams[] m_Params;

        /// <summary>
        /// Reused finished task returned by OpenAsync, which does all its work synchronously, so no
        /// task is allocated per call.
        /// </summary>
        private static Task m_CachedCompletedTask = Task.FromResult(0);

        protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

        /// <summary>
        /// Set by Close(true) and cleared only by Init; volatile so a suspend made on another
        /// thread is seen by the next CheckInvalidState.
        /// </summary>
        private volatile bool m_Suspended;

        #endregion
        #region constructors
        public SerialCommunicationChannel()
        {
           
        }
        /// <summary>
        /// A null set becomes an empty array; OpenAsync and ToString read entry 0, so at least one
        /// set is needed before the port is used.
        /// </summary>
        public SerialCommunicationChannel(SerialConnectionParams[] connParamSet)
        {
            if (connParamSet == null)
            {
                connParamSet = new SerialConnectionParams[0];
            }
           this.m_Params = connParamSet;
            Init();
        }
        #endregion
        #region properties
        /// <summary>
        /// Returns the live array, so changing its elements affects the next port that OpenAsync
        /// creates.
        /// </summary>
        public SerialConnectionParams[] ConnectionParameters
        {
            get
            {
                return this.m_Params;
            }
        }
        #endregion        
        #region IAsyncCommunicationChannel implementation

        /// <summary>
        /// Only clears the suspended flag; the port itself is opened on demand by the next
        /// operation.
        /// </summary>
        public void Init()
        {
            this.m_Suspended = false;
        }

        
        public object GetSpecificInfo(string key){ return null; }
        
        /// <summary>
        /// Completes synchronously despite its name. Throws InvalidOperationException while
        /// suspended; a failed Open runs CloseAndCleanUp and rethrows, so the port is dropped and
        /// OnDisconnect may fire.
        /// </summary>
        private Task OpenAsync()
        {
            this.CheckInvalidState();

            if (this.m_SerialPort == null)
            {
                this.m_SerialPort = new SerialPort(
                    this.m_Params[0].PortName,
                    this.m_Params[0].BaudRate,
                    this.m_Params[0].Parity,
                    this.m_Params[0].DataBits,
                    this.m_Params[0].StopBits);
                this.m_SerialPort.Handshake = this.m_Params[0].Handshake;
                // Truncated to whole milliseconds, e.g. the 3 s default becomes 3000.
                this.m_SerialPort.ReadTimeout = (Int32)this.m_Params[0].ReadTimeout.TotalMilliseconds;
            }

            try
            {
                if (!this.m_SerialPort.IsOpen)
                {
                    this.m_SerialPort.Open();
                }
            }
            catch
            {
                this.CloseAndCleanUp();
                throw;
            }

            return SerialCommunicationChannel.m_CachedCompletedTask;
        }

        /// <summary>
        /// Close(true) keeps the port object so the same settings are reopened after Init, while
        /// Close(false) discards it; errors from SerialPort.Close are swallowed.
        /// </summary>
        public void Close(bool suspend)
        {
            if (suspend)
            {
                this.m_Suspended = true;
            }

            if (this.m_SerialPort != null)
            {
                try
                {
                    this.m_SerialPort.Close();
                }
                catch
                {
                }
            }

            if (!suspend)
            {
                this.m_SerialPort = null;
            }
        }

        /// <summary>
        /// Discards bytes already received; unlike the read and write methods, any failure here
        /// closes the port, not just the two exception types.
        /// </summary>
        public async Task ClearInputAsync()
        {
            await this.OpenAsync();
            try
            {
                this.m_SerialPort.DiscardInBuffer();
            }
            catch
            {
                this.CloseAndCleanUp();
                throw;
            }
        }

        /// <summary>
        /// Returns however many bytes the stream delivers, which may be fewer than count. Only
        /// InvalidOperationException and ObjectDisposedException close the port; other errors leave
        /// it open for the next call.
        /// </summary>
        public async Task<Int32> ReadAsync(byte[] buffer, Int32 offset, Int32 count)
        {
            await this.OpenAsync();
            try
            {
                return await this.m_SerialPort.BaseStream.ReadAsync(buffer, offset, count);
            }
            catch (Exception e)
            {
                if ((e is InvalidOperationException) || (e is ObjectDisposedException))
                {
                    this.CloseAndCleanUp();
                }
                throw;
            }
        }

        /// <summary>
        /// Fills exactly count bytes of buffer starting at offset, reading in rounds that each wait
        /// for input before taking only what is already buffered.
        /// </summary>
        public async Task ReadBlockAsync(byte[] buffer, Int32 offset, Int32 count, TimeSpan timeout)
        {
            await this.OpenAsync();
            try
            {
                var attemptNo = 0;
                var totalLength = 0;
                // One tenth of the timeout with a 50 ms floor: a 3 s timeout waits 300 ms per
                // round, while 200 ms would give 20 ms and is raised to 50 ms.
                var waitTime = TimeSpan.FromMilliseconds(Math.Max(timeout.TotalMilliseconds / 10, 50));

                do
                {
                    if (await this.WaitForDataAsync(waitTime))
                    {
                        // Reads whatever is buffered, limited to the bytes still missing from count.
                        var readCount = await this.m_SerialPort.BaseStream
                                            .ReadAsync(buffer, offset, Math.Min(this.m_SerialPort.BytesToRead, count - totalLength));
                        // Advancing offset places each chunk directly after the previous one.
                        offset += readCount;
                        totalLength += readCount;
                    }

                    // Checked after each round that leaves the block incomplete, even one that
                    // read data, so the limit counts rounds rather than idle waits.
                    if (totalLength < count && attemptNo++ == 10)
                    {
                        // Reached when attemptNo was 10 before the post-increment, that is on the
                        // eleventh round that ends short of count; bytes already copied remain in
                        // buffer.
                        throw new TimeoutException("ReadBlockAsync() timeout.");
                    }
                }
                while (totalLength < count);
                
            }
            catch (Exception e)
            {
                if ((e is InvalidOperationException) || (e is ObjectDisposedException))
                {
                    this.CloseAndCleanUp();
                }
                throw;
            }
        }
        
        /// <summary>
        /// Writes the whole range through the port's base stream, with the same cleanup rule as
        /// ReadAsync.
        /// </summary>
        public async Task WriteAsync(Byte[] buffer, Int32 offset, Int32 count)
        {
            await this.OpenAsync();
            try
            {
                await this.m_SerialPort.BaseStream.WriteAsync(buffer, offset, count);
            }
            catch (Exception e)
            {
                if ((e is InvalidOperationException) || (e is ObjectDisposedException))
                {
                    this.CloseAndCleanUp();
                }
                throw;
            }
        }

        public async Task<bool> WaitForDataAsync(TimeSpan timeout)
        {
            await this.OpenAsync();

            // Number of 50-unit polling steps, e.g. a 300 ms timeout gives Ceiling(300 / 50) = 6;
            // because of the post-decrement below, the loop body runs 7 times.
            var waitIntervaCount = (int)Math.Ceiling(timeout.TotalMilliseconds / 50);

            try
            {
                do
                {
                    // Checked before each sleep, so input that is already buffered returns true
                    // without waiting.
                    if (this.m_SerialPort.BytesToRead > 0)
                    {
                        return true;
                    }
                    await AsyncSleepHelper.TimeBase10ms.Sleep(this.m_Sleeper, 50);
                }
                while (waitIntervaCount-- > 0);
            }
            catch (Exception e)
            {
                if ((e is InvalidOperationException) || (e is ObjectDisposedException))
                {
                    this.CloseAndCleanUp();
                }
                throw;
            }

            // Reached when no poll saw any byte; a zero timeout still performs one check, since
            // the count is 0 and the do-while body runs once.
            return false;
        }

        public void IoControl(int requestCode, int value)
        {
            // OpenAsync is not awaited because it finishes synchronously; its exceptions,
            // including the suspended-state error and a failed Open, are thrown here before the
            // try and reach the caller.
            this.OpenAsync();
            try
            {
                switch (requestCode)
                {
                    case Ioctl_SetParity:
                        if (this.m_SerialPort != null)
                        {
                            // value is cast directly to the Parity enum.
                            this.m_SerialPort.Parity = (Parity)value;
                        }
                        break;
                    case Ioctl_SetBaudRate:
                        if (this.m_SerialPort != null)
                        {
                            this.m_SerialPort.BaudRate = value;
                        }
                        break;
                    case Ioctl_SetRts:
                        if (this.m_SerialPort != null)
                        {
                            // Only a value of 1 turns the line on; any other value turns it off.
                            // The same rule applies to DTR below.
                            this.m_SerialPort.RtsEnable = value == 1;
                        }
                        break;
                    case Ioctl_SetDtr:
                        if (this.m_SerialPort != null)
                        {
                            this.m_SerialPort.DtrEnable = value == 1;
                        }
                        break;
                }
            }
            catch
            {
                // Failures from the property setters close the port and raise OnDisconnect if not
                // suspended, but are not rethrown.
                this.CloseAndCleanUp();
            }
        }

        public Task ExecuteRequestAsync(string context, byte[] buffer, int offset, int count, System.IO.Stream resultStream)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Close(false) leaves m_Suspended unchanged, so OnDisconnect fires only for failures
        /// outside suspension; exceptions thrown by the callback are swallowed.
        /// </summary>
        private void CloseAndCleanUp()
        {
            this.Close(false);

            if (!this.m_Suspended)
            {
                // Copied to a local so that a concurrent RegisterDriverCallback cannot null the
                // field between the check and the call.
                var callbacks = this.m_EventCallbacks;
                if (callbacks != null)
                {
                    try
                    {
                        callbacks.OnDisconnect();
                    }
                    catch { }
                }
            }
        }

        #endregion
        #region IRalrovoSerializable implementation

        /// <summary>
        /// A missing list sets the parameters to null, so a list must be read before the port is
        /// opened or ToString is called.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            IList<SerialConnectionParams> pars;
            pars = reader.ReadListOfObjects<SerialConnectionParams>("http://dev.vendor.example/rt2com", "pars", "p");
            if (pars != null)
            {
                this.m_Params = pars.ToArray<SerialConnectionParams>();
            }
            else
            {
                this.m_Params = null;
            }
        } 

        /// <summary>
        /// Writes nothing when the sets are null, so an empty channel is written back without a
        /// list.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (this.m_Params != null)
            {
                writer.WriteListOfObjects<SerialConnectionParams>(
                    "http://dev.vendor.example/rt2com",
                    "pars",
                    "p",
                    this.m_Params);
            }
        }
        
        public string DefaultName => "SerialComChan";
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        #endregion
        #region localy used properties and methods
        IAsyncChannelEvents m_EventCallbacks;
        /// <summary>
        /// Replaces any earlier callbacks; passing null stops OnDisconnect notifications.
        /// </summary>
        public void RegisterDriverCallback(IAsyncChannelEvents eventCallbacks)
        {
            this.m_EventCallbacks = eventCallbacks;
        }

        /// <summary>
        /// Names the channel by the first set's port name.
        /// </summary>
        public override string ToString()
        {
            return this.m_Params[0].PortName;
        }

        private void CheckInvalidState()
        {
            if (this.m_Suspended)
            {
                throw new InvalidOperationException("Channel is in suspended state.");
            }
        }

        public void Destroy()
        {
        }
        #endregion
    }
}
