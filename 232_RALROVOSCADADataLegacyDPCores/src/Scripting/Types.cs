/*
 * Value types shared by the script API: flag enums for alarm and block status, serializable
 * structs for data point timestamps and addresses, and enums that choose a default output slot and
 * a time-string format.
 */
using System;

namespace RALROVO.SCADA.Data.LegacyDPCores.Scripting
{
	public delegate void UserScriptMethod();

    /// <summary>
    /// Each member is a distinct bit, so states combine, e.g. Alarm|Ack gives 1+4 = 5 and No (0)
    /// means no bit set.
    /// </summary>
    [Flags]
    public enum AlarmStatus
    {
        No=0,
        Alarm=1,
        Memory=2,
        Ack=4,
        Controlled=8
    }

    /// <summary>
    /// Bits combine as in AlarmStatus, e.g. Hard|ControlledError gives 1+8 = 9.
    /// </summary>
    [Flags]
    public enum BlockStatus
    {
        No=0,
        Hard=1,
        HardError=2,
        Controlled=4,
        ControlledError=8
    }

    [Serializable]
    public struct DataPointTimes    
    {
        public UInt32 Oldest;
        public UInt32 Newest;
        public UInt32 Alarm;
        public UInt32 AlarmAck;
        public UInt32 OldestScript;
        public UInt32 NewestScript;
    }

    [Serializable]
    public struct TRCDataAddress
    {
        public int TechnologyGroup;
        public int Group;
        public int Number;
        public int Interface;
    }

    public enum DefaultOutput
    {
        Primary=0,
        Secondary=1,
        Tertiary=2
    }

    public enum TimeMode
    {
        DDMMHHMM=0,
        DDMMYYYYHHMM=1,
        DDMMYYYYHHMMSS=2,
        COMPACT_DDMMHHMMSS=3,		// day=0 is compacted - will be 'DDMMHHMMSS' if not zero
        DDMMHHMMSS=4,
        ELAPS_MMSS=5,
        DDMMYYYY=6,
        HHMM=7
    };
}
