/*
 * Holds the property address that BacnetClient reads and writes, and the structured values that
 * encode and decode themselves through the client's EncodeValue and UpdateItem helpers. The
 * client's BuildReturnValue creates these value types by reflection and calls Decode. The count
 * Decode returns advances the client's read offset. The client's write paths call Encode, and the
 * count it returns is added to the packet length. The flag types map bit-string bits to booleans.
 * The date and time types turn 0xff wildcard bytes into Any flags plus default values.
 * WeeklySchedule rebuilds seven per-day lists from, and into, nested opening and closing tags.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Identifies one property of one object on one device, and says how its value is typed on the
    /// wire and which native type it is decoded into.
    /// </summary>
    public class BacnetFullAddress
    {
        private string m_ObjectName = "";
        private BacnetDevice m_Device;
        private BacnetObject m_ObjectType;
        private int m_ObjectInstance;
        private BacnetProperty m_PropertyId = BacnetProperty.PresentValue;
        private BacnetValueType m_PropertyType = BacnetValueType.Real;
        /// <summary>
        /// -1 means no array index; the client's request builders only encode an index when it
        /// differs from -1.
        /// </summary>
        private int m_ArrayIndex = -1;
        /// <summary>
        /// Passed to BuildReturnValue; a type implementing IBacnetComplexValue makes the client
        /// create that type and call its Decode instead of UpdateItem.
        /// </summary>
        private Type m_InterpretAs = typeof(double);
        private object m_Tag;

        public BacnetDevice Device { get { return m_Device; } set { m_Device = value; } }
        /// <summary>
        /// Returns null rather than throwing when no device is attached.
        /// </summary>
        public BacnetNetworkAddress NetworkAddress { get { if (m_Device == null) return null; else return m_Device.NetworkAddress; } }
        public BacnetObject ObjectType { get { return m_ObjectType; } set { m_ObjectType = value; } }
        public int ObjectInstance { get { return m_ObjectInstance; } set { m_ObjectInstance = value; } }
        public string ObjectName { get { return m_ObjectName; } set { m_ObjectName = value; } }
        public BacnetProperty PropertyId { get { return m_PropertyId; } set { m_PropertyId = value; } }
        public BacnetValueType PropertyType { get { return m_PropertyType; } set { m_PropertyType = value; } }
        public int ArrayIndex { get { return m_ArrayIndex; } set { m_ArrayIndex = value; } }
        public Type InterpretAs { get { return m_InterpretAs; } set { m_InterpretAs = value; } }

        /// <summary>
        /// Packs the object type into the bits above bit 22 and the instance into the low 22 bits;
        /// for example type 2, instance 5 gives 2 &lt;&lt; 22 | 5 = 8388613. The setter splits it
        /// back with a shift and a 0x3fffff mask.
        /// </summary>
        public int ObjectId { get { return ((int)m_ObjectType) << 22 | m_ObjectInstance; } set { m_ObjectType = (BacnetObject)((int)value >> 22); m_ObjectInstance = ((int)value & 0x3fffff); } }
        public object Tag { get { return m_Tag; } set { m_Tag = value; } }


        /// <summary>
        /// Constructs a Bacnet Full Address
        /// </summary>
        public BacnetFullAddress()
        {
            // Starts with a fresh device so that Device and NetworkAddress are not null on a new
            // address.
            m_Device = new BacnetDevice();
        }


        /// <summary>
        /// Gets the Bacnet Full Address from a Bacnet client
        /// </summary>
        /// <param name="device"></param>
        /// <param name="objectId"></param>
        /// <param name="propertyId"></param>
        /// <param name="propertyType"></param>
        /// <param name="interpretAs"></param>
        /// <param name="arrayIndex"></param>
        public BacnetFullAddress(BacnetDevice device, int objectId, BacnetProperty propertyId, BacnetValueType propertyType, Type interpretAs, int arrayIndex)
        {
            // Default
            m_Device = new BacnetDevice();

            // If device present, use it
            if (device != null)
                m_Device = device;

            // Interpret the rest
            ObjectId = objectId;
            m_PropertyId = propertyId;
            m_PropertyType = propertyType;
            m_InterpretAs = interpretAs;
            m_ArrayIndex = arrayIndex;
        }


        /// <summary>
        /// Clones a Bacnet Address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static BacnetFullAddress CloneAddress(BacnetFullAddress address)
        {
            // Copies the object, property, type, interpretation and index fields; ObjectName and
            // Tag are not copied by this overload.
            BacnetFullAddress cloneAddress = new BacnetFullAddress();

            // If valid, do the copy
            if (cloneAddress != null)
            {
                cloneAddress.ObjectType = address.ObjectType;
                cloneAddress.ObjectInstance = address.ObjectInstance;
                cloneAddress.PropertyId = address.PropertyId;
                cloneAddress.PropertyType = address.PropertyType;
                cloneAddress.InterpretAs = address.InterpretAs;
                cloneAddress.ArrayIndex = address.ArrayIndex;
                // The clone keeps a reference to the same BacnetDevice instance, so changes to
                // that device are seen through both addresses.
                cloneAddress.m_Device = address.Device;
            }

            return cloneAddress;
        }


        /// <summary>
        /// Clones a Bacnet Address with the property and interpreted params
        /// </summary>
        /// <param name="address"></param>
        /// <param name="property"></param>
        /// <param name="interpretAs"></param>
        /// <returns></returns>
        public static BacnetFullAddress CloneAddress(BacnetFullAddress address, BacnetProperty property, Type interpretAs)
        {
            // Builds on the plain clone and then replaces the property and the decode type, so one
            // object can be re-addressed for another property.
            BacnetFullAddress cloneAddress = CloneAddress(address);

            // If valid
            if (cloneAddress != null)
            {
                cloneAddress.PropertyId = property;
                cloneAddress.InterpretAs = interpretAs;
            }

            return cloneAddress;
        }


        /// <summary>
        /// Clones a Bacnet Address with the property, interpreted params, and tag params
        /// </summary>
        /// <param name="address"></param>
        /// <param name="property"></param>
        /// <param name="interpretAs"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static BacnetFullAddress CloneAddress(BacnetFullAddress address, BacnetProperty property, Type interpretAs, object tag)
        {
            BacnetFullAddress cloneAddress = CloneAddress(address, property, interpretAs);

            // If valid
            if (cloneAddress != null)
            {
                // Only this overload carries the Tag over to the clone.
                cloneAddress.Tag = tag;
            }

            return cloneAddress;
        }


        /// <summary>
        /// Prints the object type, instance, and property ID of the Bacnet Address
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Produces text such as "AnalogIn/5 - PresentValue" from the enum names and the
            // instance number.
            return m_ObjectType + "/" + m_ObjectInstance + " - " + m_PropertyId;
        }

    }    
}


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes
{
    /// <summary>
    /// Bit-string value whose first four bits become the InAlarm, Fault, Overriden and OutOfService
    /// flags.
    /// </summary>
    public class StatusFlags : IBacnetComplexValue
    {
        private bool m_InAlarm;
        private bool m_Fault;
        private bool m_Overriden;
        private bool m_OutOfService;

        public bool InAlarm { get { return m_InAlarm; } set { m_InAlarm = value; } }
        public bool Fault { get { return m_Fault; } set { m_Fault = value; } }
        public bool Overriden { get { return m_Overriden; } set { m_Overriden = value; } }
        public bool OutOfService { get { return m_OutOfService; } set { m_OutOfService = value; } }

        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            object out_value = null;
            // UpdateItem chooses the decoding from the tag byte at valuePos. For a bit string it
            // reverses the bit order inside each data byte, so the first bit sent lands in 0x1. A
            // data byte 0xC0 becomes 0x03, which sets InAlarm and Fault.
            int out_Len = client.UpdateItem(value, valuePos, typeof(int), ref out_value);

            if (out_value != null)
            {
                m_InAlarm = ((int)out_value & 0x1) != 0;
                m_Fault = ((int)out_value & 0x2) != 0;
                m_Overriden = ((int)out_value & 0x4) != 0;
                m_OutOfService = ((int)out_value & 0x8) != 0;
            }

            // The returned count is the tag plus its content bytes, which is how far the caller's
            // offset moves.
            return out_Len;
        }

        public int Encode(BacnetClient client, byte[] value, int offset)
        {
          // EncodeValue returns the offset just past what it wrote, so subtracting offset gives
          // the number of bytes added.
          return (client.EncodeValue(value, offset, BacnetValueType.BitString, -1,0) - offset);
        }

        public override string ToString()
        {
            string result = "[";
            if (m_InAlarm)
                result += "InAlarm " ;
            if (m_Fault)
                result += "Fault ";
            if (m_Overriden)
                result += "Overriden ";
            if (m_OutOfService)
                result += "OutOfService ";

            // Drops the trailing space that the last flag added, so the result reads "[InAlarm
            // Fault]", or "[]" when no flag is set.
            if (result.EndsWith(" "))
                result = result.Substring(0, result.Length - 1);

            return result + "]";
        }
    }


    /// <summary>
    /// Two-bit bit string: the first bit sent maps to HighLimit and the second to LowLimit, using
    /// the same bit reversal as StatusFlags.
    /// </summary>
    public class LimitEnable : IBacnetComplexValue
    {
        private bool m_HighLimit;
        private bool m_LowLimit;

        public bool HighLimit { get { return m_HighLimit; } set { m_HighLimit = value; } }
        public bool LowLimit { get { return m_LowLimit; } set { m_LowLimit = value; } }

        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            object out_value = null;
            int out_Len = client.UpdateItem(value, valuePos, typeof(int), ref out_value);

            if (out_value != null)
            {
                m_HighLimit = ((int)out_value & 0x1) != 0;
                m_LowLimit = ((int)out_value & 0x2) != 0;
            }

            return out_Len;
        }

        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            int outValue = 0;

            outValue |= m_HighLimit ? 0x1 : 0;
            outValue |= m_LowLimit ? 0x2 : 0;

            // For HighLimit only, outValue is 1, and EncodeValue writes 0x82 (bit-string tag, two
            // content bytes), 0x07 (seven unused bits) and 0x80, so 3 is returned.
            return (client.EncodeValue(value, offset, BacnetValueType.BitString, -1, outValue) - offset);
        }

        public override string ToString()
        {
            string result = "[";
            if (HighLimit)
                result += "HighLimit ";
            if (LowLimit)
                result += "LowLimit ";

            if (result.EndsWith(" "))
                result = result.Substring(0, result.Length - 1);

            return result + "]";
        }
    }


    /// <summary>
    /// Three-bit bit string in the order OffNormal, Fault, Normal; the property names do not follow
    /// the bit order, so the masks below set it.
    /// </summary>
    public class EventEnable : IBacnetComplexValue
    {
        private bool m_Normal;
        private bool m_OffNormal;
        private bool m_Fault;



        public bool Normal { get { return m_Normal; } set { m_Normal = value; } }
        public bool OffNormal { get { return m_OffNormal; } set { m_OffNormal = value; } }
        public bool Fault { get { return m_Fault; } set { m_Fault = value; } }

        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            object out_value = null;
            int out_Len = client.UpdateItem(value, valuePos, typeof(int), ref out_value);

            if (out_value != null)
            {
                m_OffNormal = ((int)out_value & 0x1) != 0;
                m_Fault = ((int)out_value & 0x2) != 0;
                m_Normal = ((int)out_value & 0x4) != 0;
            }

            return out_Len;
        }

        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            int outValue = 0;

            outValue |= m_OffNormal ? 0x1 : 0;
            outValue |= m_Fault ? 0x2 : 0;
            outValue |= m_Normal ? 0x4 : 0;

            // With all three flags set, outValue is 7 and the bytes written are 0x82, 0x05 (five
            // unused bits) and 0xE0, giving a length of 3.
            return (client.EncodeValue(value, offset, BacnetValueType.BitString, -1, outValue) - offset);
        }

        public override string ToString()
        {
            string result = "[";
            if (OffNormal)
                result += "OffNormal ";
            if (Fault)
                result += "Fault ";
            if (Normal)
                result += "Normal ";

            if (result.EndsWith(" "))
                result = result.Substring(0, result.Length - 1);

            return result + "]";
        }
    }


    /// <summary>
    /// Date value in which each field can be a wildcard. On decode a wildcard sets the matching Any
    /// flag and puts a default value in the field. On encode the flag makes 0xff go out in that
    /// field's place.
    /// </summary>
    public class BacnetDate : IBacnetComplexValue
    {
        int m_DayOfWeek = 1;
        int m_Day = 1;
        int m_Month = 1;
        int m_Year = 1970;

        private bool m_AnyDay;
        private bool m_AnyMonth;
        private bool m_AnyYear;
        private bool m_AnyDayOfWeek;

        public int DayOfWeek { get { return m_DayOfWeek; } set { m_DayOfWeek = value; } }
        public int Day { get { return m_Day; } set { m_Day = value; } }
        public int Month { get { return m_Month; } set { m_Month = value; } }
        public int Year { get { return m_Year; } set { m_Year = value; } }
        /// <summary>
        /// Only the day, month and year wildcards count here; a wildcard day of week alone does not
        /// make the date repeating.
        /// </summary>
        public bool RepeatingDate { get { return m_AnyDay || m_AnyMonth || m_AnyYear; } }
        public bool AnyDayOfWeek { get { return m_AnyDayOfWeek; } set { m_AnyDayOfWeek = value; } }
        public bool AnyDay { get { return m_AnyDay; } set { m_AnyDay = value; } }
        public bool AnyMonth { get { return m_AnyMonth; } set { m_AnyMonth = value; } }
        public bool AnyYear { get { return m_AnyYear; } set { m_AnyYear = value; } }

        public DateTime Date
        {
            get { return new DateTime(m_Year, m_Month, m_Day); }
            set
            {
                m_Year = value.Year;
                m_Month = value.Month;
                m_Day = value.Day;
                // .NET numbers Sunday as 0, and the field keeps Monday to Sunday as 1 to 7, so 0
                // is changed to 7.
                m_DayOfWeek = (int)value.DayOfWeek;
                if (m_DayOfWeek == 0)
                    m_DayOfWeek = 7;

                // The day-of-week wildcard is left as it was; only the day, month and year flags
                // are cleared.
                m_AnyDay = m_AnyMonth = m_AnyYear = false;
            }
        }

        /// <summary>
        /// Construct a BacnetDate with unspecified values (any)
        /// </summary>
        public BacnetDate()
        {
        }


        public BacnetDate(int year, int month, int day, int dayOfWeek)
            : this(year, false, month, false, day, false, dayOfWeek, false)
        {
        }


        public BacnetDate(int year, bool anyYear, int month, bool anyMonth, int day, bool anyDay, int dayOfWeek, bool anyDayOfWeek)
        {
            Year = year;
            AnyYear = anyYear;
            Month = month;
            AnyMonth = anyMonth;
            Day = day;
            AnyDay = anyDay;
            // With -1 the weekday is computed through the Date property, which needs Year, Month
            // and Day to be set above first. It throws for an impossible date. AnyDayOfWeek is
            // then set, so Encode still writes 0xff for the weekday.
            if (dayOfWeek != -1)
            {
                DayOfWeek = dayOfWeek;
                AnyDayOfWeek = anyDayOfWeek;
            }
            else
            {
                DayOfWeek = (int)Date.DayOfWeek;
                AnyDayOfWeek = true;
            }
        }


        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            // Needs the tag byte and four data bytes; returning 0 tells the caller nothing was
            // consumed.
            if (valuePos < 0 || valuePos + 5 > value.Length)
                return 0;

            // Accepts the application Date tag (0xA0) or any tag whose low nibble is 12, which is
            // what Encode writes for a context tag with four data bytes. Any other byte is skipped
            // by returning 1.
            if ((value[valuePos] & 0xF8) != 0xa0 && (value[valuePos] & 0x0f) != 12)
                return 1; // Not BacnetDate

            m_Year = (value[valuePos + 1] + 1900);
            m_Month = value[valuePos + 2];
            m_Day = value[valuePos + 3];
            m_DayOfWeek = value[valuePos + 4];

            // The year byte is an offset from 1900, so the wildcard byte 255 comes out as 2155.
            // Each wildcard field is then replaced by 1970, 1 or 1 so that Date stays
            // constructible.
            m_AnyYear = (m_Year == 2155);
            m_AnyMonth = (m_Month == 0xff);
            m_AnyDay = (m_Day == 0xff);
            m_AnyDayOfWeek = (m_DayOfWeek == 0xff);

            m_Year = m_AnyYear ? 1970 : m_Year;
            m_Month = m_AnyMonth ? 1 : m_Month;
            m_Day = m_AnyDay ? 1 : m_Day;
            m_DayOfWeek = m_AnyDayOfWeek ? 1 : m_DayOfWeek;
            // One tag byte plus year, month, day and weekday.
            return 5;
        }

        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            return Encode(client, value, offset, 0xff);
        }

        public int Encode(BacnetClient client, byte[] value, int offset, byte contextTag)
        {
            // A context tag below 16 is written as (tag << 4) | 0x0C, for example 0x2C for tag 2.
            // The default 0xff from the other overload writes the application Date tag 0xA4.
            if (contextTag < 16)
                value[offset] = (byte)((contextTag << 4) | 0xc);
            else
                value[offset] = 0xa4;

            value[offset + 1] = (byte)(m_AnyYear ? 0xff : (m_Year - 1900));
            value[offset + 2] = (byte)(m_AnyMonth ? 0xff : m_Month);
            value[offset + 3] = (byte)(m_AnyDay ? 0xff : m_Day);
            value[offset + 4] = (byte)(m_AnyDayOfWeek ? 0xff : m_DayOfWeek);
            return 5;
        }

        /// <summary>
        /// Gives "day.month.year/weekday." with "*" for wildcards; a wildcard year is followed by
        /// "." instead of "/".
        /// </summary>
        public override string ToString()
        {
            string result = "";
            if (AnyDay)
                result += "*.";
            else
                result += Day + ".";

            if (AnyMonth)
                result += "*.";
            else
                result += Month + ".";

            if (AnyYear)
                result += "*.";
            else
                result += Year + "/";

            if (AnyDayOfWeek)
                result += "*";
            else
                result += DayOfWeek + ".";

            return result;
        }
    }

    /// <summary>
    /// Week-and-day value made of three raw bytes (month, week of month, day of week) with no tag
    /// byte of its own, so the caller positions valuePos on the first data byte.
    /// </summary>
    public class BacnetWeekNDay : IBacnetComplexValue
    {
        int m_DayOfWeek = 1;
        int m_Month = 1;
        int m_WeekOfMonth = 1;
        private bool m_AnyDayOfWeek;
        private bool m_AnyMonth;
        private bool m_AnyWeekOfMonth;

        public int DayOfWeek { get { return m_DayOfWeek; } set { m_DayOfWeek = value; } }
        public int Month { get { return m_Month; } set { m_Month = value; } }
        public int WeekOfMonth { get { return m_WeekOfMonth; } set { m_WeekOfMonth = value; } }

        public bool RepeatingDate { get { return m_AnyDayOfWeek || m_AnyMonth || m_AnyWeekOfMonth; } }
        public bool AnyDayOfWeek { get { return m_AnyDayOfWeek; } set { m_AnyDayOfWeek = value; } }
        public bool AnyMonth { get { return m_AnyMonth; } set { m_AnyMonth = value; } }
        public bool AnyWeekOfMonth { get { return m_AnyWeekOfMonth; } set { m_AnyWeekOfMonth = value; } }

        /// <summary>
        /// Construct a BacnetWeekNDay with default values
        /// </summary>
        public BacnetWeekNDay()
        {
        }


        public BacnetWeekNDay(int month, int weekOfMonth, int dayOfWeek)
            : this(month, false, weekOfMonth, false, dayOfWeek, false)
        {
        }


        public BacnetWeekNDay(int month, bool anyMonth, int weekOfMonth, bool anyWeekOfMonth, int dayOfWeek, bool anyDayOfWeek)
        {
            Month = month;
            AnyMonth = anyMonth;
            WeekOfMonth = weekOfMonth;
            AnyWeekOfMonth = anyWeekOfMonth;
            DayOfWeek = dayOfWeek;
            AnyDayOfWeek = anyDayOfWeek;
        }


        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            // Fewer than three bytes left decodes nothing and returns 0, which callers treat as no
            // progress.
            if (valueLength >= 3)
            {
                m_Month = value[valuePos];
                m_WeekOfMonth = value[valuePos + 1];
                m_DayOfWeek = value[valuePos + 2];

                m_AnyDayOfWeek = (m_DayOfWeek == 0xff);
                m_AnyMonth = (m_Month == 0xff);
                m_AnyWeekOfMonth = (m_WeekOfMonth == 0xff);

                m_DayOfWeek = m_AnyDayOfWeek ? 1 : m_DayOfWeek;
                m_Month = m_AnyMonth ? 1 : m_Month;
                m_WeekOfMonth = m_AnyWeekOfMonth ? 1 : m_WeekOfMonth;

                return 3;
            }
            else
                return 0;
        }

        /// <summary>
        /// Writes only the three data bytes; 0xff marks each wildcard field, and any tag must be
        /// written by the caller.
        /// </summary>
        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            value[offset + 0] = (byte)(m_AnyMonth ? 0xff : m_Month);
            value[offset + 1] = (byte)(m_AnyWeekOfMonth ? 0xff : m_WeekOfMonth);
            value[offset + 2] = (byte)(m_AnyDayOfWeek ? 0xff : m_DayOfWeek);
            return 3;
        }

        public override string ToString()
        {
            string result = "";

            if (AnyMonth)
                result += "*.";
            else
                result += Month + "/";

            if (AnyWeekOfMonth)
                result += "*/";
            else
                result += WeekOfMonth + "/";

            if (AnyDayOfWeek)
                result += "*";
            else
                result += DayOfWeek;

            return result;
        }
    }

    /// <summary>
    /// Time-of-day value with per-field wildcards. MiliSecs holds milliseconds, while the wire byte
    /// holds hundredths of a second.
    /// </summary>
    public class BacnetTime : IBacnetComplexValue
    {
        private int m_Hour;
        private int m_Minute;
        private int m_Seconds;
        private int m_MiliSecs;

        private bool m_AnyHour;
        private bool m_AnyMinute;
        private bool m_AnySeconds;
        private bool m_AnyMiliSecs;

        public int Hour { get { return m_Hour; } set { m_Hour = value; } }
        public int Minute { get { return m_Minute; } set { m_Minute = value; } }
        public int Seconds { get { return m_Seconds; } set { m_Seconds = value; } }
        public int MiliSecs { get { return m_MiliSecs; } set { m_MiliSecs = value; } }

        public bool RepeatingDate { get { return m_AnyHour || m_AnyMinute || m_AnySeconds || m_AnyMiliSecs; } }
        public bool AnyHour { get { return m_AnyHour; } set { m_AnyHour = value; } }
        public bool AnyMinute { get { return m_AnyMinute; } set { m_AnyMinute = value; } }
        public bool AnySeconds { get { return m_AnySeconds; } set { m_AnySeconds = value; } }
        public bool AnyMiliSecs { get { return m_AnyMiliSecs; } set { m_AnyMiliSecs = value; } }

        public DateTime Time
        {
            get
            {
                DateTime dtnow = DateTime.Now;

                // There is no date part, so the current day is used; the result can only be
                // compared within the same day.
                return new DateTime(dtnow.Year, DateTime.Now.Month, DateTime.Now.Day, m_Hour, m_Minute, m_Seconds, m_MiliSecs);
            }
            set
            {
                m_Hour = value.Hour;
                m_Minute = value.Minute;
                m_Seconds = value.Second;
                m_MiliSecs = value.Millisecond;

                m_AnyHour = m_AnyMinute = m_AnySeconds = m_AnyMiliSecs = false;
            }
        }

        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            if (valuePos < 0 || valuePos + 5 > value.Length)
                return 0;

            // Only the application Time tag (0xB0) is accepted; a context-tagged time is skipped
            // by returning 1.
            if ((value[valuePos] & 0xF8) != 0xb0)
                return 1; // Not BacnetTime

            m_Hour = value[valuePos + 1];
            m_Minute = value[valuePos + 2];
            m_Seconds = value[valuePos + 3];
            m_MiliSecs = value[valuePos + 4];

            m_AnyHour = (m_Hour == 0xff);
            m_AnyMinute = (m_Minute == 0xff);
            m_AnySeconds = (m_Seconds == 0xff);
            m_AnyMiliSecs = (m_MiliSecs == 0xff);

            m_Hour = m_AnyHour ? 0 : m_Hour;
            m_Minute = m_AnyMinute ? 0 : m_Minute;
            m_Seconds = m_AnySeconds ? 0 : m_Seconds;
            // Hundredths are scaled to milliseconds, so a byte of 50 becomes 500; a wildcard field
            // becomes 0.
            m_MiliSecs = m_AnyMiliSecs ? 0 : m_MiliSecs * 10;

            return 5;
        }

        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            // 0xB4 is application tag 11 (Time) with a length of 4. The fourth byte holds
            // hundredths of a second.
            value[offset] = 0xb4;
            value[offset + 1] = (byte)(m_AnyHour ? 0xff : m_Hour);
            value[offset + 2] = (byte)(m_AnyMinute ? 0xff : m_Minute);
            value[offset + 3] = (byte)(m_AnySeconds ? 0xff : m_Seconds);
            // Scales back to hundredths, so 500 ms goes out as 50 and 505 ms also as 50.
            value[offset + 4] = (byte)(m_AnyMiliSecs ? 0xff : m_MiliSecs / 10);
            return 5;
        }

        public override string ToString()
        {
            // Formats with the current culture's short time pattern and today's date.
            return Time.ToShortTimeString();
        }
    }

    /// <summary>
    /// Date followed by time, as ten bytes; the client writes it inside the opening and closing
    /// tags of AcknowledgeAlarm.
    /// </summary>
    public class BacnetDateTime : IBacnetComplexValue
    {
        BacnetDate m_BacnetDate = new BacnetDate();
        BacnetTime m_BacnetTime = new BacnetTime();
        DateTime m_DateTime;

        public DateTime DateTime
        {
            get
            {
                // Rebuilt from the parts on each read; this throws if the stored date or time
                // fields do not form a valid DateTime.
                return new DateTime(m_BacnetDate.Year, m_BacnetDate.Month, m_BacnetDate.Day,
                    m_BacnetTime.Hour, m_BacnetTime.Minute, m_BacnetTime.Seconds, m_BacnetTime.MiliSecs);
            }

            set
            {
                m_BacnetDate.Date = value;
                m_BacnetTime.Time = value;
            }
        }

        public BacnetDateTime()
        {
            DateTime = DateTime.Now;
        }

        public BacnetDateTime(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            int offset = 0;

            // The date is only decoded when an application Date tag is present; otherwise offset
            // stays 0 and the time is looked for at valuePos.
            if (valuePos >= 0 && valuePos < value.Length && (value[valuePos] & 0xF8) == 0xa0)
                offset += m_BacnetDate.Decode(client, value, valuePos, valueLength);

            // The time is expected right after whatever the date consumed, so a complete pair
            // returns 5 + 5 = 10.
            if (valuePos + offset >= 0 && valuePos + offset < value.Length && (value[valuePos + offset] & 0xF8) == 0xb0)
                offset += m_BacnetTime.Decode(client, value, valuePos + offset, valueLength);

            // A combination that DateTime rejects does not fail the decode; the byte count below
            // is still returned, so the caller's offset stays in step.
            try
            {
                m_DateTime = new DateTime(m_BacnetDate.Year, m_BacnetDate.Month, m_BacnetDate.Day,
                    m_BacnetTime.Hour, m_BacnetTime.Minute, m_BacnetTime.Seconds, m_BacnetTime.MiliSecs);
            }
            catch (ArgumentOutOfRangeException) { }
            return offset;
        }

        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            // Both parts use application tags (0xA4 and 0xB4), so ten bytes are always added.
            int start = offset;
            offset += m_BacnetDate.Encode(client, value, offset);
            offset += m_BacnetTime.Encode(client, value, offset);

            return offset - start;
        }
    }


    /// <summary>
    /// One switch point in a weekly schedule. Time's Days part is the index of the day list the
    /// item belongs to, and its remainder is the time of day. The value is kept as int, bool and
    /// double together, with Kind choosing which is sent.
    /// </summary>
    public class WeeklyScheduleItem : IComparable
    {
        private TimeSpan m_Time;
        private BacnetValueType m_Kind = BacnetValueType.Enumerated;
        private int m_IntValue;
        private bool m_BoolValue;
        private double m_DoubleValue;
        private bool m_Null;

        public TimeSpan Time { get { return m_Time; } set { m_Time = value; } }
        public int IntValue { get { return m_IntValue; } set { m_IntValue = value; } }
        public bool BoolValue { get { return m_BoolValue; } set { m_BoolValue = value; } }
        public double DoubleValue { get { return m_DoubleValue; } set { m_DoubleValue = value; } }
        public bool Null { get { return m_Null; } set { m_Null = value; } }
        public BacnetValueType Kind { get { return m_Kind; } set { m_Kind = value; } }

        public WeeklyScheduleItem()
        {
        }

        public WeeklyScheduleItem(TimeSpan time, BacnetValueType kind, int intValue, bool boolValue, double doubleValue, bool isNull)
        {
            m_Time = time;
            m_Kind = kind;
            m_IntValue = intValue;
            m_BoolValue = boolValue;
            m_DoubleValue = doubleValue;
            m_Null = isNull;
        }

        internal int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength, TimeSpan timeOffset)
        {
            int offset = valuePos;

            object objTimeVal = null;
            object objValue = null;

            offset += client.UpdateItem(value, offset, typeof(System.TimeSpan), ref objTimeVal);
            // timeOffset is the day index given by WeeklySchedule.Decode, so an 08:00 entry in the
            // second list gets Time 1.08:00:00.
            m_Time = ((TimeSpan)objTimeVal) + timeOffset;

            // A time at the very end of the buffer leaves no value to read, so only the time's
            // bytes are reported.
            if (offset < 0 || offset >= value.Length)
                return offset - valuePos;

            // The tag byte with its length bits masked decides which field the value is read into
            // and which kind Encode will write back.
            m_Kind = (BacnetValueType)(value[offset] & (byte)0xF8);
            m_Null = false;

            switch (m_Kind)
            {
                case BacnetValueType.BooleanApl:
                case BacnetValueType.BooleanContext:
                    offset += client.UpdateItem(value, offset, typeof(bool), ref objValue);
                    m_BoolValue = (bool)objValue;
                    m_IntValue = m_BoolValue ? 1 : 0;
                    m_DoubleValue = m_BoolValue ? 1 : 0;
                    break;
                case BacnetValueType.Real:
                case BacnetValueType.Double:
                    offset += client.UpdateItem(value, offset, typeof(double), ref objValue);
                    m_DoubleValue = (double)objValue;
                    // A real counts as true only when its magnitude exceeds 0.001, so 0.0005 gives
                    // BoolValue false and IntValue 0.
                    m_BoolValue = Math.Abs(m_DoubleValue) > 0.001;
                    m_IntValue = (int)m_DoubleValue;
                    break;
                default:
                    // A Null tag also comes through here: UpdateItem returns null for it, which
                    // sets m_Null. A result that is not an int fails the cast and is swallowed,
                    // leaving the fields as they were.
                    offset += client.UpdateItem(value, offset, typeof(int), ref objValue);
                    try
                    {
                        if (objValue != null)
                        {
                            m_IntValue = (int)objValue;
                            m_DoubleValue = m_IntValue;
                            m_BoolValue = m_IntValue != 0;
                        }
                        else
                            m_Null = true;
                    }
                    catch (Exception) { }
                    break;
            }

            return offset - valuePos;
        }

        internal int Encode(BacnetClient client, byte[] value, int offset)
        {
            int outOff = offset;
            // EncodeValue turns the TimeSpan into hours, minutes and seconds only, so the Days
            // part is dropped; the day is carried by which list the item is written into.
            outOff = client.EncodeValue(value, outOff, BacnetValueType.Time, -1, m_Time);

            // A null item writes a Null tag after the time instead of a value. For a kind not
            // listed in the switch, only the time is written.
            if (m_Null == false)
                switch (m_Kind)
                {
                    case BacnetValueType.BooleanApl:
                    case BacnetValueType.BooleanContext:
                        outOff = client.EncodeValue(value, outOff, m_Kind, -1, m_BoolValue);
                        break;
                    case BacnetValueType.Real:
                    case BacnetValueType.Double:
                        outOff = client.EncodeValue(value, outOff, m_Kind, -1, m_DoubleValue);
                        break;
                    case BacnetValueType.UINT:
                    case BacnetValueType.Enumerated:
                        // A minimal length of 1 makes a zero go out as one content byte rather
                        // than an empty value.
                        outOff = client.EncodeValue(value, outOff, m_Kind, 1, m_IntValue);
                        break;
                    default:
                        break;
                }
            else
                outOff = client.EncodeValue(value, outOff, BacnetValueType.Null, -1, null);

            return outOff - offset;
        }

        public override string ToString()
        {
            string result = m_Time + " ";
            if (m_Null == false)
                switch (m_Kind)
                {
                    case BacnetValueType.BooleanApl:
                    case BacnetValueType.BooleanContext:
                        result += m_BoolValue;
                        break;
                    case BacnetValueType.Real:
                    case BacnetValueType.Double:
                        result += m_DoubleValue;
                        break;
                    case BacnetValueType.UINT:
                    case BacnetValueType.Enumerated:
                        result += m_IntValue;
                        break;
                    default:
                        break;
                }
            else
                result += "null";

            result += '/' + m_Kind.ToString();
            return result;
        }

        public WeeklyScheduleItem Clone()
        {
            WeeklyScheduleItem outItem = new WeeklyScheduleItem(m_Time, m_Kind, m_IntValue, m_BoolValue, m_DoubleValue, m_Null);
            return outItem;
        }

        /// <summary>
        /// Orders items by Time, which is day index first and then time of day; comparing with
        /// anything else reports equality.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is WeeklyScheduleItem)
            {
                WeeklyScheduleItem wcObj = obj as WeeklyScheduleItem;
                if (wcObj.Time == m_Time) return 0;
                else if (wcObj.Time > m_Time) return -1;
                else return 1;
            }
            return 0;
        }
    }


    /// <summary>
    /// Weekly schedule as seven day lists, each wrapped in opening tag 0x0e and closing tag 0x0f,
    /// flattened into one item list whose Time values carry the day index.
    /// </summary>
    public class WeeklySchedule : IBacnetComplexValue
    {
        private List<WeeklyScheduleItem> m_Items;

        private BacnetValueType m_Kind = BacnetValueType.Enumerated;

        public List<WeeklyScheduleItem> Items { get { return m_Items; } }
        public BacnetValueType Kind { get { return m_Kind; } set { m_Kind = value; } }

        public WeeklySchedule()
        {
            m_Items = new List<WeeklyScheduleItem>();
        }

        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }


        /// <summary>
        /// Decodes items until the range ends or a byte with low nibble 0xf appears, which is a
        /// closing tag. The returned count excludes that closing tag.
        /// </summary>
        internal static int ProcessItemList(BacnetClient client, byte[] value, int valuePos, int valueLength, TimeSpan timeOffset, List<WeeklyScheduleItem> items)
        {
            int offset = valuePos;
            int endOffset = Math.Min(valuePos + valueLength, value.Length);

            while (offset < endOffset && (value[offset] & 0xf) != 0xf)
            {
                WeeklyScheduleItem item = new WeeklyScheduleItem();
                int used = item.Decode(client, value, offset, endOffset - offset, timeOffset);
                // An item that consumed nothing would loop forever at the same offset, so decoding
                // stops there.
                if (used <= 0)
                    break;
                offset += used;
                items.Add(item);
            }
            return offset - valuePos;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            // Decoding replaces the list rather than adding to it.
            m_Items.Clear();

            TimeSpan timeOffset = TimeSpan.FromDays(0);
            int offset = valuePos;
            int endOffset = Math.Min(valuePos + valueLength, value.Length);

            while (offset < endOffset && (value[offset] & 0xf) != 0xf)
            {
                // Skips up to and including the next opening tag 0x0e, leaving offset on the first
                // item of that day.
                while (offset < endOffset && value[offset++] != 0x0e) { }

                if (offset >= endOffset)
                    break;

                // The extra 1 steps over the day's closing tag 0x0f, so the next pass starts after
                // it.
                offset += ProcessItemList(client, value, offset, endOffset - offset, timeOffset, m_Items) + 1;

                // Each list found moves the day index on by one, whether or not it held any items.
                timeOffset += TimeSpan.FromDays(1);
            }

            return offset - valuePos;
        }

        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            int startOffset = offset;
            // Sorting by Time puts items in day order, which the single running index i below
            // depends on.
            m_Items.Sort();
            // The latest item of the week is the value still in effect when the week wraps, so it
            // is used for day 0 when that day has no item at midnight.
            WeeklyScheduleItem lastOfBefore = m_Items.Count > 0 ? m_Items[m_Items.Count - 1] : null;
            int i = 0;

            // DayOfWeek.Saturday is 6, so seven lists are written, for day indexes 0 to 6; items
            // whose Days part is 7 or more are never written.
            for (int day = 0; day < (int)DayOfWeek.Saturday + 1; day++)
            {
                value[offset++] = 0x0e;
                bool first = true;
                bool foundAny = false;

                for (; i < m_Items.Count; i++)
                {
                    TimeSpan timeItem = m_Items[i].Time;

                    // i is shared across days, so this break leaves i on the first item of a later
                    // day.
                    if (timeItem.Days != day)
                        break;

                    // If a day's first item is not at midnight, a copy of the item before it,
                    // moved to 00:00, is written first. Each day list then states the value in
                    // effect from its start.
                    bool exactTime = (int)(m_Items[i].Time - TimeSpan.FromDays(day)).TotalSeconds == 0;
                    if (first && !exactTime)
                    {
                        WeeklyScheduleItem item = i > 0 ? m_Items[i - 1] : lastOfBefore;
                        if (item != null)
                        {
                            item = item.Clone();
                            item.Time = TimeSpan.FromDays(day);
                            offset += item.Encode(client, value, offset);
                        }
                    }

                    offset += m_Items[i].Encode(client, value, offset);
                    foundAny = true;
                    first = false;
                }

                // An empty day gets a single 00:00 entry holding the last value before it. For a
                // lone item at day 1 08:00, day 0 and days 2 to 6 each get a 00:00 copy, and day 1
                // gets 00:00 and 08:00.
                if (foundAny == false)
                {
                    WeeklyScheduleItem inserted = i > 0 ? m_Items[i - 1] : lastOfBefore;
                    if (inserted != null)
                    {
                        inserted = inserted.Clone();
                        inserted.Time = TimeSpan.FromDays(day);
                        offset += inserted.Encode(client, value, offset);
                    }
                }

                value[offset++] = 0x0f;
            }

            // Counts all bytes written, including the seven pairs of opening and closing tags.
            return offset - startOffset;
        }
    }
}
