/*
 * Describes one item's address on the device and serializes it. The address holds a command
 * number, the kind of telegram exchange (CommunicationType), a byte offset into the 26-byte
 * telegram and the width of the value there (DataType). The driver reads these fields to build
 * request telegrams and to decode responses into variables. The only XML input handled here is the
 * command number, which LoadCommunicationParametersFromXML takes as either a ConstProperties name
 * or an integer. ReadFrom and WriteTo pass the shared persistence reader and writer to the legacy
 * XML adapter, which calls the XML methods of this class.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision
{
    public class BKPrecisionAddress : ICommunicationParameters
    {
        public string DefaultName => "bKPrecisionAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// Uses the GUID of the runtime type, so a derived class would report its own id rather
        /// than this one.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        /// <summary>
        /// These values match ConstProperties.CommandCR, CommandCW and HW_DCELODEKLAD.
        /// </summary>
        public static readonly int CommandCR = 0x17;
        public static readonly int CommandCW = 0x18;
        public static readonly int DCEL_A2I = 0x27;

        #region Attributes

        /// <summary>
        /// Starts at 0x17, the same value as CommandCR. This one field backs both CommandNo and
        /// CommandOnlyValue.
        /// </summary>
        private int m_nCommandNum = 0x17;

        // Přenosová jednotka - typ hodnot a pozice datového prvku v bufferu
        private CommunicationType m_CommType;
        private int m_DataOffset;
        private DataType m_DataType;

        #endregion Attributes
         
        #region Constructors and destructor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public BKPrecisionAddress() { }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="commandNum">Command number</param>        
        public BKPrecisionAddress(int commandNum)
        {
            m_nCommandNum = commandNum;
        }

        #endregion Constructors and destructor

        #region Public accessors

        /// <summary>
        /// Vrací/nastavuje číslo CommandNo
        /// </summary>
        [XmlIgnore]
        public int CommandNo
        {
            get
            {
                return m_nCommandNum;
            }
            set
            {
                m_nCommandNum = value;
            }
        }

        /// <summary>
        /// Typ komunikace
        /// </summary>
        [XmlIgnore]
        public CommunicationType CommunicationType
        {
            get
            {
                return m_CommType;
            }
            set
            {
                m_CommType = value;
            }
        }

        /// <summary>
        /// Offset datového prvku v bufferu
        /// </summary>
        [XmlIgnore]
        public int DataOffset
        {
            get
            {
                return m_DataOffset;
            }
            set
            {
                m_DataOffset = value;
            }
        }

        /// <summary>
        /// Datový typ prvku
        /// </summary>
        [XmlIgnore]
        public DataType DataType
        {
            get
            {
                return m_DataType;
            }
            set
            {
                m_DataType = value;
            }
        }

        /// <summary>
        /// Hodnota tlačítka v 0 - prozae typ CommandOnly
        /// </summary>
        [XmlIgnore]
        public byte CommandOnlyValue
        {
            // The getter keeps only the low byte, so a command number of 0x117 reads back as 0x17.
            // The setter writes the same field, so assigning CommandOnlyValue also changes
            // CommandNo.
            get
            {
                return (byte)m_nCommandNum;
            }
            set
            {
                m_nCommandNum = value;
            }
        }
        #endregion Public accessors

        #region ICommunicationParameters Members

        /// <summary>
        /// Funkce kopírující parametry
        /// </summary>
        /// <returns>Nové hodnoty</returns>
        public ICommunicationParameters Clone()
        {
            // All four fields are copied into a new instance, so later changes to the clone leave
            // this address unchanged. CommandOnlyValue needs no separate copy because it shares
            // the command-number field.
            BKPrecisionAddress newParams = new BKPrecisionAddress();
            newParams.CommandNo = m_nCommandNum;
            newParams.CommunicationType = m_CommType;
            newParams.DataOffset = m_DataOffset;
            newParams.DataType = m_DataType;

            return (ICommunicationParameters)newParams;
        }

        /// <summary>
        /// Read address string
        /// </summary>
        [XmlIgnore]
        public string ReadAddressString
        {
            get
            {
                // Example: a StructRW item at offset 5 typed SHORT gives "JK: Br=StructRW Off=5
                // Co=SHORT". Enum values print by name.
                return string.Format("JK: Br={0} Off={1} Co={2}",
                    m_CommType, m_DataOffset, m_DataType);
            }
        }

        /// <summary>
        /// Write address string
        /// </summary>
        [XmlIgnore]
        public string WriteAddressString
        {
            get
            {
                // CommandOnly items show the command number in decimal instead, so 0x17 gives "JK:
                // Co=23".
                if (m_CommType == CommunicationType.CommandOnly)
                {
                    return string.Format("JK: Co={0}",
                        m_nCommandNum);
                }
                else
                {
                    return string.Format("JK: Br={0} Off={1} Co={2}",
                        m_CommType, m_DataOffset, m_DataType);
                }                
            }
        }

        /// <summary>
        /// Metoda pro načítání adresních parametrů z xml jednotlivých bloků
        /// </summary>
        /// <param name="reader">Načítaciá xml zpráva</param>
        public void LoadCommunicationParametersFromXML(XmlReader reader)
        {
            // Reads forward node by node. Elements that are empty or have other names are skipped,
            // so the current values stay in place.
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                    switch (reader.LocalName)
                    {
                        case "CommandNumber":
                            try
                            {
                                try
                                {
                                    // The name is matched without regard to case, so "commandcw"
                                    // gives 0x18 (24). Enum.Parse also accepts a numeric string
                                    // such as "24" and returns that number.
                                    m_nCommandNum = (int) Enum.Parse(typeof(ConstProperties), reader.ReadString(), true);
                                }
                                catch
                                {
                                    // Used only when Enum.Parse throws. If this also fails, the
                                    // outer catch ignores the error.
                                    m_nCommandNum = XmlConvert.ToInt32(reader.ReadString());
                                }                            
                            }
                            catch
                            {
                            }
                            break;
                    }

                // Stops at the closing Parameters element, which leaves the reader there for the
                // caller.
                if ((reader.LocalName == "Parameters") && (reader.NodeType == XmlNodeType.EndElement))
                    break;
            }
        }

        #endregion ICommunicationParameters Members
        
    }
}
