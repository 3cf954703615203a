using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    /// <summary>
    /// UDP endpoint settings. A missing read timeout loads as 30 s, and LocalPort 0 is omitted when
    /// saving.
    /// </summary>
    [SerializationGuid("C9DEB9B1-B74F-078B-4148-2F0ADAF35FAA")]
    public struct UdpConnectionParams : IRalrovoSerializable
    {
        public string Host;
        public int Port;
        public int LocalPort;
        public int Priority;
        public TimeSpan ReadTimeout;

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
            get { return "udpParams"; }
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
            // Stored separately from Port, and read back as 0 when absent.
            LocalPort = reader.ReadValueAsAttribute<int>("http://schemas.example/rt2com", "lport", 0);
            Priority = reader.ReadValueAsAttribute<int>("http://schemas.example/rt2com", "prior", 0);
            ReadTimeout = reader.ReadValueAsAttribute<TimeSpan>("http://schemas.example/rt2com", "rTout", TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Сохраняет данные данного объекта в указанном потребителе данных.
        /// </summary>
        /// <param name="writer">Интерфейс записи в источник.</param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "host", Host);
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "port", Port);
            // Passing 0 as the default means a zero local port is not written, and on load an
            // absent attribute comes back as 0 again.
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "lport", LocalPort, 0);
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "prior", Priority);
            // No default is given here, so the timeout is always written, unlike lport.
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "rTout", ReadTimeout);
        }

        #endregion
    }
}
