/*
 * Packs a runtime version into one 32-bit word and decodes it again. Bits 31-29 hold the major
 * part, 28-26 the minor, 25-21 the day, 20-17 the month and 16-0 the revision. The five-part
 * constructor shifts each part into place and the properties shift and mask them back out.
 * VersionString prints the parts as major.minor.DDMM.revision, and Compare orders two versions.
 * PlatformIdExt pairs a platform with a numeric extension and is the key type of
 * KnownDeviceLookupTable, which maps each listed pair to a DeviceId.
 */
using System.Collections.Generic;

namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public struct PlatformIdExt
    {
        /// <summary>
        /// 
        /// </summary>
        public PlatformId PID;
        /// <summary>
        /// 
        /// </summary>
        public ushort Ext;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="ext"></param>
         public PlatformIdExt(PlatformId pid, ushort ext)
        {
            PID = pid;
            Ext = ext;
        }

       /// <summary>
         /// 
       /// </summary>
       /// <returns></returns>
        public override int GetHashCode()
        {
            // Gives the hash used for dictionary lookups. For example, Linux (0x00020000 = 131072)
            // with Ext 3 gives 131072003. Equal values always hash alike, because both methods use
            // only PID and Ext.
            return 1000 * (int)PID + Ext;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Null, and a boxed value of any other type, compare as unequal instead of throwing.
            if(!(obj is PlatformIdExt))
                return false;

           PlatformIdExt objComp = (PlatformIdExt)obj;
           // Both fields must match, which keeps this consistent with GetHashCode.
           return PID == objComp.PID && Ext == objComp.Ext;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("PID: {0}, Ext: {1}", PID, Ext);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class PlcBasicInfoVersion
    {
        /// <summary>
        /// This word is the only state. Only the constructors assign it, and every part property
        /// decodes from it.
        /// </summary>
        private uint m_RawVersion;

        /// <summary>
        /// 
        /// </summary>
        public uint Major
        {
            // The top three bits give a range of 0-7. No mask is needed, because the shift drops
            // all the lower bits.
            get { return m_RawVersion >> 29; }
        }

        /// <summary>
        /// 
        /// </summary>
        public uint Minor
        {
            // A 3-bit field, range 0-7.
            get { return (m_RawVersion >> 26) & 0x07u; }
        }

        /// <summary>
        /// 
        /// </summary>
        public uint Day
        {
            // A 5-bit field, range 0-31.
            get { return (m_RawVersion >> 21) & 0x1fu; }
        }

        /// <summary>
        /// 
        /// </summary>
        public uint Month
        {
            // A 4-bit field, range 0-15.
            get { return (m_RawVersion >> 17) & 0x0fu; }
        }

        /// <summary>
        /// 
        /// </summary>
        public uint Revision
        {
            // The low 17 bits, range 0-131071.
            get { return m_RawVersion & 0x1ffffu; }
        }
        /// <summary>
        /// 
        /// </summary>
        public uint RawVersion { get { return m_RawVersion; } }

        /// <summary>
        /// 
        /// </summary>
        public bool Empty
        {
            // The five fields cover all 32 bits (3+3+5+4+17), so this is true exactly when
            // RawVersion is 0.
            get { return Major == 0 && Minor == 0 && Day == 0 && Month == 0 && Revision == 0; }
        }

        /// <summary>
        /// 
        /// </summary>
        public string VersionString
        {
            get
            {
                string result;
                // Day comes before month, each zero-padded to two digits with no separator between
                // them. For example, major 2, minor 1, day 5, month 11 and revision 300 print as
                // "2.1.0511.300".
                result = Major + "." +
                         Minor + "." +
                         Day.ToString("D2") +
                         Month.ToString("D2") +
                         "." + Revision;
                return result;
            }
        }

        /// <summary>
        /// A public, static and mutable table shared by every caller. Lookups depend on
        /// PlatformIdExt equality. PikeOS has no entries and Windows has only extension 0, so any
        /// other pair misses.
        /// </summary>
        public static Dictionary<PlatformIdExt, DeviceId> KnownDeviceLookupTable = new Dictionary<PlatformIdExt, DeviceId>
        {
            { new PlatformIdExt(PlatformId.Windows, 0), DeviceId.Generic },
            { new PlatformIdExt(PlatformId.uPLC, 0), DeviceId.uPLC_100 },
            { new PlatformIdExt(PlatformId.uPLC, 1), DeviceId.uPLC_M007 },
            { new PlatformIdExt(PlatformId.uPLC, 2), DeviceId.uPLC_HT },
            { new PlatformIdExt(PlatformId.uPLC, 3), DeviceId.uPLC_150 },
            { new PlatformIdExt(PlatformId.uPLC, 4), DeviceId.uPLC_iMIO100 },
            { new PlatformIdExt(PlatformId.uPLC, 5), DeviceId.uPLC_Mark120 },
            { new PlatformIdExt(PlatformId.uPLC, 6), DeviceId.uPLC_Mark125 },
            { new PlatformIdExt(PlatformId.uPLC, 7), DeviceId.uPLC_Mark150_485s },
            { new PlatformIdExt(PlatformId.uPLC, 8), DeviceId.uPLC_Mark150 },
            { new PlatformIdExt(PlatformId.uPLC, 9), DeviceId.uPLC_Mark150_485 },
            { new PlatformIdExt(PlatformId.uPLC, 10), DeviceId.uPLC_Mark100 },

            { new PlatformIdExt(PlatformId.Linux, 0), DeviceId.Generic },
            { new PlatformIdExt(PlatformId.Linux, 1), DeviceId.Linux_iPLC5xx },
            { new PlatformIdExt(PlatformId.Linux, 2), DeviceId.Linux_Mxio },
            { new PlatformIdExt(PlatformId.Linux, 3), DeviceId.Linux_iPLC_P100 },
            { new PlatformIdExt(PlatformId.Linux, 4), DeviceId.Linux_iPLC220 },
            { new PlatformIdExt(PlatformId.Linux, 5), DeviceId.Linux_iPLC320 },
            { new PlatformIdExt(PlatformId.Linux, 6), DeviceId.Linux_iPLC520 },
            { new PlatformIdExt(PlatformId.Linux, 7), DeviceId.Linux_RaspberryPi },
            { new PlatformIdExt(PlatformId.Linux, 8), DeviceId.Linux_ralrovo001 },
            { new PlatformIdExt(PlatformId.Linux, 9), DeviceId.Linux_Mark325 },
        };

        /// <summary>
        /// 
        /// </summary>
        /// <param name="rawVersion"></param>
        public PlcBasicInfoVersion(uint rawVersion)
        {
            // The word is stored as is; every 32-bit value decodes into some set of parts.
            m_RawVersion = rawVersion;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="day"></param>
        /// <param name="month"></param>
        /// <param name="revision"></param>
        public PlcBasicInfoVersion(uint major, uint minor, uint day, uint month, uint revision)
        {
            // Each part must fit its field (major and minor 0-7, day 0-31, month 0-15, revision
            // below 131072), because nothing masks them. For example, minor 8 lands in bit 29 and
            // counts as one more major.
            m_RawVersion = major << 29
                | minor << 26
                | day << 21
                | month << 17
                | revision;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="compareTo"></param>
        /// <returns></returns>
        public int Compare(PlcBasicInfoVersion compareTo)
        {
            // Parts are compared in the order major, minor, revision, month, day, so revision
            // outranks the date. The result is 1 if this version is higher, 0 if it is equal and
            // -1 if it is lower. For example, 1.2.0105.10 against 1.2.3112.9 returns 1 on revision
            // 10 > 9, even though its date is earlier.
            if (Major > compareTo.Major)
                return 1;
            if (Major == compareTo.Major)
            {
                if (Minor > compareTo.Minor)
                    return 1;
                if (Minor == compareTo.Minor)
                {
                    if (Revision > compareTo.Revision)
                        return 1;
                    if (Revision == compareTo.Revision)
                    {
                        if (Month > compareTo.Month)
                            return 1;
                        if (Month == compareTo.Month)
                        {
                            if (Day > compareTo.Day)
                                return 1;
                            if (Day == compareTo.Day)
                                return 0;
                        }
                    }
                }
            }
            // Every path that meets a smaller part falls through to this line, so -1 means this
            // version is lower.
            return -1;
        }

        /// <summary>
        /// Returns the same text as VersionString.
        /// </summary>
        public override string ToString()
        {
            return VersionString;
        }
    }

}
