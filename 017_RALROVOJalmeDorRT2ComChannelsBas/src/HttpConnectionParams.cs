using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    /// <summary>
    /// One HTTP endpoint entry as stored in configuration. Only BaseUrl is read by the channel, and
    /// only from the first entry in the set.
    /// </summary>
    [SerializationGuid("D1CB30DD-90F2-454D-8AE3-03CFD2BC67DA")]
    public struct HttpConnectionParams : IRalrovoSerializable
    {
        public string BaseUrl;
        public int Priority;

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
            get { return "httpParams"; }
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
            // A missing baseUrl attribute loads as an empty string, and new Uri rejects that when
            // the channel builds its HttpClient.
            BaseUrl = reader.ReadValueAsAttribute<string>("http://schemas.example/rt2com", "baseUrl", String.Empty);
            // Priority is saved and loaded with the entry, but nothing shown here reads it.
            Priority = reader.ReadValueAsAttribute<int>("http://schemas.example/rt2com", "prior", 0);
        }

        /// <summary>
        /// Сохраняет данные данного объекта в указанном потребителе данных.
        /// </summary>
        /// <param name="writer">Интерфейс записи в источник.</param>
        public void WriteTo(IWriter writer)
        {
            // Attribute names must match ReadFrom exactly, or the saved value is lost when it is
            // loaded back.
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "baseUrl", BaseUrl);
            writer.WriteValueAsAttribute("http://schemas.example/rt2com", "prior", Priority);
        }

        #endregion
    }
}
