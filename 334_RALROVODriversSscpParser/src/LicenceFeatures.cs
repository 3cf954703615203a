/*
 * Maps licence feature keys to LicenceFeature values, ignoring the case of the key.
 */
namespace RALROVO.Drivers.SscpParser
{
    public static class LicenceFeatures
    {
        public const string Mqtt = "mqtt";

        public const string Iec_60870_5_104 = "iec_60870_5_104";

        /// <summary>
        /// Returns the correct enumeration value for the specified feature key.
        /// </summary>
        public static bool TryGetKnownFeature(string featureKey, out LicenceFeature knownFeature)
        {
            // Lowercasing first lets "MQTT" or "Mqtt" match the lowercase constants; a null key
            // throws here.
            switch (featureKey.ToLowerInvariant())
            {
                case Mqtt:
                    knownFeature = LicenceFeature.Mqtt;
                    break;
                case Iec_60870_5_104:
                    knownFeature = LicenceFeature.Iec_60870_5_104;
                    break;
                // Unknown keys set None and return false, while both matches break out to return
                // true.
                default:
                    knownFeature = LicenceFeature.None;
                    return false;
            }

            return true;
        }
    }
}
