namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Дескриптор фильтра данных <see cref="DataFilter"/>. Состоит из уникального идентификатора (<see cref="Id"/>) и имени (<see cref="Name"/>).
    /// </summary>
    public struct DataFilterDescriptor
    {
        /// <summary>
        /// Уникальный идентификатор фильтра данных <see cref="DataFilter"/>.
        /// </summary>
        public System.Guid Id;

        /// <summary>
        /// Имя фильтра данных <see cref="DataFilter"/>.
        /// </summary>
        public string Name;

        /// <summary>
        /// Конструктор типа - создаёт новую структуру типа дескриптора из его специфических свойств.
        /// </summary>
        /// <param name="id">Уникальный идентификатор фильтра данных <see cref="DataFilter"/>.
        /// </param>
        /// <param name="name">Имя фильтра данных <see cref="DataFilter"/>.
        /// </param>
        public DataFilterDescriptor(System.Guid id, string name)
        {
            // Id and Name are taken as given, with no check on either, so a null name or an empty
            // Guid is stored unchanged.
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Метод, преобразующий структуру данных типа <see cref="DataFilterDescriptor"/> в строку (имя
        /// и значение Guid идентификатора).
        /// </summary>
        /// <returns>Строковое значение объекта типа <see cref="DataFilterDescriptor"/> (имя и значение Guid идентификатора).
        /// </returns>
        public override string ToString()
        {
            // Gives a result such as "Pump [Id: <guid>]", using the Guid's default "D" format.
            return $"{Name} [Id: {Id}]";
        }
    }

    /// <summary>
    /// Базовый класс для хранилища параметров данных фильтра <see cref="DataFilter"/>.
    /// </summary>
    public abstract class DataFilterParameter : Core.Persistence.Serialization.IRalrovoSerializable
    {
        /// <summary>
        /// Имя тега XML, используемого для сериализации. 
        /// </summary>
        public string DefaultName { get { return "df"; } }

        /// <summary>
        /// Уникальный идентификатор сериализуемого объекта (как сделать его уникальным, можно изучить по описанию <see cref="SerializationGuidAttribute"/>.
        /// Не рекомендуется переопределять метод, при реализации множественного наследования он может помочь при прямом определении идентификатора
        /// типа <see cref="TypeId"/> (пока это единственный способ обеспечить совместимость между разными версиями класса одной иерархии наследования
        /// реализаций <see cref="IRalrovoSerializable"/>).
        /// </summary>
        public virtual System.Guid TypeId { get { return Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        /// <summary>
        /// Метод, заполняющий свойства типа данными ридера <see cref="IReader"/>.
        /// </summary>
        public abstract void ReadFrom(Core.Persistence.Serialization.IReader reader);

        /// <summary>
        /// Метод, производящий сериализацию объекта типа в объект-писатель <see cref="IWriter"/>.
        /// </summary>
        public abstract void WriteTo(Core.Persistence.Serialization.IWriter writer);
    }
}
