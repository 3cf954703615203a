using System;
using System.Globalization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.FenteVo.UnitConfiguration
{
    /// <summary>
    /// Represents an item in history map table
    /// </summary>
    [SerializationGuid("5B1BC91F-3405-46A2-8297-8D6D3B940B5F")]
    public class HistoryMapItem : IRalrovoSerializable
    {
        /// <summary>
        /// Gets or sets identification of value in history
        /// </summary>
        public uint HistoryId { get; set; }

        /// <summary>
        /// Gets or sets the number of communications object
        /// </summary>
        public ushort ComObjNumber { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryMapItem"/> class
        /// </summary>
        /// <param name="histId">History ID</param>
        /// <param name="comObjNumber">Number of Communications object</param>
        public HistoryMapItem(uint histId, ushort comObjNumber)
        {
            // The constructor takes the history ID first and the number second, the opposite of
            // the property order.
            ComObjNumber = comObjNumber;
            HistoryId = histId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryMapItem"/> class
        /// </summary>
        public HistoryMapItem()
        {
        }

        /// <summary>
        /// Preferred root element name.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return "histMap";
            }
        }

        /// <summary>
        /// Gets type specific identifier.
        /// </summary>
        public Guid TypeId 
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Deserializes instance of object.
        /// </summary>
        /// <param name="reader">Reader of XML content.</param>
        public void ReadFrom(IReader reader)
        {
            // A missing attribute gives 0; number 0 never matches a loaded object, so that entry
            // is dropped on load.
            HistoryId = reader.ReadValueAsAttribute<uint>(ConfigurationTable.ConfigTableFileXmlNamespace, "hi", 0);
            ComObjNumber = reader.ReadValueAsAttribute<ushort>(ConfigurationTable.ConfigTableFileXmlNamespace, "nr", 0);
        }

        /// <summary>
        /// Serializes instance of object.
        /// </summary>
        /// <param name="writer">Writer for XML content.</param>
        public void WriteTo(IWriter writer)
        {
            // Attribute names here must match those read in ReadFrom.
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, "hi", HistoryId);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, "nr", ComObjNumber);
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The value of this instance formatted in a string</returns>
        public override string ToString()
        {
            // Gives "historyId-number", for example "5001-120".
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", HistoryId, ComObjNumber);
        }
    }
}
