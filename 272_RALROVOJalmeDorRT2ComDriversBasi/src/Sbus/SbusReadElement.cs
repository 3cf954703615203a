/*
 * Holds one Sbus value, decodes it from a raw response buffer and converts it on request into a
 * caller's target type. UpdateDriverValue chooses a parser from the group telegram's element type
 * and, for R, T and C, from the element's own data type. It then stores the result, an error flag
 * and a UTC timestamp in m_ValueFromDriver. GetValue_ShouldBeCalledFromUpdateCallback later reads
 * that stored state and applies the converter that the static table maps to the requested type, so
 * an update must come before a meaningful read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus {
    [SerializationGuidAttribute("B95DC7A0-55F5-92AF-4CD0-088A8A697816")]
    public class SbusReadElement : ReadElement {
        /// <summary>
        /// Element-level address. Its DataType and binary parsing parameters drive both the
        /// decoding in UpdateDriverValue and the branch each converter takes.
        /// </summary>
        public SbusElementAddress Address { get; set; }

        /// <summary>
        /// Last decoded value with its error flag and timestamp. UpdateDriverValue writes it, and
        /// the converters read it through a ref argument. Being internal, it is also reachable from
        /// elsewhere in the assembly.
        /// </summary>
        internal VariableValue m_ValueFromDriver;

        /// <summary>
        /// Maps a requested target type to its converter. Keys are matched exactly, so asking for
        /// int or float finds no entry and yields an invalid result.
        /// </summary>
        private static readonly Dictionary<Type, ValueConverterDelegate> m_ConversionTable;

        /// <summary>
        /// Runs once before first use. The table is filled only here and only read afterwards.
        /// </summary>
        static SbusReadElement() {
            m_ConversionTable = new Dictionary<Type, ValueConverterDelegate>();

            m_ConversionTable[typeof(bool)] = ConvertToBool;
            m_ConversionTable[typeof(long)] = ConvertToInt64;
            m_ConversionTable[typeof(double)] = ConvertToDouble;
            m_ConversionTable[typeof(DateTime)] = ConvertToDateTime;
            m_ConversionTable[typeof(BasicTpgValue)] = ConvertToTpg;
        }




        /// <summary>
        /// Shared converter shape: returns the boxed converted value and reports through
        /// validConversion whether the address and the stored value allowed the conversion.
        /// </summary>
        private delegate object ValueConverterDelegate(IConversionContext conversionContext,
           SbusElementAddress address, ref VariableValue varValue, out bool validConversion);



        /// <summary>
        /// Accepts BasicDataType or Float32 addresses and widens the stored value according to its
        /// parsing variable type. Any other variable type or data type falls through to an invalid,
        /// null result.
        /// </summary>
        private static object ConvertToDouble(IConversionContext conversionContext,
           SbusElementAddress address, ref VariableValue varValue, out bool validConversion) {
            validConversion = true;

            if (address.DataType == SbusDataType.BasicDataType || address.DataType == SbusDataType.Float32) {
                switch (address.BinaryparsingParams.Type) {
                    case IOBinaryParsingBaseParameters.VariableType.Bit: {
                            // If Value does not hold the type the parsing parameters name, this
                            // cast throws, and GetValue_ShouldBeCalledFromUpdateCallback turns
                            // that into an invalid, null result.
                            bool val = (bool)varValue.Value;
                            // The conditional types the 0 as double, so the boxed result is always
                            // a double, 1.0 or 0.0.
                            return val ? 1.0 : 0;
                        }
                    case IOBinaryParsingBaseParameters.VariableType.UInt8: {
                            byte val = (byte)varValue.Value;
                            return (double)val;
                        }
                    case IOBinaryParsingBaseParameters.VariableType.SInt32: {
                            int val = (int)varValue.Value;
                            return (double)val;
                        }
                    case IOBinaryParsingBaseParameters.VariableType.Float32: {
                            float val = (float)varValue.Value;
                            return (double)val;
                        }
                }
            }

            validConversion = false;
            return null;
        }

        /// <summary>
        /// For numeric sources only an exact 1 maps to true. UInt8 2 or Float32 0.5 give false, not
        /// an error.
        /// </summary>
        private static object ConvertToBool(IConversionContext conversionContext,
            SbusElementAddress address, ref VariableValue varValue, out bool validConversion) {
            validConversion = true;

            if (address.DataType == SbusDataType.BasicDataType || address.DataType == SbusDataType.Float32) {
                switch (address.BinaryparsingParams.Type) {
                    case IOBinaryParsingBaseParameters.VariableType.Bit: {
                            bool val = (bool)varValue.Value;
                            return val;
                        }
                    case IOBinaryParsingBaseParameters.VariableType.UInt8: {
                            byte val = (byte)varValue.Value;
                            return val == 1;
                        }
                    case IOBinaryParsingBaseParameters.VariableType.SInt32: {
                            int val = (int)varValue.Value;
                            return val == 1;
                        }
                    case IOBinaryParsingBaseParameters.VariableType.Float32: {
                            float val = (float)varValue.Value;
                            return val == 1;
                        }
                }
            }

            validConversion = false;
            return null;
        }

        /// <summary>
        /// Same address checks as ConvertToDouble, returning a boxed long; a bit becomes 1 or 0.
        /// </summary>
        private static object ConvertToInt64(IConversionContext conversionContext,
            SbusElementAddress address, ref VariableValue varValue, out bool validConversion) {
            validConversion = true;

            if (address.DataType == SbusDataType.BasicDataType || address.DataType == SbusDataType.Float32) {
                switch (address.BinaryparsingParams.Type) {
                    case IOBinaryParsingBaseParameters.VariableType.Bit: {
                            bool val = (bool)varValue.Value;
                            return val ? 1L : 0L;
                        }
                    case IOBinaryParsingBaseParameters.VariableType.UInt8: {
                            byte val = (byte)varValue.Value;
                            return (long)val;
                        }
                    case IOBinaryParsingBaseParameters.VariableType.SInt32: {
                            int val = (int)varValue.Value;
                            return (long)val;
                        }
                    case IOBinaryParsingBaseParameters.VariableType.Float32: {
                            float val = (float)varValue.Value;
                            // The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes
                            // -2.
                            return (long)val;
                        }
                }
            }

            validConversion = false;
            return null;
        }

        /// <summary>
        /// Only SystemTime addresses convert. The stored value must already be a DateTime, as the K
        /// branch of UpdateDriverValue stores it.
        /// </summary>
        private static object ConvertToDateTime(IConversionContext conversionContext,
            SbusElementAddress address, ref VariableValue varValue, out bool validConversion) {
            validConversion = true;
            if (address.DataType == SbusDataType.SystemTime) {
                return (DateTime)varValue.Value;
            }
            validConversion = false;
            return DateTime.MinValue;
        }

        /// <summary>
        /// Only the two TPG data types convert, returning the BasicTpgValue built by the TPG branch
        /// of UpdateDriverValue.
        /// </summary>
        private static object ConvertToTpg(IConversionContext conversionContext,
           SbusElementAddress address, ref VariableValue varValue, out bool validConversion) {
            validConversion = true;
            if ((address.DataType == SbusDataType.TPG_FourTransitionsPerDay) ||
                (address.DataType == SbusDataType.TPG_TwoTransitionsPerDay)) {
                return (BasicTpgValue)varValue.Value;
            }
            validConversion = false;
            return DateTime.MinValue;
        }

        /// <summary>
        /// Decodes buffer from offset 0 according to the group telegram's element type and records
        /// the outcome. Any exception, such as an index past the end of a short buffer or a failed
        /// cast, is caught and only sets the error flag. The timestamp advances only on success, so
        /// after a failure it still shows the last good read.
        /// </summary>
        public void UpdateDriverValue(SbusTelegramBase groupAddress, byte[] buffer, int maxOffset) {
            bool commError = false;

            try {
                switch (groupAddress.ElementType) {
                    case ElementType.R:
                    case ElementType.T:
                    case ElementType.C: {
                            switch (Address.DataType) {
                                case SbusDataType.Float32: {
                                        m_ValueFromDriver.Value = IOBinaryParsingExtension.ParseSaiaFloat(Address.m_BinaryparsingParams, buffer, 0);
                                        break;
                                    }
                                case SbusDataType.BasicDataType: {
                                        if (!Address.m_BinaryparsingParams.TryGetValue(buffer, 0, buffer.Length, out m_ValueFromDriver.Value)) {
                                            commError = true;
                                        }
                                        break;
                                    }
                                case SbusDataType.TPG_FourTransitionsPerDay:
                                case SbusDataType.TPG_TwoTransitionsPerDay: {
                                        // The two-transitions layout makes one pass per day,
                                        // reading its single on/off pair from two tables 28 bytes
                                        // apart. The four-transitions layout makes four passes per
                                        // day over consecutive 4-byte entries.
                                        int transitionsCount = Address.DataType == SbusDataType.TPG_TwoTransitionsPerDay ? 1 : 4;
                                        List<BasicTpgValueItem> resultItems = new List<BasicTpgValueItem>();
                                        // Builds a week schedule as a list of switch points. Each
                                        // item's StartTime carries the day index in its Days part,
                                        // so day 2 at 08:00 is 2.08:00:00.
                                        for (int dayNb = 0; dayNb < 7; dayNb++) {
                                            for (int a = 0; a < transitionsCount; a++) {
                                                int iIndex;
                                                int transitionData;
                                                if (Address.DataType == SbusDataType.TPG_TwoTransitionsPerDay) {
                                                    // Day d reads bytes 4d+2 and 4d+3 for the start and
                                                    // 4d+30 and 4d+31 for the end. Day 6 needs bytes up
                                                    // to 55, and a shorter buffer throws and ends as a
                                                    // communication error.
                                                    iIndex = 4 * dayNb + 28 * a;
                                                    transitionData = (buffer[iIndex + 2] << 24) | (buffer[iIndex + 3] << 16) |
                                                        (buffer[iIndex + 2 + 28] << 8) | (buffer[iIndex + 3 + 28]);
                                                }
                                                else {
                                                    // Entry a of day d is the big-endian word at bytes
                                                    // 16d+4a to 16d+4a+3. The last one, day 6 entry 3,
                                                    // ends at byte 111.
                                                    iIndex = 16 * dayNb + 4 * a;
                                                    transitionData = (buffer[iIndex] << 24) | (buffer[iIndex + 1] << 16) |
                                                        (buffer[iIndex + 2] << 8) | (buffer[iIndex + 3]);
                                                }
                                                // The upper 16 bits hold the start and the lower 16
                                                // bits the end, each as HHMM in decimal. Word
                                                // 0x032004B0 gives start 800 and end 1200, an
                                                // interval from 08:00 to 12:00.
                                                int transitionIntervalStart = (transitionData >> 16);
                                                int transitionIntervalEnd = transitionData & 0xffff;
                                                // Equal start and end mean no interval here, and a
                                                // start above 2359 is ignored; either way the entry
                                                // adds nothing in this branch.
                                                if (transitionIntervalStart != transitionIntervalEnd) {
                                                    if (transitionIntervalStart <= 2359) {
                                                        // An on point is added only when the list is empty
                                                        // or ends in an off point, so a start after an
                                                        // interval still open does not add a second on point
                                                        // in a row.
                                                        bool addInterval = (resultItems.Count > 0 && !resultItems[resultItems.Count - 1].BoolValue) ||
                                                            (resultItems.Count == 0);
                                                        if (addInterval) {
                                                            BasicTpgValueItem oTpgItem = new BasicTpgValueItem() {
                                                                StartTime = new TimeSpan(dayNb, transitionIntervalStart / 100, transitionIntervalStart % 100, 0),
                                                                BoolValue = true,
                                                                Float32Value = 1.0f,
                                                                Int16Value = 1
                                                            };
                                                            resultItems.Add(oTpgItem);
                                                        }
                                                        // An end of 0 adds no off point, which leaves the
                                                        // interval open until a later entry adds one.
                                                        if (transitionIntervalEnd != 0 && transitionIntervalEnd <= 2359) {
                                                            BasicTpgValueItem oTpgItem = new BasicTpgValueItem() {
                                                                StartTime = new TimeSpan(dayNb, transitionIntervalEnd / 100, transitionIntervalEnd % 100, 0),
                                                                BoolValue = false,
                                                                Float32Value = 0.0f,
                                                                Int16Value = 0
                                                            };
                                                            resultItems.Add(oTpgItem);
                                                        }
                                                    }
                                                }
                                                // Start and end both 2359 mark a whole day: on at
                                                // 00:00 and off at 23:59 of that day. The branch
                                                // above skipped this entry because start equals end.
                                                if (transitionIntervalStart == 2359 && transitionIntervalEnd == 2359) {
                                                    resultItems.Add(new BasicTpgValueItem() {
                                                        StartTime = new TimeSpan(dayNb, 0, 0, 0),
                                                        BoolValue = true,
                                                        Float32Value = 1.0f,
                                                        Int16Value = 1
                                                    });
                                                    resultItems.Add(new BasicTpgValueItem() {
                                                        StartTime = new TimeSpan(dayNb, 23, 59, 0),
                                                        BoolValue = false,
                                                        Float32Value = 0.0f,
                                                        Int16Value = 0
                                                    });
                                                }
                                            }
                                        }
                                        // An empty schedule becomes a single off point at day 0,
                                        // 00:00, so the stored value always has at least one item.
                                        if (resultItems.Count == 0) {
                                            resultItems.Add(new BasicTpgValueItem() {
                                                StartTime = new TimeSpan(0, 0, 0, 0),
                                                BoolValue = false,
                                                Float32Value = 0.0f,
                                                Int16Value = 0
                                            });
                                        }
                                        m_ValueFromDriver.Value = new BasicTpgValue() { WeekItems = resultItems.ToArray() };
                                        break;
                                    }
                            }
                            break;
                        }
                    case ElementType.F:
                    case ElementType.I:
                    case ElementType.O: {
                            if (!Address.m_BinaryparsingParams.TryGetValue(buffer, 0, buffer.Length, out m_ValueFromDriver.Value)) {
                                commError = true;
                            }
                            break;
                        }
                    case ElementType.K: {
                            // Bytes 2 to 7 are passed through BcdToInt as year, month, day, hour,
                            // minute and second, in the order the DateTime constructor takes them.
                            int year = ParsingHelpers.BcdToInt(buffer[2]);

                            // Two-digit year window: a decoded 23 becomes 2023 and 95 becomes
                            // 1995.
                            if (year < 80) {
                                year += 2000;
                            }
                            else {
                                year += 1900;
                            }
                            // An impossible date, such as month 13, makes the constructor throw.
                            // This catch turns that into the error flag.
                            try {
                                DateTime dt = new DateTime(year, ParsingHelpers.BcdToInt(buffer[3]), ParsingHelpers.BcdToInt(buffer[4]), ParsingHelpers.BcdToInt(buffer[5]), ParsingHelpers.BcdToInt(buffer[6]), ParsingHelpers.BcdToInt(buffer[7]), DateTimeKind.Local);
                                m_ValueFromDriver.Value = dt;
                            }
                            catch {
                                commError = true;
                            }
                            break;
                        }
                    default: {
                            commError = true;
                            break;
                        }
                }
            }
            catch {
                commError = true;
            }

            // The flag is always overwritten, so a successful read clears an earlier error.
            m_ValueFromDriver.CommError = commError;
            if (!commError) {
                m_ValueFromDriver.TimeStamp = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Base state is read before Address, matching the order in WriteTo.
        /// </summary>
        public override void ReadFrom(IReader reader) {
            base.ReadFrom(reader);
            this.Address = reader.ReadObject<SbusElementAddress>("http://dev.example/rt2com", "sea");
        }

        public override void WriteTo(IWriter writer) {
            base.WriteTo(writer);
            writer.WriteObject("http://dev.example/rt2com", "sea", this.Address);
        }

        /// <summary>
        /// Copies the error flag and timestamp of the last update whatever the conversion outcome,
        /// then looks up a converter for the requested type. An unsupported type or a converter
        /// exception gives ValidValue false and a null Value. A converter that declines sets
        /// ValidValue false itself through the out argument.
        /// </summary>
        public override GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(IConversionContext conversionContext, Type typeToConvertTo) {
            GetValueItem getValueItem = new GetValueItem();

            getValueItem.ComError = m_ValueFromDriver.CommError;
            getValueItem.Timestamp = m_ValueFromDriver.TimeStamp;

            if (m_ConversionTable.TryGetValue(typeToConvertTo, out ValueConverterDelegate valueConverterDelegate)) {
                try {
                    getValueItem.Value = valueConverterDelegate(conversionContext, this.Address, ref m_ValueFromDriver, out getValueItem.ValidValue);
                }
                catch {
                    getValueItem.ValidValue = false;
                    getValueItem.Value = null;
                }
            }
            else {
                getValueItem.ValidValue = false;
                getValueItem.Value = null;
            }

            return getValueItem;
        }
    }
}
