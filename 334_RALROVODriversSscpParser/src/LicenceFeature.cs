namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// An enumeration of all optional features. 
    /// </summary>
    public enum LicenceFeature
    {
        /// <summary>
        /// None is what TryGetKnownFeature returns for an unrecognised key.
        /// </summary>
        None = 0,
        Mqtt = 1,
        Iec_60870_5_104 = 2,
        // The names 371's licence-feature state reads
        MQTT = Mqtt,
        IEC104 = Iec_60870_5_104
    }
}
