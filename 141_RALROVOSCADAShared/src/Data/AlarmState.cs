using System;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// The alarm state.
    /// </summary>
    [Flags]
    public enum AlarmState
    {
        NoAlarm = 0,    // normal

        // Value: 0x001 - 0x00F
        ValueOutOfRange = 0x00F,    // general value out of range interval state                                               

        // Value: 0x001 - 0x008
        ValueOutOfLimit = 0x008,    // the value is out of range specified by the lower and upper limit

        // Value: 0x001 - 0x002
        ValueOutOfLimitTowardsGreater = 0x002,  // the value is greater than upper limit  
        ValueOutOfLimitTowardsSmaller = 0x001,  // the value is less than lower limit  

        // Value: 0x003 - 0x005
        ValueOutOfHighLimit = 0x004,    // the value is out of range towards high limit. The upper limit and its warning limit is used.
        /// <summary>
        /// 0x003 equals ValueOutOfLimitTowardsGreater | ValueOutOfLimitTowardsSmaller, so a bit
        /// test cannot tell it apart from both of those being set.
        /// </summary>
        ValueOutOfLowLimit = 0x003,    // the value is out of range towards low limit. The lower limit and its warning limit is used

        // Value: 0x010 - 0x080
        ValueOutOfStucking = 0x080, // general (out of limit) value stucking state 

        // Value: 0x010 - 0x040
        ValueOutOfStuckingToGreater = 0x040,  // the value is greater than upper limit for stucking alarm
        ValueOutOfStuckingToSmaller = 0x020,  // the value is less than lower limit for stucking alarm

        // Value: 0x010 - 0x040
        ValueOutOfStuckingHigh = 0x040,    // the value is out of range towards high limit. The upper limit and its warning limit is used.
        ValueOutOfStuckingLow = 0x020,    // the value is out of range towards low limit. The lower limit and its warning limit is used

        // Value: 0x100 - 0x800
        ValueOutOfLimitsHw = 0x880, // general value (out of User/OPC limit or Hw range) out of range interval state

        // Value: 0x100 - 0x200
        ValueOutOfRangeHw = 0x800, // general value out of hw range interval state

        // Value: 0x100 - 0x200
        ValueOutOfRangeTowardsGreaterHw = 0x200,  // the value is greater than upper hw range limit  
        ValueOutOfRangeTowardsSmallerHw = 0x100,  // the value is less than lower hw range limit  

        // Value: 0x200 - 0x400
        ValueOutOfHighLimitHw = 0x800,    // the value is out of hw range towards high limit. The upper limit and its warning limit is used.
        ValueOutOfLowLimitHw = 0x400,    // the value is out of hw range towards low limit. The lower limit and its warning limit is used

    }
}
