using System;

namespace RALROVO.SCADA.Data.LegacyDPCores.Scripting
{

    /// <summary>
    /// Serializable so it can be passed to and from the script AppDomain by value.
    /// </summary>
    [Serializable]
    public struct ByteArray
    {
        public int Identification;
        /// <summary>
        /// Can be null; nothing here requires an array to be set.
        /// </summary>
        public byte[] Array;
    }

    /// <summary>
    /// Specificates what order of particularity should be used when
    /// searching for values
    /// </summary>
    public enum DbParticularDataSpecification
    {
        /// <summary>
        /// First value with minimal timestamp is about to be found
        /// </summary>
        MinTimestamp = 0,

        /// <summary>
        /// First value with maximal timestamp is about to be found
        /// </summary>
        MaxTimestamp = 1,

        /// <summary>
        /// Value with the closest timestamp less than the reference timestamp is about to be found
        /// </summary>
        FirstLessThanReferenceDateTime = 2,

        /// <summary>
        /// Value with the closest timestamp less than or equal to the reference timestamp is about to be found
        /// </summary>
        FirstLessThanOrEqualThanReferenceTime = 3,

        /// <summary>
        /// Value with the closest timestamp greater than the reference timestamp is about to be found
        /// </summary>
        FirstGretaerThanReferenceDateTime = 4,

        /// <summary>
        /// Value with the closest timestamp greater than or equal to the reference timestamp is about to be found
        /// </summary>
        FirstGreaterThanOrEqualThanReferenceTime = 5
    }

    /// <summary>
    /// Describes a value read from database either by timestamp or by another
    /// keys related with given value
    /// </summary>
    [Serializable]
    public struct DbValueResult
    {
        /// <summary>
        /// Analog value in case the requested value is/has an analog nature
        /// </summary>
        public float FValue;

        /// <summary>
        /// String value in case the requested value is/has a string nature
        /// </summary>
        public string StrValue;

        /// <summary>
        /// Timestamp actually/really describes a time when the value was
        /// actually generated using units of milisecond (UTC)
        /// </summary>
        public DateTime TimeStamp;

        /// <summary>
        /// Specifices whether the value has really been taken from database or
        /// the returned value is just returned default one (where the default
        /// value depends on the method how the value was requested
        /// </summary>
        public bool DataValid;
    }
}
