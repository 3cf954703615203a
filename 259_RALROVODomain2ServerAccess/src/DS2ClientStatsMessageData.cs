/*
 * Holds one client stat reading, pairing an id and unit with a numeric value and an operation code
 * from the enum below.
 */
using System;

namespace RALROVO.Domain2.ServerAccess
{
    public class DS2ClientStatsMessageData
    {
        public string Id;
        public double Value;
        public DS2ClientStatsMessageOperation Operation;
        public string Unit;

        /// <summary>
        /// Stores every argument as given, with no checks, so a null id or unit stays null.
        /// </summary>
        public DS2ClientStatsMessageData(string id, double value, DS2ClientStatsMessageOperation operation, string unit)
        {
            Id = id;
            Value = value;
            Operation = operation;
            Unit = unit;
        }
    }

    /// <summary>
    /// The UInt32 backing means a cast gives the listed codes 0 through 10.
    /// </summary>
    public enum DS2ClientStatsMessageOperation : UInt32
    {
        MIN = 0,
        MAX = 1, 
        RATE = 2, 
        INCREMENT = 3, 
        SET_ACTUAL = 4,
        RATE_UNIQUE = 5,
        RATE_MAX = 6,
        RATE_AVERAGE = 7,
        RATE_MEDIAN = 8,
        RATE_WEIGHTEDAVERAGE = 9,
        RATE_LOSSRATE = 10
    }
}
