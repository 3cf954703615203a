using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Converts between the struct and its DpId text only; reference ids are never carried through
    /// this converter.
    /// </summary>
    internal class DpIdWithFilterIdReferencesTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Reports strings as a source, matching ConvertFrom, which handles only strings
            // and leaves other values to the base class.
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            // A string becomes a struct with only DpId set and ReferenceIds left null; a malformed
            // GUID string makes XmlConvert throw FormatException.
            if (s != null)
                return new DpIdWithFilterIdReferences { DpId = XmlConvert.ToGuid(s) };

            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only DpId is written out, so a string round trip drops any reference ids.
            if (destinationType == typeof(string))
                return XmlConvert.ToString(((DpIdWithFilterIdReferences)value).DpId);

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Объединяет идентификатор <see cref="DataPoint"/> с соответствующими ему идентификаторами фильтров <see cref="DataFilter"/>, которые
    /// позволили отфильтровать данный <see cref="DataPoint"/>.
    /// </summary>
    [TypeConverter(typeof(DpIdWithFilterIdReferencesTypeConverter))]
    [SerializationGuid("0758871F-C5E8-45B8-A8CE-9ACB69BA1680")]
    public struct DpIdWithFilterIdReferences : ISerializableAsValueWithAttributes
    {
        /// <summary>
        /// Составляет список идентификаторов <see cref="DataFilter"/> таким образом, чтобы их можно было добавить как часть списка.
        /// </summary>
        /// <param name="referenceId">Ссылка на идентификатор <see cref="DataFilter"/>для списка идентификаторов <see cref="ReferenceIds"/>.</param>
        public void AddReferenceId(int referenceId)
        {
            // A default struct has a null set, so the set is created lazily on the first add.
            if (ReferenceIds == null)
                ReferenceIds = new HashSet<int>();

            // HashSet ignores duplicates, so adding the same filter id twice keeps a single entry.
            ReferenceIds.Add(referenceId);
        }

        /// <summary>
        /// Список ссылочных идентификаторов на фильтры <see cref="DataFilter"/>
        /// </summary>
        public HashSet<int> ReferenceIds;
        /// <summary>
        /// Идентификатор <see cref="DataPoint"/>
        /// </summary>
        public Guid DpId;

        /// <summary>
        /// Имя тега XML, используемого для сериализации.
        /// </summary>
        public string DefaultName { get { return "dpIdrefId"; } }

        /// <summary>
        /// Уникальный идентификатор сериализуемого объекта (как сделать его уникальным, можно изучить по описанию <see cref="SerializationGuidAttribute"/>.
        /// </summary>
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        /// <summary>
        /// Данное свойство используется компонентами сериализации для сохранения объекта в виде встроенного текстового значения родительского тега.
        /// </summary>
        /// <remarks>
        /// Данное свойство используется компонентами сериализации для сохранения объекта в виде встроенного текстового значения родительского тега.
        /// Таким образом, свойства класса, реализующего данный интерфейс, не соответствуют атрибутам объекта в XML документе (объект представляется как
        /// текстовое значение). Класс данного типа в XML документе должен содержать только одно свойство (другое будет проигнорировано и не сохранится
        /// в XML документе): нижерасположенное свойство <see cref="DpId"/>.
        /// </remarks>
        public bool SerializingAsValue
        {
            set { m_SerializingAsValue = value; }
        }

        private bool m_SerializingAsValue;

        /// <summary>
        /// Метод, заполняющий свойства типа данными <see cref="IReader"/>.
        /// </summary>
        /// <param name="reader">Объект-читатель (<see cref="IReader"/>).
        /// </param>
        public void ReadFrom(IReader reader)
        {
            // Ids are stored as one ';'-separated attribute; empty entries are dropped, so an
            // absent or empty attribute gives an empty array.
            string[] referenceIds = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/datapoints", "refIds", string.Empty)?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (referenceIds != null)
            {
                ReferenceIds = new HashSet<int>();
                for (int i = 0; i < referenceIds.Length; i++)
                {
                    int referenceId;
                    // Entries that do not parse as invariant-culture integers are skipped silently
                    // rather than failing the whole read.
                    if (int.TryParse(referenceIds[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out referenceId))
                    {
                        ReferenceIds.Add(referenceId);
                    }
                }
            }

            // In value mode DpId is carried as the parent tag's text, so the dpId element is read
            // and written only otherwise.
            if (!m_SerializingAsValue)
                DpId = reader.ReadValueAsElement<Guid>("http://dev.vendor.example/scada/datapoints", "dpId", Guid.Empty);
        }

        /// <summary>
        /// Метод, производящий сериализацию объекта типа в объект-писатель <see cref="IWriter"/>.
        /// </summary>
        /// <param name="writer">Объект-писатель <see cref="IWriter"/>.
        /// </param>
        public void WriteTo(IWriter writer)
        {
            if (ReferenceIds != null)
            {
                // Written as invariant XML integers joined by ';', which matches the split in
                // ReadFrom; for example {3, 7} is written as "3;7".
                string refIds = string.Join(";", ReferenceIds.Select(i =>
                {
                    return XmlConvert.ToString(i);
                }));
                writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "refIds", refIds);
            }

            if (!m_SerializingAsValue)
                writer.WriteValueAsElement("http://dev.vendor.example/scada/datapoints", "dpId", DpId);
        }
    }
}
