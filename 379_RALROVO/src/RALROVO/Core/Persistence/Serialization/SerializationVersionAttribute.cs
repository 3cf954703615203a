using System;


namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// Serialization constituent with sole purpose to serve as a type serialization version indicator. May be replaced in the future.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class SerializationVersionAttribute : Attribute
    {
        public string VersionString
        {
            get;
            private set;
        }

        private readonly Version Version;

        public SerializationVersionAttribute(string versionString)
        {
            VersionString = versionString;
            // new Version throws on strings it cannot parse, such as "abc" or a lone "2", so such
            // an attribute fails when reflection creates it.
            Version = new Version(versionString);
        }

        /// <summary>
        /// Helper static method for getting version attribute value of types
        /// </summary>
        /// <param name="target">Object with type to check for attribute</param>
        /// <param name="writer">The writer to write to</param>
        public static void WriteTo(IRalrovoSerializable target, IWriter writer)
        {
            // Passing true finds an attribute declared on a base class, so a subclass without its
            // own attribute writes its base's version.
            var attrs = target.GetType().GetCustomAttributes(typeof(SerializationVersionAttribute), true);
            if (attrs.Length > 0)
            {
                writer.WriteValueAsAttribute<string>("default", "version", ((SerializationVersionAttribute)attrs[0]).Version.ToString());
            }
            else
                throw new ArgumentException("provided target has not set SerializationVersionAttribute");
        }

        /// <summary>
        /// Helper static method for getting version attribute value of types
        /// </summary>
        /// <param name="target">Object with type to check for attribute</param>
        /// <param name="reader">The reader to read from</param>
        /// <param name="v">The read version</param>
        /// <returns>True if version is supported, false otherwise</returns>
        public static bool TryCheckVersion(IRalrovoSerializable target, IReader reader, out Version v)
        {
            var attrs = target.GetType().GetCustomAttributes(typeof(SerializationVersionAttribute), true);
            if (attrs.Length > 0)
            {
                v = new Version(reader.ReadValueAsAttribute<string>("default", "version", "1.0.0.0"));
                return v <= ((SerializationVersionAttribute)attrs[0]).Version;
            }
            else
                throw new ArgumentException("provided target has not set SerializationVersionAttribute");
        }

        /// <summary>
        /// Helper static method for getting version attribute value of types
        /// </summary>
        /// <param name="target">Object with type to check for attribute</param>
        /// <param name="reader">The reader to read from</param>
        public static void CheckVersion(IRalrovoSerializable target, IReader reader)
        {
            var attrs = target.GetType().GetCustomAttributes(typeof(SerializationVersionAttribute), true);
            if (attrs.Length > 0)
            {
                Version readVersion = new Version(reader.ReadValueAsAttribute<string>("default", "version", "1.0.0.0"));
                var wantedVersion = ((SerializationVersionAttribute)attrs[0]).Version;
                // Unlike TryCheckVersion, this throws BadVersionException when the read version is
                // newer than the type's version and returns normally otherwise.
                if (readVersion > wantedVersion)
                {
                    throw new BadVersionException(wantedVersion, readVersion, "serialized version number is lower than is needed");
                }
            }
            else
                throw new ArgumentException("provided target has not set SerializationVersionAttribute");
        }
    }
}
