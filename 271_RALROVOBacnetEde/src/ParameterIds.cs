/*
 * Holds the lower-case names of EDE record parameters as string constants, so every user of them
 * shares one spelling.
 */
namespace RALROVO.Bacnet.Ede
{
    public static class ParameterIds
    {
        /// <summary>
        /// Several names carry spaces, dots or hyphens, such as 'device obj.-instance' and
        /// 'supports cov', so they must be matched exactly as written.
        /// </summary>
        public const string KeyName = "keyname";
        public const string DeviceObjInstance = "device obj.-instance";
        public const string ObjectName = "object-name";
        public const string ObjectType = "object-type";
        public const string ObjectInstance = "object-instance";
        public const string StateTextReference = "state-text-reference";
        public const string UnitCode = "unit-code";
        public const string Description = "description";
        public const string MinPresentValue = "min-present-value";
        public const string MaxPresentValue = "max-present-value";
        public const string PresentValueDefault = "present-value-default";
        public const string Settable = "settable";
        public const string SupportsCOV = "supports cov";
        public const string HiLimit = "hi-limit";
        public const string LowLimit = "low-limit";
        public const string VendorSpecificAddress = "vendor-specific-address";
    }
}
