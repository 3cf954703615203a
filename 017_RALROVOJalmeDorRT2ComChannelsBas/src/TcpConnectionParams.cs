using RALROVO.Core.Networking.Tcp.Server;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    /// <summary>
    /// TCP endpoint settings. The read timeout never drops below MinTimeout: values set through the
    /// property or loaded from configuration are raised to 2 s.
    /// </summary>
    [SerializationGuid("E4EE87FA-6AE6-44D1-886E-C11A1C0F3B9E")]
    public struct TcpConnectionParams : IRalrovoSerializable
    {
        public string Host;
        public int Port;
        public bool Ssl;
        public int Priority;
        /// <summary>
        /// A default-constructed struct holds zero here, because the clamp only runs in the setter.
        /// That is why WriteTo clamps again.
        /// </summary>
        private TimeSpan m_ReadTimeout;

        /// <summary>
        /// Минимальный возможный таймаут ожидания синхронного чтения. При сериализованных параметрах с меньшим таймаутом - устанавливается это значение - для того, чтобы исключить слишком малые таймауты.
        /// </summary>
        public static readonly TimeSpan MinTimeout = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Таймаут ожидания чтения по-умолчанию (15 секунд)
        /// </summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Таймаут ожидания синхронного чтения
        /// </summary>
        public TimeSpan ReadTimeout
        {
            get { return m_ReadTimeout; }
            set
            {
                // For example, 500 ms is stored as 2 s, while 20 s is kept.
                if (value >= MinTimeout)
                    m_ReadTimeout = value;
                else
                    m_ReadTimeout = MinTimeout;
            }
        }

        #region IRalrovoSerializable Members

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
            get { return "tcpParams"; }
        }

        /// <summary>
        /// Получает независимый идентификатор типа.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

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
            Host = reader.ReadValueAsAttribute<string>("http://schemas.example/rt2com", "host", String.Empty);
            Port = reader.ReadValueAsAttribute<int>("http://schemas.example/rt2com", "port", 0);
            Ssl = reader.ReadValueAsAttribute<bool>("http://schemas.example/rt2com", "ssl", false);
            Priority = reader.ReadValueAsAttribute<int>("http://schemas.example/rt2com", "prior", 0);
            // A missing attribute gives 15 s, and any value loaded below 2 s is lifted to 2 s by
            // the setter.
            ReadTimeout = reader.ReadValueAsAttribute<TimeSpan>("http://schemas.example/rt2com", "rTout", DefaultTimeout);
        }

        /// <summary>
        /// Сохраняет данные данного объекта в указанном потребителе данных.
        /// </summary>
        /// <param name="writer">Интерфейс записи в источник.</param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "host", Host);
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "port", Port);
            // The default argument lets the writer omit ssl when it is false.
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "ssl", Ssl, default (bool));
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "prior", Priority);

            // Clamps the timeout before saving, so a struct that never went through the setter
            // still saves at least 2 s. This also changes this copy of the struct.
            if (ReadTimeout < MinTimeout)
                ReadTimeout = MinTimeout;
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "rTout", ReadTimeout, default (TimeSpan));
        }

        #endregion
    }
}
