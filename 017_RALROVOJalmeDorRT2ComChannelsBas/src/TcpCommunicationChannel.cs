using RALROVO.Core.Networking.Tcp.Server;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.Core.License;
using Socket = System.Net.Sockets.Socket;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    /// <summary>
    /// Реализует интерфейс <see cref="IAsyncCommunicationChannel"/> и дает возможность работы
    /// по TCP/IP протоколу.
    /// </summary>
    [SerializationGuid("BA140912-5CED-4B62-A400-6F16BDF87171")]
    public class TcpCommunicationChannel : IAsyncCommunicationChannel
    {
        /// <summary>
        /// The license is checked once, before the first TCP channel is used.
        /// </summary>
        static TcpCommunicationChannel()
        {
            ProductLicense.CheckModuleLicense(null, true, true);
        }

        private TcpConnectionParams[] m_Params;
        private IAsyncChannelEvents m_EventCallbacks;
        /// <summary>
        /// A single event-args holder is shared by connect, receive and send, so only one socket
        /// operation may run at a time. Its buffer is reset after each call so it does not keep the
        /// caller's array.
        /// </summary>
        private SocketAwaitable m_Awaitable;
        private Socket m_Socket;
        private volatile bool m_Suspended;
        /// <summary>
        /// True while OnConnect runs. It lets the callback use this channel for handshake traffic
        /// without recursing into a new connect.
        /// </summary>
        private volatile bool m_ServingOnConnect;

        /// <summary>
        /// Возвращает набор параметров установленных на данный канал. Как правило
        /// используется только первый набор.
        /// </summary>
        public TcpConnectionParams[] ConnectionParameters { get { return m_Params; } }

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see mref="TcpCommunicationChannel"/>.
        /// </summary>
        public TcpCommunicationChannel() { }

        /// <summary>
        /// Создает новый экземпляр <see mref="TcpCommunicationChannel"/> с указанными параметрами соединения.
        /// </summary>
        /// <param name="connParamSet">Набор параметров связи. Как правило используется только
        /// первый набор.</param>
        public TcpCommunicationChannel(TcpConnectionParams[] connParamSet)
        {
            if (connParamSet == null)
                connParamSet = new TcpConnectionParams[0];
            m_Params = connParamSet;
            Init();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Requires being called before any I/O, because m_Awaitable is created only here. It also
        /// clears the suspended state.
        /// </summary>
        public void Init()
        {
            m_Suspended = false;
            if (m_Awaitable == null)
                m_Awaitable = new SocketAwaitable();
        }

        public object GetSpecificInfo(string key)
        {
            return null;
        }

        private void CheckInvalidState()
        {
            if (m_Suspended)
                throw new InvalidOperationException("Channel is in suspended state.");
        }

        private async Task OpenAsync()
        {
            if (m_ServingOnConnect)
                return;

            CheckInvalidState();

            if (m_Socket == null)
            {
                // Only IPv4 sockets are created, and the host is resolved through DnsEndPoint.
                m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Clears any buffer left over from a previous use, because a connect must not
                // carry data.
                m_Awaitable.m_EventArgs.SetBuffer(null, 0, 0);
                m_Awaitable.m_EventArgs.RemoteEndPoint = new DnsEndPoint(m_Params[0].Host, m_Params[0].Port);
                // Устанавливаем соединение.
                await m_Socket.ConnectAsync(m_Awaitable);
                // The driver gets its OnConnect after every new connection. Reconnecting after a
                // drop also triggers it.
                if (m_EventCallbacks != null)
                {
                    m_ServingOnConnect = true;
                    try
                    {
                        await m_EventCallbacks.OnConnect();
                    }
                    finally
                    {
                        m_ServingOnConnect = false;
                    }
                }
            }
        }

        /// <summary>
        /// A zero-byte receive means the peer closed, and it is reported as ConnectionAborted. Any
        /// failure drops the socket so the next call reconnects.
        /// </summary>
        public async Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            try
            {
                await OpenAsync();
                m_Awaitable.m_EventArgs.SetBuffer(buffer, offset, count);
                // Each receive is bounded by the first parameter set's ReadTimeout, which is at
                // least 2 s.
                await m_Socket.ReceiveAsync(m_Awaitable, m_Params[0].ReadTimeout);
                var bytesTransferred = m_Awaitable.m_EventArgs.BytesTransferred;
                if (bytesTransferred == 0)
                    throw new SocketException((int)SocketError.ConnectionAborted);
                return bytesTransferred;
            }
            catch
            {
                DisconnectAndCleanUp();
                throw;
            }
            finally
            {
                m_Awaitable.m_EventArgs.SetBuffer(null, 0, 0);
            }
        }

        /// <summary>
        /// Loops until count bytes have arrived. Only time spent inside receive calls counts toward
        /// timeout, and a zero timeout means no overall limit.
        /// </summary>
        public async Task ReadBlockAsync(byte[] buffer, int offset, int count, TimeSpan timeout)
        {
            try
            {
                await OpenAsync();
                int totalLen = 0;
                TimeSpan totalReadTime = TimeSpan.Zero;
                do
                {
                    m_Awaitable.m_EventArgs.SetBuffer(buffer, offset + totalLen, count - totalLen);
                    var readStart = DateTime.UtcNow;
                    await m_Socket.ReceiveAsync(m_Awaitable, m_Params[0].ReadTimeout);
                    totalReadTime += DateTime.UtcNow - readStart;
                    var bytesTransferred = m_Awaitable.m_EventArgs.BytesTransferred;
                    if (bytesTransferred == 0)
                        throw new SocketException((int)SocketError.ConnectionAborted);
                    // The check happens after a read completes, so bytes just received are
                    // discarded when the total exceeds timeout.
                    if (timeout != TimeSpan.Zero && totalReadTime > timeout)
                        throw new SocketException((int)SocketError.TimedOut);
                    totalLen += bytesTransferred;
                } while (totalLen < count);
            }
            catch
            {
                DisconnectAndCleanUp();
                throw;
            }
            finally
            {
                m_Awaitable.m_EventArgs.SetBuffer(null, 0, 0);
            }
        }

        /// <summary>
        /// Sends until count bytes are accepted. The buffer window moves past the bytes already
        /// accepted, so a partial send continues where it stopped.
        /// </summary>
        public async Task WriteAsync(byte[] buffer, int offset, int count)
        {
            try
            {
                await OpenAsync();
                int totalSent = 0;
                do
                {
                    m_Awaitable.m_EventArgs.SetBuffer(buffer, offset + totalSent, count - totalSent);
                    await m_Socket.SendAsync(m_Awaitable);
                    int bytesTransferred = m_Awaitable.m_EventArgs.BytesTransferred;
                    if (bytesTransferred == 0)
                        throw new SocketException((int)SocketError.ConnectionAborted);
                    totalSent += bytesTransferred;
                } while (totalSent < count);
            }
            catch
            {
                DisconnectAndCleanUp();
                throw;
            }
            finally
            {
                m_Awaitable.m_EventArgs.SetBuffer(null, 0, 0);
            }
        }

        public Task ExecuteRequestAsync(string context, byte[] buffer, int offset, int count, Stream resultStream)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ожидает наличия данных для чтения в канале.
        /// </summary>
        /// <param name="timeout">Максимально допустимое время ожидания данных в канале.</param>
        /// <returns>Значение true – в канале возникли данные для чтения; false – превышен интервал ожидания.</returns>
        /// <remarks>Медод зависает только до того, как в канале возникнут данные.</remarks>
        public Task<bool> WaitForDataAsync(TimeSpan timeout)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Очищает входной буфер от пришедших данных.
        /// </summary>
        /// <remarks>Реализация может им пользоваться каждый раз при инициализации чтения данных с channel'а.
        /// </remarks>
        public Task ClearInputAsync()
        {
            throw new NotSupportedException();
        }

        public void IoControl(int requestCode, int value)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Unlike Close, this raises OnDisconnect, which is skipped when the channel is suspended.
        /// Errors from the close itself and from the callback are ignored.
        /// </summary>
        private void DisconnectAndCleanUp()
        {
            try{ if (m_Socket != null) m_Socket.Close(); }
            catch { }
            m_Socket = null;
    
            if (!m_Suspended)
            {
                try
                {
                    if (m_EventCallbacks != null)
                        m_EventCallbacks.OnDisconnect();
                }
                catch { } // Если делегат как-то ошибся, то может быть ошибка, но дальше все равно будет тоже самое
            }
        }

        /// <summary>
        /// With suspend set to true, further opens are blocked until Init. Both modes drop the
        /// socket, and a null socket is covered by the empty catch.
        /// </summary>
        public void Close(bool suspend)
        {
            if (suspend)
                m_Suspended = true;

            try { m_Socket.Close(); }
            catch { }
            finally { m_Socket = null; }
        }

        #endregion

        #region IRalrovoSerializable

        /// <summary>
        /// Загружает данные в данный объект из указанного источника.
        /// </summary>
        /// <param name="reader">Интерфейс для чтения из источника.</param>
        /// <remarks>
        /// Параметр <paramref name="reader"/> содержит объект источника (xml), из которого нужно считать данные.
        /// Важно правильно работать с параметром <paramref name="reader"/>:
        /// нужно точно считать все теги, относящиеся к данному объекту таким образом,
        /// чтобы после окончания считывания текущий тег стал тегом завершения данного объекта.
        /// </remarks>
        public void ReadFrom(IReader reader)
        {
            var parList = reader.ReadListOfObjects<TcpConnectionParams>("http://schemas.example/rt2com", "pars", "p");
            if (parList != null)
                m_Params = parList.ToArray();
            else
                m_Params = null;
        }

        /// <summary>
        /// Сохраняет данные данного объекта в указанном потребителе данных.
        /// </summary>
        /// <param name="writer">Интерфейс записи в источник.</param>
        public void WriteTo(IWriter writer)
        {
            if (m_Params != null)
                writer.WriteListOfObjects("http://schemas.example/rt2com", "pars", "p", m_Params);
        }

        /// <summary>
        /// Получает или задает имя тега по умолчанию для данного объекта.
        /// </summary>
        /// <remarks>Если имя тега не указано при сериализации, тогда данный объект будет сериализован
        /// с данным именем тега.
        /// Если необходимо чтобы реализация не использовалась в качестве элемента коллекции,
        /// тогда ошибка десериализации будет в случае если имя тега не совпадет с именем,
        /// указанным в коллекции (при условии, что для элемента коллекции нет переопределения имен тегов).
        /// </remarks>
        public string DefaultName
        {
            get { return "tcpComChan"; }
        }

        /// <summary>
        /// Получает независимый идентификатор типа.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Регистрирует у драйвера интерфейс для оповещения его о ошибках.
        /// </summary>
        /// <param name="eventCallbacks">Объект, реализующий интерфейс <see cref="IAsyncChannelEvents"/> для оповещения драйвера о возникших ошибках в канале связи.
        /// <example>Сервер мог отключиться или любое другое подобное событие.</example>
        /// </param>
        public void RegisterDriverCallback(IAsyncChannelEvents eventCallbacks)
        {
            m_EventCallbacks = eventCallbacks;
        }

        public void Destroy()
        {
            // Throws if Init never ran, because m_Awaitable is created there.
            m_Awaitable.Dispose();
        }

        #endregion 
    }
}
