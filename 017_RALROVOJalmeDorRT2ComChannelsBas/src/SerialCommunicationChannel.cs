using RALROVO.Core.Multithreading.AsyncSleep;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Core.License;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    /// <summary>
    /// Реализует интерфейс <see cref="IAsyncCommunicationChannel"/> и дает возможность работы
    /// по последовательному порту связи (с COM портом).
    /// </summary>
    [SerializationGuid("CA855C86-DB50-4FB0-B1FF-8EECA1B90C77")]
    public class SerialCommunicationChannel : IAsyncCommunicationChannel
    {
        /// <summary>
        /// One completed task is shared by every call, so the synchronous OpenAsync does not
        /// allocate a task each time.
        /// </summary>
        private static readonly Task m_CachedCompletedTask = Task.FromResult(0);

        /// <summary>
        /// The license check runs once, in the type initializer, before any serial channel exists.
        /// </summary>
        static SerialCommunicationChannel()
        {
            ProductLicense.CheckModuleLicense(null, true, true);
        }

        /// <summary>
        /// Код запроса управления на установку флага четности <see cref="Parity"/>.
        /// </summary>
        public const int Ioctl_SetParity = 1;
        /// <summary>
        /// Код запроса управления на установку скорости соединения.
        /// </summary>
        public const int Ioctl_SetBaudRate = 2;
        /// <summary>
        /// Код запроса управления на установку/сброс сигнала RTS.
        /// </summary>
        public const int Ioctl_SetRts = 3;
        /// <summary>
        /// Код запроса управления на установку/сброс сигнала DTR.
        /// </summary>
        public const int Ioctl_SetDtr = 4;

        /// <summary>
        /// Once set, every open attempt throws until Init clears it. It also suppresses
        /// OnDisconnect notifications.
        /// </summary>
        private volatile bool m_Suspended;

        /// <summary>
        /// Drives the 50 ms polling delay in WaitForDataAsync.
        /// </summary>
        private Sleeper m_Sleeper = new Sleeper();

        private SerialPort m_SerialPort;
        private SerialConnectionParams[] m_Params;
        private IAsyncChannelEvents m_EventCallbacks;

        /// <summary>
        /// Возвращает набор параметров установленных на данный канал. Как правило
        /// используется только первый набор.
        /// </summary>
        public SerialConnectionParams[] ConnectionParameters { get { return m_Params; } }

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="SerialCommunicationChannel"/>.
        /// </summary>
        public SerialCommunicationChannel() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="SerialCommunicationChannel"/> с указанными
        /// параметрами соединения.
        /// </summary>
        /// <param name="connParamSet">Набор параметров связи. Как правило используется только
        /// первый набор.</param>
        public SerialCommunicationChannel(SerialConnectionParams[] connParamSet)
        {
            // A null set becomes empty, and OpenAsync then fails on m_Params[0].
            if (connParamSet == null)
                connParamSet = new SerialConnectionParams[0];
            m_Params = connParamSet;
            Init();
        }

        #endregion

        #region Public Methods

        public void Init()
        {
            m_Suspended = false;
        }

        public object GetSpecificInfo(string key)
        {
            return null;
        }

        #region Connection

        /// <summary>
        /// Opens the port lazily on first use, using only the first parameter set. Despite the
        /// name, it runs synchronously.
        /// </summary>
        private Task OpenAsync()
        {
            CheckInvalidState();
            // The SerialPort object is kept across suspend and reused, so only its Open call is
            // repeated.
            if (m_SerialPort == null)
            {
                m_SerialPort = new SerialPort(
                    m_Params[0].PortName,
                    m_Params[0].BaudRate,
                    m_Params[0].Parity,
                    m_Params[0].DataBits,
                    m_Params[0].StopBits);

                m_SerialPort.Handshake = m_Params[0].Handshake;
                m_SerialPort.ReadTimeout = (int)m_Params[0].ReadTimeout.TotalMilliseconds;
            }

            try
            {
                if (!m_SerialPort.IsOpen)
                    m_SerialPort.Open();
            }
            catch
            {
                // A failed Open disposes the port object and notifies the driver, unless
                // suspended, before the exception is rethrown.
                CloseAndCleanUp();
                throw;
            }

            return m_CachedCompletedTask;
        }

        /// <summary>
        /// With suspend set to true, the port is closed but the object is kept and later opens are
        /// blocked. With false, the object is dropped so the next open recreates it from the
        /// parameters.
        /// </summary>
        public void Close(bool suspend)
        {
            if (suspend)
                m_Suspended = true;

            if (m_SerialPort != null)
            {
                try
                {
                    m_SerialPort.Close();
                }
                catch { } // Можно игнорировать ошибку закрытия не открытого порта

                if (!suspend)
                    m_SerialPort = null;
            }
        }

        #endregion

        /// <summary>
        /// Очищает входной буфер от пришедших данных.
        /// </summary>
        /// <remarks>Реализация может им пользоваться каждый раз при инициализации чтения данных с channel'а.
        /// </remarks>
        public async Task ClearInputAsync()
        {
            await OpenAsync();
            try
            {
                m_SerialPort.DiscardInBuffer();
            }
            catch
            {
                // При любой внутренней ошибке выполняем закрытие порта и сброс ресурсов.
                CloseAndCleanUp();
                throw;
            }
        }

        /// <summary>
        /// Only InvalidOperationException and ObjectDisposedException tear the port down. Other
        /// errors, such as timeouts, propagate and leave it open.
        /// </summary>
        public async Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            await OpenAsync();
            try
            {
                return await m_SerialPort.BaseStream.ReadAsync(buffer, offset, count);
            }
            catch (Exception ex)
            {
                if (ex is InvalidOperationException || ex is ObjectDisposedException)
                    // При любой внутренней ошибке выполняем закрытие порта и сброс ресурсов.
                    CloseAndCleanUp();
                throw;
            }
        }

        /// <summary>
        /// This polls up to 11 times, each time waiting for data and then reading whatever has
        /// arrived, capped to the bytes still missing.
        /// </summary>
        public async Task ReadBlockAsync(byte[] buffer, int offset, int count, TimeSpan timeout)
        {
            await OpenAsync();
            try
            {
                int attemptNo = 0;
                int totalLength = 0;
                // Each wait is one tenth of timeout, with a minimum of 50 ms. For example, 2 s
                // gives 200 ms waits and 11 rounds, about 2.2 s in total. 300 ms gives 50 ms
                // waits.
                var waitTime = TimeSpan.FromMilliseconds(Math.Max(timeout.TotalMilliseconds/10, 50));
                do
                {
                    if (await WaitForDataAsync(waitTime))
                    {
                        // Reading at most BytesToRead keeps the call from blocking for bytes that
                        // have not arrived yet.
                        var len = await m_SerialPort.BaseStream.ReadAsync(buffer, offset, Math.Min(m_SerialPort.BytesToRead, count - totalLength));
                        offset += len;
                        totalLength += len;
                    }
                    // The post-increment allows attempts 0 to 10 before timing out, even if bytes
                    // are still arriving.
                    if (totalLength < count && attemptNo++ == 10)
                        throw new TimeoutException("ReadBlockAsync() timeout.");
                } while (totalLength < count);
            }
            catch (Exception ex)
            {
                if (ex is InvalidOperationException || ex is ObjectDisposedException)
                    // При любой внутренней ошибке выполняем закрытие порта и сброс ресурсов.
                    CloseAndCleanUp();
                throw;
            }
        }

        public async Task WriteAsync(byte[] buffer, int offset, int count)
        {
            await OpenAsync();
            try
            {
                await m_SerialPort.BaseStream.WriteAsync(buffer, offset, count);
            }
            catch (Exception ex)
            {
                if (ex is InvalidOperationException || ex is ObjectDisposedException)
                    CloseAndCleanUp();
                throw;
            }
        }

        /// <summary>
        /// Ожидает наличия данных для чтения в канале.
        /// </summary>
        /// <param name="timeout">Максимально допустимое время ожидания данных в канале.</param>
        /// <returns>Значение true – в канале возникли данные для чтения; false – превышен интервал ожидания.</returns>
        /// <remarks>Медод зависает только до того, как в канале возникнут данные.</remarks>
        public async Task<bool> WaitForDataAsync(TimeSpan timeout)
        {
            await OpenAsync();
            // The number of 50 ms polls, rounded up. For example, 120 ms gives 3. Because the
            // post-decrement check runs one extra pass, up to 4 sleeps can happen before it
            // returns false.
            int waitIntervaCount = (int) Math.Ceiling(timeout.TotalMilliseconds/50d);

            try
            {
                do
                {
                    // The port exposes no event for incoming data, so its byte count has to be
                    // polled.
                    if (m_SerialPort.BytesToRead > 0)
                        return true;

                    await AsyncSleepHelper.TimeBase10ms.Sleep(m_Sleeper, 50); //!!! Из-за отсутствии события BytesToReadChanged вынуждены использовать таймаут
                } while (waitIntervaCount-- > 0);
            }
            catch (Exception ex)
            {
                if (ex is InvalidOperationException || ex is ObjectDisposedException)
                    // При любой внутренней ошибке выполняем закрытие порта и сброс ресурсов.
                    CloseAndCleanUp();
                throw;
            }
            return false;
        }
        
        /// <summary>
        /// Applies a runtime setting change to the open port. Unknown request codes are ignored.
        /// </summary>
        public void IoControl(int requestCode, int value)
        {
            // Not awaited, because OpenAsync completes synchronously. If opening throws, the
            // exception propagates from here rather than being caught below.
            OpenAsync();
            try
            {
                switch (requestCode)
                {
                    case Ioctl_SetParity:
                        if (m_SerialPort != null)
                            m_SerialPort.Parity = (Parity)value;
                        break;
                    case Ioctl_SetBaudRate:
                        if (m_SerialPort != null)
                            m_SerialPort.BaudRate = value;
                        break;
                    // Any value other than 1 clears the signal.
                    case Ioctl_SetRts:
                        if (m_SerialPort != null)
                            m_SerialPort.RtsEnable = (value == 1);
                        break;
                    case Ioctl_SetDtr:
                        if (m_SerialPort != null)
                            m_SerialPort.DtrEnable = (value == 1);
                        break;
                }
            }
            catch
            {
                // A failed setting change closes the port and raises OnDisconnect, but the
                // exception is swallowed.
                CloseAndCleanUp();
            }
        }

        public Task ExecuteRequestAsync(string context, byte[] buffer, int offset, int count, System.IO.Stream resultStream)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Always releases the port object. The driver is told about the disconnect only when the
        /// close was not a requested suspend.
        /// </summary>
        private void CloseAndCleanUp()
        {
            Close(suspend: false);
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
            var parList = reader.ReadListOfObjects<SerialConnectionParams>("http://schemas.example/rt2com", "pars", "p");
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
            get { return "SerialComChan"; }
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

        /// <summary>
        /// Throws when m_Params is null or empty.
        /// </summary>
        public override string ToString()
        {
            return m_Params[0].PortName;
        }

        private void CheckInvalidState()
        {
            if (m_Suspended)
                throw new InvalidOperationException("Channel is in suspended state.");
        }

        public void Destroy() { }

        #endregion 
    }
}
