using RALROVO.Core.Persistence.Serialization;
using System;
using System.IO.Ports;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    /// <summary>
    /// Serial port settings for one connection. The defaults applied on load are 9600 baud, 8 data
    /// bits, no parity, one stop bit, no handshake and a 3 s read timeout.
    /// </summary>
    [SerializationGuid("1483FF83-EB3A-40F9-8C24-6B826685226B")]
    public struct SerialConnectionParams : IRalrovoSerializable
    {
        public string PortName;
        public Handshake Handshake;
        public Parity Parity;
        public StopBits StopBits;
        public Int32 BaudRate;
        public Int32 DataBits;
        /// <summary>
        /// Converted to whole milliseconds for SerialPort.ReadTimeout. For example, 3 s becomes
        /// 3000.
        /// </summary>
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
            get { return "SerialParams"; }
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
            // An empty port name is only rejected later, when the SerialPort is constructed.
            PortName = reader.ReadValueAsAttribute<string>("http://schemas.example/rt2com", "portName", String.Empty);
            Handshake = reader.ReadValueAsAttribute<Handshake>("http://schemas.example/rt2com", "handShake", Handshake.None);
            Parity = reader.ReadValueAsAttribute<Parity>("http://schemas.example/rt2com", "parity", Parity.None);
            StopBits = reader.ReadValueAsAttribute<StopBits>("http://schemas.example/rt2com", "stopBits", StopBits.One);
            // Defaults apply only when an attribute is absent. A stored value is taken as it is,
            // with no range check.
            BaudRate = reader.ReadValueAsAttribute<int>("http://schemas.example/rt2com", "baudRate", 9600);  
            DataBits = reader.ReadValueAsAttribute<int>("http://schemas.example/rt2com", "dataBits", 8);
            // This stays a TimeSpan in configuration. The channel narrows it to an int millisecond
            // count when it opens the port.
            ReadTimeout = reader.ReadValueAsAttribute<TimeSpan>("http://schemas.example/rt2com", "rTout", TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Сохраняет данные данного объекта в указанном потребителе данных.
        /// </summary>
        /// <param name="writer">Интерфейс записи в источник.</param>
        public void WriteTo(IWriter writer)
        {
            // Attribute names here must stay identical to the ones in ReadFrom for settings to
            // survive a save and reload.
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "portName", PortName);
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "handShake", Handshake);
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "parity", Parity);
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "stopBits", StopBits);
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "baudRate", BaudRate);
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "dataBits", DataBits);
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "rTout", ReadTimeout);
        }

        #endregion
    }
}
