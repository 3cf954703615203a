/*
 * Decodes the header of one M-Bus data record into named fields. The input is a length-prefixed
 * DIF byte run, a length-prefixed VIF byte run and a value length. The constructor copies the raw
 * bytes and then runs ParseDif, which fills the function, data type, storage number, tariff and
 * subunit. It then runs ParseVif, which splits the VIF bytes into entries in m_Vifs, decodes entry
 * 0 by its leading byte and turns each later entry into a CombinableVife. The base, 0xFB and 0xFD
 * decoders all write the shared fields m_ValueInformation and m_ValueMultiplier, and whatever they
 * leave untouched stays Unknown and 1.0. The read-only properties and the ToString helpers then
 * render these decoded fields, while CanBeImported gates the Import flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Once the constructor returns, the decoded fields do not change; only CanBeImported and
    /// Import have setters, and both go through DoPropertyChange from the base class.
    /// </summary>
    public class MbusVariableModel : RALROVO.Core.Utility.PropertyChangedNotifierBase
    {
        /// <summary>
        /// ParseDif sets this from the DIF data type: true only for the fixed-size integer, Real32
        /// and BCD types listed there, false for every other type.
        /// </summary>
        private bool m_CanBeImported;
        /// <summary>
        /// Can become true only while CanBeImported is true at the moment of setting; see the
        /// Import setter.
        /// </summary>
        private bool m_Import;

        public bool CanBeImported
        {
            get { return m_CanBeImported; }
            set
            {
                // The setter is public, so a caller can override the value that ParseDif chose
                // from the data type.
                DoPropertyChange(ref m_CanBeImported, "CanBeImported", value);
            }
        }

        public bool Import
        {
            get { return m_Import; }
            set
            {
                // A true value is dropped without error unless CanBeImported is true, while false
                // is always accepted. Clearing CanBeImported afterwards does not reset an Import
                // that is already true.
                if (CanBeImported || !value)
                {
                    DoPropertyChange(ref m_Import, "Import", value);
                }
            }
        }
        #region Handling dif/vif

        #region Evaluted parts from DIF/VIF

        /// <summary>
        /// Starts at 1, but the constructor always overwrites it with its telegramNumber argument
        /// cast to byte.
        /// </summary>
        private byte m_TelegramNumber = 1;

        public byte TelegramNumber
        {
            get { return m_TelegramNumber; }
        }

        /// <summary>
        /// Copies of this record's DIF and VIF bytes, sized from the length prefixes in the
        /// definition array; TotalRecordSize, DifVifAsAstring and ContainsVariableLengthValue read
        /// their lengths and contents directly.
        /// </summary>
        private byte[] m_RawDif;
        private byte[] m_RawVif;

        /// <summary>
        /// Set by ParseVif when it meets 0x7C, 0xFC, 0x7E, 0xFE or 0xFF while m_Vifs is still
        /// empty; IsExtended treats it like a non-zero storage, tariff or subunit.
        /// </summary>
        private bool m_ContainSpecialVif;

        private MbusFunctionField m_Function;

        public MbusFunctionField Function
        {
            get { return m_Function; }
        }

        private MbusDataField m_DataType;

        public MbusDataField DataType
        {
            get { return m_DataType; }
        }

        /// <summary>
        /// Bit 0 comes from bit 6 of the DIF byte, and each DIFE adds four more bits from its low
        /// nibble.
        /// </summary>
        private int m_StorageNumber;

        public int StorageNumber
        {
            get { return m_StorageNumber; }
        }

        /// <summary>
        /// One bit per DIFE, taken from bit 6, with the first DIFE giving bit 0.
        /// </summary>
        private int m_SubUnit;

        public int SubUnit
        {
            get { return m_SubUnit; }
        }

        /// <summary>
        /// Two bits per DIFE, taken from bits 4-5, with the first DIFE giving bits 0-1.
        /// </summary>
        private int m_Tariff;

        public int Tariff
        {
            get { return m_Tariff; }
        }

        /// <summary>
        /// Only stored and returned; the constructor finds the record bytes through its offset
        /// argument, not through this value.
        /// </summary>
        private int m_RecordOffset;

        public int RecordOffset
        {
            get { return m_RecordOffset; }
        }

        /// <summary>
        /// Entries are one byte by default. A leading 0xFB or 0xFD keeps its next byte, a leading
        /// 0xFF takes every remaining byte, and a 0xFC directly after entry 0 keeps its next byte.
        /// Once a 0x7C or 0xFC has been met first, the bytes after the next byte with bit 7 clear
        /// form one final entry headed by 0x7C.
        /// </summary>
        private List<byte[]> m_Vifs = new List<byte[]>();
        /// <summary>
        /// Scale factor for the raw value; it stays 1.0 when the decoded quantity has no
        /// power-of-ten part, such as time units, identification fields or unrecognised codes.
        /// </summary>
        private double m_ValueMultiplier = 1.0;
        /// <summary>
        /// ASCII text taken from a 0x7C-headed entry 0; empty for every other record.
        /// </summary>
        private string m_StringValueInformation = string.Empty;
        private ValueInformation m_ValueInformation;

        public string StringValueInformation { get { return m_StringValueInformation; } }

        public ValueInformation ValueInformation
        {
            get { return m_ValueInformation; }
        }

        /// <summary>
        /// One element per VIFE entry after entry 0, in order, up to the first entry whose low
        /// seven bits are 0x7F.
        /// </summary>
        private List<CombinableVife> m_CombinableVife = new List<CombinableVife>();

        public string ValueInformationString
        {
            get
            {
                // The extension part is added in parentheses only when it is non-empty. For raw
                // VIF FE 22 the value information stays Unknown and the result is "Unknown
                // (PerHour FE)".
                string extString = GetVifExtensionString(" ");
                if (string.IsNullOrEmpty(extString))
                    return ValueInformation.ToString();
                else
                    return string.Format("{0} ({1})", ValueInformation.ToString(), extString);
            }
        }

        private int m_ValueLength;

        public int ValueLength
        {
            get { return m_ValueLength; }
        }

        public double ValueMultiplier
        {
            get { return m_ValueMultiplier; }
        }

        public int TotalRecordSize
        {
            get
            {
                // Counts the raw DIF and VIF bytes plus the value bytes; for example, DIF 04, VIF
                // 13 and value length 4 give 1 + 1 + 4 = 6.
                int totalSize = m_RawDif.Length + m_RawVif.Length + m_ValueLength;
                // A record of Variable type counts one extra byte on top of ValueLength.
                if (m_DataType == MbusDataField.Variable)
                    totalSize++;
                return totalSize;
            }
        }

        public string DifVifAsAstring
        {
            get
            {
                // Builds an uppercase two-digit hex key from the raw DIF bytes followed by the
                // m_Vifs entries rather than m_RawVif, so the way ParseVif split the VIF bytes
                // shapes the key.
                string key = "";
                for (int i = 0; i < m_RawDif.Length; i++)
                {
                    key += m_RawDif[i].ToString("X2");
                }

                bool addTmpl = false;
                int cntr = 0;
                foreach (byte[] vif in m_Vifs)
                {
                    // Only entry 0 can start the template form. When its head byte masks to 0x7C,
                    // only that byte is written here and the rest of the entry is appended after
                    // the loop.
                    if (vif.Length > 0 && (vif[0] & 0x7f) == 0x7c && cntr == 0)
                    {
                        addTmpl = true;
                        key += vif[0].ToString("X2");
                    }
                    else
                    {
                        for (int i = 0; i < vif.Length; i++)
                            key += vif[i].ToString("X2");
                    }
                    cntr++;
                }

                if (addTmpl)
                {
                    // After the loop, appends the entry's payload byte count and then those bytes
                    // in reverse order. For DIF 04 and raw VIF 7C 11 22 the key is 04, 7C, 02, 22,
                    // 11, giving 047C022211.
                    key += (m_Vifs[0].Length - 1).ToString("X2");
                    for (int i = m_Vifs[0].Length - 1; i > 0; i--)
                    {
                        key += m_Vifs[0][i].ToString("X2");
                    }
                }
                return key;
            }
        }

        #endregion

        #region Extension informations

        public bool IsExtended
        {
            get
            {
                // True when the record encodes anything beyond a plain instantaneous reading: a
                // non-instantaneous function, any storage, tariff or subunit bit, or one of the
                // special VIF bytes flagged during ParseVif.
                return Function != MbusFunctionField.Instantaneous || StorageNumber != 0 || Tariff != 0 || SubUnit != 0 || m_ContainSpecialVif;
            }
        }

        public bool ContainsVariableLengthValue
        {
            get
            {
                // Besides the Variable data type, requires exactly one DIF byte equal to 0x0D and
                // a VIF of at least two bytes starting with 0xFD.
                return DataType == MbusDataField.Variable && m_RawDif.Length == 1 && m_RawDif[0] == 0x0d && m_RawVif.Length >= 2 && m_RawVif[0] == 0xFD;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Reads from definition at offset a DIF length byte, that many DIF bytes, a VIF length
        /// byte, that many VIF bytes and one value-length byte: 3 + DIF length + VIF length bytes
        /// in all. For example, 01 04 01 13 04 gives DIF {04}, VIF {13} and ValueLength 4. The
        /// offset is advanced only locally, so the caller must skip those bytes itself, and too
        /// short an array makes the indexer or Array.Copy throw.
        /// </summary>
        public MbusVariableModel(int telegramNumber, byte[] definition, int offset, int recordOffset)
        {
            this.m_TelegramNumber = (byte)telegramNumber;
            this.m_RecordOffset = recordOffset;
            this.m_RawDif = new byte[definition[offset++]];
            Array.Copy(definition, offset, this.m_RawDif, 0, this.m_RawDif.Length);
            offset += this.m_RawDif.Length;
            this.m_RawVif = new byte[definition[offset++]];
            Array.Copy(definition, offset, this.m_RawVif, 0, this.m_RawVif.Length);
            offset += this.m_RawVif.Length;
            this.m_ValueLength = definition[offset++];
            // ParseDif sets CanBeImported and the DIF fields; ParseVif uses only the VIF bytes and
            // its own fields.
            ParseDif();
            ParseVif();
        }

        /// <summary>
        /// Decodes the DIF byte and any DIFEs. With an empty DIF every field keeps its default and
        /// CanBeImported stays false.
        /// </summary>
        private void ParseDif()
        {
            if (m_RawDif != null && m_RawDif.Length > 0)
            {
                // Bits 4-5 of the DIF give the function field, a value from 0 to 3.
                m_Function = (MbusFunctionField)((m_RawDif[0] >> 4) & 3);
                // The low nibble is cast straight to the data type enum; for example, DIF 0x04
                // yields enum value 4.
                m_DataType = (MbusDataField)(m_RawDif[0] & 0xf);
                // Bit 6 of the DIF is the lowest storage-number bit, which is why DIFE storage
                // bits start at bit 1.
                m_StorageNumber = (m_RawDif[0] & 0x40) == 0x40 ? 1 : 0;
                if (m_RawDif.Length > 1)
                {
                    for (int i = 1; i < m_RawDif.Length; i++)
                    {
                        // DIFE i puts four storage bits at 1 + 4(i-1), two tariff bits at 2(i-1)
                        // and one subunit bit at i-1. For DIF C4 with DIFE 13: storage is 1 | 3<<1
                        // = 7, tariff is 1 and subunit is 0.
                        m_StorageNumber |= (m_RawDif[i] & 0x0F) << (1 + (i - 1) * 4);
                        m_Tariff |= ((m_RawDif[i] >> 4) & 3) << ((i - 1) * 2);
                        m_SubUnit |= ((m_RawDif[i] & 0x40) == 0x40 ? 1 : 0) << (i - 1);
                    }
                }

                // Only the listed fixed-size numeric and BCD types count as importable; Variable
                // and every other type set CanBeImported false.
                switch (m_DataType)
                {
                    case MbusDataField.Int8:
                    case MbusDataField.Int16:
                    case MbusDataField.Int24:
                    case MbusDataField.Int32:
                    case MbusDataField.Real32:
                    case MbusDataField.Int48:
                    case MbusDataField.Int64:
                    case MbusDataField.BCD2:
                    case MbusDataField.BCD4:
                    case MbusDataField.BCD6:
                    case MbusDataField.BCD8:
                    case MbusDataField.BCD12:
                        CanBeImported = true;
                        break;
                    default:
                        CanBeImported = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Decodes the primary VIF from m_RawVif[0] rather than from the m_Vifs entry, grouping by
        /// bits 3-6 so bit 7 makes no difference; for example, 0x13 and 0x93 both land in group 2.
        /// Codes it does not handle leave Unknown and 1.0.
        /// </summary>
        private void ProcessBaseVif()
        {
            int toCompare = (m_RawVif[0] >> 3) & 0xf;
            switch (toCompare)
            {
                case 0:  //E000 0nnn Credits Energy 10nnnnnn Wh 0.001Wh to 10000Wh
                    m_ValueInformation = ValueInformation.EnergyWh;
                    // nnn is the low three bits; VIF 0x04 gives 10^(4-3) = 10 and VIF 0x00 gives
                    // 0.001.
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x7) - 3);
                    break;
                case 1: //E000 1nnn Credits Energy 10nnnnnn J 0.001kJ to 10000kJ
                    m_ValueInformation = ValueInformation.EnergyJ;
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x7));
                    break;
                case 2: //E001 0nnn Volume 10nnn-6 m3 0.001l to 10000l
                    m_ValueInformation = ValueInformation.VolumeM3;
                    // VIF 0x13 gives 10^(3-6) = 0.001.
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x7) - 6);
                    break;
                case 3: //E001 1nnn Credits Mass 10nnn-3 kg 0.001kg to 10000kg
                    m_ValueInformation = ValueInformation.MassKg;
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x7) - 3);
                    break;
                case 4: //E010 1nnn Credits On time
                        //E010 11nn Credits Operating time coded in NN
                    if ((m_RawVif[0] & 0x4) == 0x4)
                    {
                        // Bit 2 picks operating time over on time, and bits 0-1 pick the unit. No
                        // multiplier is set, so it stays 1.0.
                        switch (m_RawVif[0] & 0x3)
                        {
                            case 0: //00 seconds
                                m_ValueInformation = ValueInformation.OperatingTimeSec;
                                break;
                            case 1: //1 minutes
                                m_ValueInformation = ValueInformation.OperatingTimeMin;
                                break;
                            case 2: //2 hours
                                m_ValueInformation = ValueInformation.OperatingTimeHour;
                                break;
                            case 3: //3 day
                                m_ValueInformation = ValueInformation.OperatingTimeDay;
                                break;
                        }
                    }
                    else
                    {
                        switch (m_RawVif[0] & 0x3)
                        {
                            case 0: //00 seconds
                                m_ValueInformation = ValueInformation.OnTimeSec;
                                break;
                            case 1: //1 minutes
                                m_ValueInformation = ValueInformation.OnTimeMin;
                                break;
                            case 2: //2 hours
                                m_ValueInformation = ValueInformation.OnTimeHour;
                                break;
                            case 3: //3 day
                                m_ValueInformation = ValueInformation.OnTimeDay;
                                break;
                        }
                    }
                    break;
                case 5: //E010 1nnn Credits Power 10nnn-3 W 0.001W to 10000W
                    m_ValueInformation = ValueInformation.PowerW;
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 7) - 3);
                    break;
                case 6: //E011 0nnn Credits Power 10nnn J/h 0.001kJ/h to 10000kJ/h
                    m_ValueInformation = ValueInformation.PowerJH;
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x7));
                    break;
                case 7: //E001 0nnn Credits Volume flow 10nnn-6 m3/h 0.001l/h to 10000l/h
                    m_ValueInformation = ValueInformation.VolumeFlowM3h;
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x7) - 6);
                    break;
                case 8: //E001 1nnn Credits Volume flow ext. 10nnn-7 m3/min 0.0001l/min to 1000l/min
                    m_ValueInformation = ValueInformation.VolumeFlowM3min;
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x7) - 7);
                    break;
                case 9: // E010 0nnn Credits Volume flow ext. 10nnn-9 m3/s 0.001ml/s to 10000ml/s
                    m_ValueInformation = ValueInformation.VolumeFlowM3s;
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x7) - 9);
                    break;
                case 10: // E010 1nnn Credits Mass flow 10nnn-3 kg/h 0.001kg/h to 10000kg/h
                    m_ValueInformation = ValueInformation.MassFlowKgh;
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 7) - 3);
                    break;
                case 11: //E011 oann Flow temperature 10nn-3 °C 0.001°C to 1°C
                        // (a=0: Flow temperature, a=1: Return temperature)
                    if ((m_RawVif[0] & 0x4) == 0)
                    {
                        // Only bits 0-1 scale temperatures, while bit 2 picks the quantity; 0x58
                        // gives flow temperature × 0.001 and 0x5D gives return temperature × 0.01.
                        m_ValueInformation = ValueInformation.FlowTemperature;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x3) - 3);
                    }
                    else
                    {
                        m_ValueInformation = ValueInformation.ReturnTemperature;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x3) - 3);
                    }
                    break;
                case 12: //E011 oann Temperature difference 10nn-3 K
                        // (a = 0: Temp. diff. t1-t1, a = 1: external temp. t4)
                    if ((m_RawVif[0] & 0x4) == 0)
                    {
                        m_ValueInformation = ValueInformation.TemperatureDifference;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x3) - 3);
                    }
                    else
                    {
                        m_ValueInformation = ValueInformation.ExternalTemperature;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x3) - 3);
                    }
                    break;
                case 13: //E110 1nnn Credits Pressure 10nnn-3 bar 1 mbar to 1000 mbar
                        //E1101 101a oder 1101 101a Credits Pressure Time Point
                    if ((m_RawVif[0] & 0x4) == 0)
                    {
                        m_ValueInformation = ValueInformation.PressureBar;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[0] & 0x3) - 3);
                    }
                    else if ((m_RawVif[0] & 0x2) == 0)
                    {
                        // Reached when bit 2 is set and bit 1 is clear, with bit 0 picking actual
                        // or billing. When bits 1 and 2 are both set, nothing is assigned, and
                        // time points keep the multiplier at 1.0.
                        m_ValueInformation = ((m_RawVif[0] & 0x01) == 0) ? ValueInformation.PressureTimePointActual : ValueInformation.PressureTimePointBilling;
                    }
                    break;
                case 14: //E111 10nn Actuality Duration Credits coded by NN
//                    E1110 100a
//                        00 seconds
//                        01 minutes
//                            10 hours
//                                11 days
                    if ((m_RawVif[0] & 0x4) == 0x4)
                    {
                        // Bit 2 picks actuality over averaging duration, and bits 0-1 pick the
                        // unit, with no multiplier.
                        switch (m_RawVif[0] & 0x3)
                        {
                            case 0: //00 seconds
                                m_ValueInformation = ValueInformation.ActualityDurationSec;
                                break;
                            case 1: //1 minutes
                                m_ValueInformation = ValueInformation.ActualityDurationMin;
                                break;
                            case 2: //2 hours
                                m_ValueInformation = ValueInformation.ActualityDurationHour;
                                break;
                            case 3: //3 day
                                m_ValueInformation = ValueInformation.ActualityDurationDay;
                                break;
                        }
                    }
                    else
                    {
                        switch (m_RawVif[0] & 0x3)
                        {
                            case 0: //00 seconds
                                m_ValueInformation = ValueInformation.AveragingDurationSec;
                                break;
                            case 1: //1 minutes
                                m_ValueInformation = ValueInformation.AveragingDurationMin;
                                break;
                            case 2: //2 hours
                                m_ValueInformation = ValueInformation.AveragingDurationHour;
                                break;
                            case 3: //3 day
                                m_ValueInformation = ValueInformation.AveragingDurationDay;
                                break;
                        }
                    }

                    break;
                case 15: //Other
                    // Only low values 0 and 2 are mapped; other codes in this group leave the
                    // value information Unknown.
                    if ((m_RawVif[0] & 7) == 0) //E111 1000 bis Fabrikationsnummer
                        m_ValueInformation = ValueInformation.FabricationNo;
                    else if ((m_RawVif[0] & 7) == 2) //E111 1010 bus address
                        m_ValueInformation = ValueInformation.BusAddress;
                    break;
            }
        }

        /// <summary>
        /// Decodes the code byte after a leading 0xFB, read as m_RawVif[1], with the same bits 3-6
        /// grouping. Groups 4 and 7 to 15 are not handled, and a sub-code that no branch matches
        /// leaves Unknown and 1.0.
        /// </summary>
        private void ProcessFbVif()
        {
            int toCompare = (m_RawVif[1] >> 3) & 0xf;
            switch (toCompare)
            {
                case 0: // Credits
                    // Bits 1-2 pick the energy kind and bit 0 the exponent; FB 01 gives MWh × 1
                    // and FB 00 gives MWh × 0.1. A bits 1-2 value of 3 is not mapped.
                    switch ((m_RawVif[1] >> 1) & 0x3)
                    {
                        case 0:
                            m_ValueInformation = ValueInformation.EnergyMWh;
                            m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x1) - 1);
                            break;
                        case 1:
                            m_ValueInformation = ValueInformation.ReactiveEnergykVARh;
                            m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x1));
                            break;
                        case 2:
                            m_ValueInformation = ValueInformation.ApparentEnergykVAh;
                            m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x1));
                            break;
                    }
                    break;
                case 1: // E001 0nnn Credits Energy 10nnn-1 GJ (0,1 MJ to 100000 GJ)
                    // Accepted only when bits 1-2 are clear, so bit 0 alone picks 0.1 or 1 GJ.
                    if ((m_RawVif[1] & 0x6) == 0)
                    {
                        m_ValueInformation = ValueInformation.EnergyGJ;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x1) - 1);
                    }
                    break;
                case 2: //E001 10nn Credits Volume 10(2+nn) m3 0.1l to 10000l
                    if ((m_RawVif[1] & 0x6) == 0)
                    {
                        m_ValueInformation = ValueInformation.VolumeM3_Ext;
                        // FB 11 gives m3 × 10^(1+2) = 1000.
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x1) + 2);
                    }
                    else if ((m_RawVif[1] & 0x4) == 0x4)
                    {
                        // Bit 2 set selects reactive power scaled by bits 0-1, while a byte with
                        // bit 1 set and bit 2 clear assigns nothing.
                        m_ValueInformation = ValueInformation.ReactivePowerkVAR;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x3) - 3);
                    }
                    break;
                case 3: //E001 11nn
                    if ((m_RawVif[1] & 0x6) == 0)
                    {
                        m_ValueInformation = ValueInformation.MassTons;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x1) + 2);
                    }
                    break;

                case 5: //E010 1nnn Credits Power 10nnn-1 MW 0.1kW to 10000kW
                    // Bits 1-2 split this group: 0 is power in MW, 1 is the two phase quantities
                    // with multiplier 1, and 2 or 3 is frequency.
                    switch ((m_RawVif[1] >> 1) & 0x3)
                    {
                        case 0: //00 Power 10nnn -1 MW 0.1kW to 10000kW
                            m_ValueInformation = ValueInformation.PowerMW;
                            m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x1) - 1);
                            break;
                        case 1:
                            if ((m_RawVif[1] & 0x1) == 0)
                            { //1000 U to U   (line-line) VOLTS -(3)
                                m_ValueInformation = ValueInformation.PhaseU2U;
                                m_ValueMultiplier = 1;
                            }
                            else
                            { //1001 U to I   (line-line) VOLTS -(3)
                                m_ValueInformation = ValueInformation.PhaseU2I;
                                m_ValueMultiplier = 1;
                            }
                            break;
                        case 2: //E010 10nn Credits Frequency 10nn-3 Hz 0.001Hz to 1Hz E 010 11nn Credits Frequency 10nn-3 Hz 0.001Hz to 1Hz
                        case 3:
                            m_ValueInformation = ValueInformation.Frequency;
                            // Bits 0-1 include bit 1, which is set in sub-case 3, so FB 2C gives
                            // 0.001 Hz and FB 2E gives 0.1 Hz.
                            m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x3) - 3);
                            break;
                    }
                    break;
                case 6: //E011 0nnn Credits Power 10nnn GJ/h 0.1kJ/h to 10000kJ/h
                        //E011 10nn
                    if ((m_RawVif[1] & 0x6) == 0)
                    {
                        // Same split as group 2: bits 1-2 clear give GJ/h scaled by bit 0, and bit
                        // 2 set gives apparent power scaled by bits 0-1.
                        m_ValueInformation = ValueInformation.PowerGJh;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x1) - 1);
                    }
                    else if ((m_RawVif[1] & 0x4) == 0x4)
                    {
                        m_ValueInformation = ValueInformation.ApparentPowekVA;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x3) - 3);
                    }
                    break;
            }
        }

        /// <summary>
        /// Decodes the code byte after a leading 0xFD, read as m_RawVif[1]. Groups 4 to 6 and 12 to
        /// 15 are not handled and leave Unknown and 1.0.
        /// </summary>
        private void ProcessFdVif()
        {
            int toCompare = (m_RawVif[1] >> 3) & 0xf;

            switch (toCompare)
            {
                case 0: // Credits
                    // Bit 2 picks debit over credit, and both scale by 10^(bits 0-1 − 3); FD 02
                    // gives credit × 0.1.
                    if ((m_RawVif[1] & 0x4) == 0)
                    {
                        m_ValueInformation = ValueInformation.Credit;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x3) - 3);
                    }
                    else
                    {
                        m_ValueInformation = ValueInformation.Debit;
                        m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0x3) - 3);
                    }
                    break;
                case 1:
                    switch ((m_RawVif[1] & 0x7))
                    {
                        case 0:
                            // Groups 1 to 3 map the low three bits to identification and setup
                            // fields without a multiplier. In group 3, values 1 and 7 assign
                            // nothing.
                            m_ValueInformation = ValueInformation.AccessNumber;
                            break;
                        case 1:
                            m_ValueInformation = ValueInformation.Medium;
                            break;
                        case 2:
                            m_ValueInformation = ValueInformation.Manufacturer;
                            break;
                        case 3:
                            m_ValueInformation = ValueInformation.ParameterSet;
                            break;
                        case 4:
                            m_ValueInformation = ValueInformation.ModelVersion;
                            break;
                        case 5:
                            m_ValueInformation = ValueInformation.HardwareVersion;
                            break;
                        case 6:
                            m_ValueInformation = ValueInformation.FirmwareVersion;
                            break;
                        case 7:
                            m_ValueInformation = ValueInformation.SoftwareVersion;
                            break;
                    }
                    break;
                case 2:
                    switch ((m_RawVif[1] & 0x7))
                    {
                        case 0:
                            m_ValueInformation = ValueInformation.CustomerLocation;
                            break;
                        case 1:
                            m_ValueInformation = ValueInformation.Customer;
                            break;
                        case 2:
                            m_ValueInformation = ValueInformation.AccessCodeUser;
                            break;
                        case 3:
                            m_ValueInformation = ValueInformation.AccessCodeOperator;
                            break;
                        case 4:
                            m_ValueInformation = ValueInformation.AccessCodeSystemOperator;
                            break;
                        case 5:
                            m_ValueInformation = ValueInformation.AccessCodeDeveloper;
                            break;
                        case 6:
                            m_ValueInformation = ValueInformation.Password;
                            break;
                        case 7:
                            m_ValueInformation = ValueInformation.ErrorFlags;
                            break;
                    }
                    break;
                case 3:
                    switch ((m_RawVif[1] & 0x7))
                    {
                        case 0:
                            m_ValueInformation = ValueInformation.ErrorMask;
                            break;
                        case 2:
                            m_ValueInformation = ValueInformation.DigitalOutput;
                            break;
                        case 3:
                            m_ValueInformation = ValueInformation.DigitalInput;
                            break;
                        case 4:
                            m_ValueInformation = ValueInformation.Baudrate;
                            break;
                        case 5:
                            m_ValueInformation = ValueInformation.ResponseDelayTime;
                            break;
                        case 6:
                            m_ValueInformation = ValueInformation.Retry;
                            break;
                    }
                    break;
                case 7: //E1111 0nnn Reduced Credits Dimensionless / no VIF
                    // Only a low-bits value of 2 is accepted; FD 3A matches, and an optional third
                    // raw byte then sets the scale.
                    if ((m_RawVif[1] & 0x7) == 2)
                    {
                        m_ValueInformation = ValueInformation.DimensionLessOrNoVif;
                        if (m_RawVif.Length > 2)
                        {
                            // Bit 7 of the third byte is ignored. Values 0x70 to 0x77 give
                            // 10^(value − 118), from 10^-6 for 0x70 to 10 for 0x77, 0x7D gives
                            // 1000, and any other value leaves 1.0. The same byte also becomes a
                            // later m_Vifs entry and so goes through ProcessCombinableVif too.
                            switch (m_RawVif[2] & 0x7F)
                            {
                                case 0x70:
                                case 0x71:
                                case 0x72:
                                case 0x73:
                                case 0x74:
                                case 0x75:
                                case 0x76:
                                case 0x77:
                                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[2] & 0x7F) - 118);
                                    break;
                                case 0x7D:
                                    m_ValueMultiplier = 1000;
                                    break;
                            }
                        }
                    }
                    break;
                case 8: //E1111 100n Reduced Credits
                case 9:
                    m_ValueInformation = ValueInformation.Volts;
                    // The low nibble includes bit 3, so groups 8 and 9 together cover 0x40 to 0x4F
                    // with exponents −9 to +6; FD 49 gives 1 V.
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0xF) - 9);
                    break;
                case 10: //E1111 1010 Reduced Credits
                case 11:  //E1111 1011 Reduced Credits
                    m_ValueInformation = ValueInformation.Amperes;
                    // Likewise, 0x50 to 0x5F give 10^-12 to 10^3 A; FD 5C gives 1 A.
                    m_ValueMultiplier = Math.Pow(10, (m_RawVif[1] & 0xF) - 12);
                    break;
            }
        }

        private CombinableVife ProcessCombinableVif(byte[] vife)
        {
            CombinableVife rc = CombinableVife.None;
            // Matches on the low seven bits, so 0x22 and 0xA2 both give PerHour; any code not
            // listed gives Unknown.
            int toCompare = vife[0] & 0x7F;
            switch (toCompare)
            {
                case 0x20: //0x2xh Dimension  time s Duration (since read out) of measurement
                    rc = CombinableVife.PerSecond;
                    break;
                case 0x21: //0x2xh Dimension  time min Duration (since read out) of measurement
                    rc = CombinableVife.PerMinute;
                    break;
                case 0x22: //0x2xh Dimension  time h Duration (since read out) of measurement
                    rc = CombinableVife.PerHour;
                    break;
                case 0x23: //0x2xh Dimension  time d Duration (since read out) of measurement
                    rc = CombinableVife.PerDay;
                    break;
                case 0x24: //0x2xh Dimension time w Duration (since read out) of measurement
                    rc = CombinableVife.PerWeek;
                    break;
                case 0x25: //0x2xh Dimension time mth Duration (since read out) of measurement
                    rc = CombinableVife.PerMonth;
                    break;
                case 0x26: //0x2xh Dimension time y Duration (since read out) of measurement
                    rc = CombinableVife.PerYear;
                    break;
                case 0x27: //0x2xh Dimension revolution/measurement (Credits e.g. speed ratio)
                    rc = CombinableVife.PerRevolution;
                    break;
                case 0x28: //0x2xh Dimension increment per input pulse on input channel number i
                    rc = CombinableVife.IncrementPerInputPulseCh0;
                    break;
                case 0x29: //0x2xh Dimension increment per input pulse on input channel number i
                    rc = CombinableVife.IncrementPerInputPulseCh1;
                    break;
                case 0x2A: //0x2xh Dimension increment per output pulse on output channel number i
                    rc = CombinableVife.IncrementPerOuputPulseCh0;
                    break;
                case 0x2B: //0x2xh Dimension increment per output pulse on output channel number i
                    rc = CombinableVife.IncrementPerOuputPulseCh1;
                    break;
                case 0x2C: //0x2xh Dimension l per  Credits e.g. consumption pro Liter water
                    rc = CombinableVife.PerLitre;
                    break;
                case 0x2D: //0x2xh Dimension m3 per  Credits e.g. consumption pro m3 water
                    rc = CombinableVife.PerM3;
                    break;
                case 0x2E: //0x2xh Dimension kg per Credits e.g. consumption pro kg CO2
                    rc = CombinableVife.PerKg;
                    break;
                case 0x2F: //0x2xh Dimension K per Credits e.g. Consumption pro Kelvin (average heating costs)
                    rc = CombinableVife.PerKelvin;
                    break;
                case 0x30: //0x2xh Dimension kwh per Credits e.g. money per kWh
                    rc = CombinableVife.PerKwh;
                    break;
                case 0x31: //0x2xh Dimension GJ per Credits e.g. money per GJ
                    rc = CombinableVife.PerGJ;
                    break;
                case 0x32: //0x2xh Dimension kW per Credits e.g. money per kW (load fee)
                    rc = CombinableVife.PerKw;
                    break;
                case 0x33: //0x2xh Dimension K/l per Credits e.g. consumption per Kelvin and Liter
                    rc = CombinableVife.PerKelvinLitre;
                    break;

                case 0x34:
                    rc = CombinableVife.PerVolt;
                    break;
                case 0x35:
                    rc = CombinableVife.PerAmper;
                    break;
                case 0x36: //0x3xh Credits e.g. mass reference multiple entries product
                    rc = CombinableVife.MultipliedBys;
                    break;
                case 0x37: //0x3xh Credits e.g. multiplied by V (unit V is not coded seperately)
                    rc = CombinableVife.MultipliedBysVolt;
                    break;
                case 0x38: //0x3xh Credits e.g. multiplied by A (unit A is not coded seperately)
                    rc = CombinableVife.MultipliedBysAmper;
                    break;

                case 0x3B: //0x3xh Credits only add value to accumulator if measured value is positive
                    rc = CombinableVife.AccuOnlyIfPositive;
                    break;
                case 0x3C: //0x3xh Credits only add value to accumulator if measured value is negative (absolute value is added)
                    rc = CombinableVife.AccuAbsValueOnlyIfNegative;
                    break;
                case 0x7C:
                    // The 0x7C code counts only with bit 7 set, that is, as the two-byte 0xFC
                    // entry that ParseVif builds after entry 0. Its second byte, masked to seven
                    // bits, picks the phase or contribution code, and a 0xFC entry with no second
                    // byte returns None.
                    if (vife[0] == 0xFC)
                    {
                        if (vife.Length > 1)
                        {
                            switch (vife[1] & 0x7F)
                            {
                                case 0x01: //0xFC E011 001h Extended VIF-Code E000 0001h (=1h)
                                    rc = CombinableVife.PhaseL1;
                                    break;
                                case 0x02: //0xFC E011 010h Extended VIF-Code E000 0010h (=2h) 
                                    rc = CombinableVife.PhaseL2;
                                    break;
                                case 0x03: //0xFC E011 011h Extended VIF-Code E000 0011h (=3h) 
                                    rc = CombinableVife.PhaseL3;
                                    break;
                                case 0x04: //0xFC E011 100h Extended VIF-Code E000 0100h (=4h) 
                                    rc = CombinableVife.Neutral;
                                    break;
                                case 0x05: //0xFC E011 101h Extended VIF-Code E000 0101h (=5h) 
                                    rc = CombinableVife.PhaseL1L2;
                                    break;
                                case 0x06: //0xFC E011 110h Extended VIF-Code E000 0110h (=6h) 
                                    rc = CombinableVife.PhaseL2L3;
                                    break;
                                case 0x07: //0xFC E011 111h Extended VIF-Code E000 0111h (=7h) 
                                    rc = CombinableVife.PhaseL3L1;
                                    break;
                                case 0x10: //0xFC E101 000b Extended VIF-Code E101 000b Accumulated Contribution (1.0=Pos, 0.0=Neg
                                    rc = CombinableVife.AccumulatedPosNegContribution;
                                    break;
                                default:
                                    rc = CombinableVife.Unknown;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        rc = CombinableVife.Unknown;
                    }
                    break;
                default:
                    rc = CombinableVife.Unknown;
                    break;
            }
            return rc;
        }

        /// <summary>
        /// Works in two passes: the first splits m_RawVif into m_Vifs entries, and the second
        /// decodes entry 0 by its leading byte and turns each later entry into a CombinableVife.
        /// The two-byte cases read m_RawVif[i + 1], so a following byte must be present. An empty
        /// VIF leaves Unknown and no entries.
        /// </summary>
        private void ParseVif()
        {
            m_ValueInformation = ValueInformation.Unknown;
            // Set once a 0x7C or 0xFC is met while m_Vifs is empty; it arms the tail-gathering
            // check at the end of each iteration.
            bool fbvifFollows = false;
            for (int i = 0; i < m_RawVif.Length; i++)
            {
                if (m_Vifs.Count == 0)
                {
                    switch (m_RawVif[i])
                    {
                        case 0xFB:
                        case 0xFD:
                            {
                                // The table byte and the code after it form one entry, and i is
                                // advanced so that the code byte is not read again as a separate
                                // entry.
                                m_Vifs.Add(new byte[] { m_RawVif[i], m_RawVif[i + 1] });
                                i++;
                            }
                            break;
                        // 0xFC extended
                        case 0x7C:
                        // 0x7C and 0xFC add no entry of their own; they only set the flag and arm
                        // fbvifFollows.
                        case 0xFC:
                            m_ContainSpecialVif = true;
                            fbvifFollows = true;
                            break;

                        // 0x7E VIF for error codes
                        case 0x7E:
                        // Error-code VIFs become a one-byte entry that the second pass skips and
                        // GetVifExtensionString prints as hex.
                        case 0xFE: //0xFE VIF for error codes
                            {
                                m_Vifs.Add(new byte[] { m_RawVif[i] });
                                m_ContainSpecialVif = true;
                            }
                            break;

                        // 0xFF special : manufacturer specific data
                        case 0xFF:
                            {
                                // 0xFF takes every remaining byte, itself included, into one
                                // entry, and moving i to the length ends the loop.
                                byte[] vifData = new byte[m_RawVif.Length - i];
                                Array.Copy(m_RawVif, i, vifData, 0, vifData.Length);
                                i = m_RawVif.Length;
                                m_Vifs.Add(vifData);
                                m_ContainSpecialVif = true;
                                break;
                            }
                        default:
                            m_Vifs.Add(new byte[] { m_RawVif[i] });
                            break;
                    }
                }
                else if (m_Vifs.Count == 1) //check for combined vif following a primary vif
                {
                    // Directly after entry 0, a 0xFC is kept with its next byte so
                    // ProcessCombinableVif can read the extended code.
                    if (m_RawVif[i] == 0xFC)
                    {
                        m_Vifs.Add(new byte[] { m_RawVif[i], m_RawVif[i + 1] });
                        i++;
                    }
                    else
                    {
                        m_Vifs.Add(new byte[] { m_RawVif[i] });
                    }
                }
                else
                {
                    // From the third entry on, every byte stands alone, including any 0xFC.
                    m_Vifs.Add(new byte[] { m_RawVif[i] });
                }
                // With fbvifFollows armed, the first byte whose bit 7 is clear ends the VIF.
                // Everything after it is copied behind a 0x7C head byte as one entry, and the loop
                // stops. For raw 7C 11 22 this happens at the 0x7C itself and yields the entry 7C
                // 11 22. The i bound guards the case where the 0xFF branch moved i past the end.
                if (i < m_RawVif.Length && (m_RawVif[i] & 0x80) == 0 && fbvifFollows)
                {
                    byte[] vifData = new byte[m_RawVif.Length - i];
                    vifData[0] = 0x7C;
                    Array.Copy(m_RawVif, i + 1, vifData, 1, vifData.Length - 1);
                    m_Vifs.Add(vifData);
                    break;
                }
            }
            for (int i = 0; i < m_Vifs.Count; i++)
            {
                byte[] vife = m_Vifs[i];
                // Only entry 0 chooses the decoder; the 0xFB, 0xFD and base decoders read m_RawVif
                // directly rather than vife.
                if (i == 0)
                {
                    switch (vife[0])
                    {
                        case 0x7E:
                        case 0xFE:
                            continue;
                        case 0xFB:
                            ProcessFbVif();
                            break;
                        case 0xFD:
                            ProcessFdVif();
                            break;
                        case 0x7C:
                        case 0xFC:
                            {
                                // The entry's bytes after its head are decoded as ASCII; .NET's
                                // ASCII encoding turns bytes above 0x7F into '?'.
                                m_StringValueInformation = System.Text.Encoding.ASCII.GetString(vife, 1, vife.Length - 1);
                            }
                            break;
                        // A 0xFF entry marks vendor-specific data, so the result is Vendor with
                        // the multiplier left at 1.0.
                        case 0xFF:
                            if (m_ValueInformation == ValueInformation.Unknown)
                                m_ValueInformation = ValueInformation.Vendor;
                            break;
                        default:
                            ProcessBaseVif();
                            break;
                    }
                }
                else
                {
                    // A later entry whose low seven bits are 0x7F ends decoding, so neither it nor
                    // any entry after it adds a CombinableVife.
                    if ((vife[0] & 0x7F) == 0x7F) //Manufacturer specific => to end of VIFs
                        break;
                    m_CombinableVife.Add(ProcessCombinableVif(vife));
                }
            }
        }

        /// <summary>
        /// Joins, in this order, the ASCII text from a 0x7C entry, the name of each CombinableVife,
        /// and a hex dump of every entry starting with 0x7E, 0xFE or 0xFF. The delimiter goes only
        /// between non-empty parts. For raw VIF FE 22 with a space delimiter the result is "PerHour
        /// FE".
        /// </summary>
        private string GetVifExtensionString(string delimiter)
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(m_StringValueInformation))
            {
                sb.Append(m_StringValueInformation);
            }

            for (int i = 0; i < m_CombinableVife.Count; i++)
            {
                if (sb.Length > 0)
                    sb.Append(delimiter);
                sb.Append(m_CombinableVife[i].ToString());
            }

            foreach (byte[] vife in m_Vifs)
            {
                switch (vife[0])
                {
                    case 0x7E:
                    case 0xFE:
                    case 0xFF:
                        if (sb.Length > 0)
                            sb.Append(delimiter);
                        // The whole entry, head byte included, is written as uppercase two-digit
                        // hex with no separators, so the bytes of an 0xFF tail appear run
                        // together.
                        sb.Append(string.Join("", vife.Select(x => x.ToString("X2")).ToArray()));
                        break;
                    // 0x7C and 0xFC entries add nothing here; their content has already come in
                    // through m_StringValueInformation or m_CombinableVife.
                    case 0x7C:
                        {
                        }
                        break;
                    case 0xFC:
                        {
                        }
                        break;
                }
            }
            return sb.ToString();
        }
        #region ToSTring

        public override string ToString()
        {
            // Renders the data type, then function, storage, tariff and subunit in parentheses,
            // then the value information and multiplier. The multiplier uses the current culture,
            // so its decimal separator can vary.
            return m_DataType.ToString() + "(" + m_Function + "/" + m_StorageNumber + "/" + m_Tariff + "/" + m_SubUnit + ")" + " " + m_ValueInformation.ToString() + "/" + m_ValueMultiplier.ToString();
        }

        /// <summary>
        /// %v -> value information
        /// %d -> data field
        /// %t -> tariff
        /// %u -> subunit
        /// %F -> function
        /// %s -> storage number
        /// %e -> vif extension string
        /// </summary>
        public string ToStringWithTemplate(string template = "%v")
        {
            // Placeholders are replaced one after another with case-sensitive ordinal matching.
            // Lowercase %f gives the full function enum name while %F gives the short form below,
            // and any other %-sequence is left as written.
            string result = template;
            result = result.Replace("%d", m_DataType.ToString());
            result = result.Replace("%v", m_ValueInformation.ToString());
            result = result.Replace("%f", this.Function.ToString());
            result = result.Replace("%s", this.StorageNumber.ToString());
            result = result.Replace("%t", this.Tariff.ToString());
            result = result.Replace("%u", this.SubUnit.ToString());
            if (result.Contains("%F"))
            {
                //first = only functionfield
                string ff = "";
                // ErrorState, Maximum and Minimum become Err, Max and Min. Instantaneous and any
                // other function value leave an empty string in place of %F.
                switch (this.Function)
                {
                    case MbusFunctionField.ErrorState:
                        ff = "Err";
                        break;
                    case MbusFunctionField.Instantaneous:
                        ff = "";
                        break;
                    case MbusFunctionField.Maximum:
                        ff = "Max";
                        break;
                    case MbusFunctionField.Minimum:
                        ff = "Min";
                        break;
                    default:
                        break;
                }
                result = result.Replace("%F", ff);
            }
            // The extension string is built only when %e occurs and uses a single space as its
            // delimiter.
            if (result.Contains("%e"))
                result = result.Replace("%e", GetVifExtensionString(" "));
            return result;
        }
        #endregion
    }
}
