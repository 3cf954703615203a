/*
 * One time-program entry: a Start to End time span with bool, Int64, double and string value
 * slots.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
    public struct SplcTpgItem
    {
        public TimeSpan Start;
        public TimeSpan End;
        public Boolean BoolValue;
        public Int64 Int64Value;
        public Double DoubleValue;
        public String StringValue;
        public Int32 ID;
    }
}
