using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.FenteVo.UnitConfiguration
{
    /// <summary>
    /// Represents FenteVo communications object description.
    /// </summary>
    [SerializationGuid("876B1C4C-1A56-4604-BE9A-3A134C29159E")]
    public class CommunicationObjectDescription : IRalrovoSerializable
    {
        /// <summary>
        /// Communications object number from the controllers point of view.
        /// </summary>
        public ushort ComObjNumber { get; set; }

        /// <summary>
        /// Name of the communication object.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Array dimensions like "[accDim_Para_StartStop]" or "[nMsg_InCom]".
        /// </summary>
        public string Dimension { get; set; }

        /// <summary>
        /// Communications object data type.
        /// </summary>
        public FenteVoComObjType Type { get; set; }

        /// <summary>
        /// Communications object access rights.
        /// </summary>
        public FenteVoVarAccess Access { get; set; }

        /// <summary>
        /// Count of decimal places.
        /// </summary>
        public int DecimalPlaces { get; set; }

        /// <summary>
        /// Names of bits. Bit0, Bit1, and so on. MSB first (MSBxx...B3 B2 B1 B0),
        /// like: {"Sunday","Monday","Tuesday","Wednesday","Thurssday","Friday","Saturday", null}.
        /// </summary>
        public string[] BitNames { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationObjectDescription"/> class.
        /// </summary>
        /// <param name="comObjNumber">Communications object number.</param>
        /// <param name="name">Communications object name.</param>
        /// <param name="dimension">Communications object dimension.</param>
        /// <param name="type">Communications object type.</param>
        /// <param name="access">Communications object access rights.</param>
        /// <param name="decimalPlaces">Count of decimal places.</param>
        public CommunicationObjectDescription(ushort comObjNumber, string name, string dimension, FenteVoComObjType type, FenteVoVarAccess access, int decimalPlaces)
        {
            // Only stores the values; the number is not checked against zero or the reserved
            // internal numbers, and bit names stay null until set.
            ComObjNumber = comObjNumber;
            Name = name;
            Dimension = dimension;
            Type = type;
            Access = access;
            DecimalPlaces = decimalPlaces;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationObjectDescription"/> class.
        /// </summary>
        public CommunicationObjectDescription()
        {
        }

        /// <summary>
        /// Prefered root element name.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return "comObj";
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
            // Any failure while reading leaves the object with number 0, which
            // ConfigurationTable.ReadFrom filters out, so one damaged entry drops only that entry
            // instead of failing the whole table.
            try
            {
                ComObjNumber = reader.ReadValueAsAttribute<ushort>(ConfigurationTable.ConfigTableFileXmlNamespace, "nr", 0);
                Name = reader.ReadValueAsAttribute<string>(ConfigurationTable.ConfigTableFileXmlNamespace, "name", string.Empty);
                Dimension = reader.ReadValueAsAttribute<string>(ConfigurationTable.ConfigTableFileXmlNamespace, "dim", string.Empty);
                Type = reader.ReadValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, "t", FenteVoComObjType.Unsigned8);
                Access = reader.ReadValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, "access", FenteVoVarAccess.ReadOnly);
                DecimalPlaces = reader.ReadValueAsAttribute<int>(ConfigurationTable.ConfigTableFileXmlNamespace, "dp", 0);

                // Bit names are optional; an absent or empty list leaves BitNames untouched rather
                // than replacing it with an empty array.
                IList<string> bitNames = reader.ReadListOfValues<string>(ConfigurationTable.ConfigTableFileXmlNamespace, "bitNames", "n");
                if (bitNames?.Count > 0)
                {
                    BitNames = bitNames.ToArray();
                }
            }
            catch (Exception)
            {
                // when something went wrong, fallback to default
                ComObjNumber = 0;
            }
        }

        /// <summary>
        /// Serialze instance of object.
        /// </summary>
        /// <param name="writer">Writer for XML content.</param>
        public void WriteTo(IWriter writer)
        {
            // Attribute names here must match those read in ReadFrom, or saved files will load
            // with default values.
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, "nr", ComObjNumber);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, "name", Name);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, "dim", Dimension);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, "t", Type);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, "access", Access);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, "dp", DecimalPlaces);
            // Bit names are written only when present, matching ReadFrom, which treats a missing
            // list as "no bit names".
            if (BitNames != null)
            {
                writer.WriteListOfValues(ConfigurationTable.ConfigTableFileXmlNamespace, "bitNames", "n", BitNames);
            }
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The value of this instance formatted in a string.</returns>
        public override string ToString()
        {
            // Gives "number-name", for example "120-Speed", using invariant culture so the text
            // does not depend on the machine locale.
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", ComObjNumber, Name);
        }
    }
}
