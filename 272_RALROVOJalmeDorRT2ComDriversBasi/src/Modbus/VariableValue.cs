/*
 * Holds the latest value from a driver together with its communication error flag and UTC
 * timestamp.
 */
using System;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus
{
    internal struct VariableValue
    {
        internal bool CommError;
        internal DateTime Timestamp;
        internal object Value;

        /// <summary>
        /// Marks the value good and stamps it with the current UTC time.
        /// </summary>
        public void SetValueNowAndGood(object value)
        {
            CommError = false;
            Timestamp = DateTime.UtcNow;
            Value = value;
        }
    }
}
