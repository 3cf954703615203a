using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    /// <summary>
    /// Struct for storing and passing data.
    /// </summary>
    internal struct VariableValue
    {
        /// <summary>
        /// A struct, so changes go through fields or by-ref access. A copy would not update the
        /// stored value.
        /// </summary>
        internal bool CommError;
        internal DateTime Timestamp;
        internal object Value;

        /// <summary>
        /// Set value and propagate information, that value is good and from current time.
        /// </summary>
        public void SetValueNowAndGood(object value)
        {
            CommError = false;
            Timestamp = DateTime.UtcNow;
            Value = value;
        }

    }
}
