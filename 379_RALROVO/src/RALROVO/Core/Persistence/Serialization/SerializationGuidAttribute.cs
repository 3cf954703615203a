/*
 * Attaches a fixed Guid to a class or struct so that serializable types can report a stable type
 * id; the helper classes return GetTypeGuid(GetType()) from their TypeId.
 */
using System;


namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// Serialization constituent with sole purpose to serve as a unique type Guid. May be replaced in the future.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
    public sealed class SerializationGuidAttribute : Attribute
    {
        private readonly Guid m_TypeGuid;

        public SerializationGuidAttribute(string typeGuid)
        {
            // The string is parsed with new Guid, so a malformed value throws FormatException when
            // reflection instantiates the attribute, not at compile time.
            m_TypeGuid = new Guid(typeGuid);
        }

        /// <summary>
        /// Gets the type Guid provided by this attribute.
        /// </summary>
        public Guid TypeGuid
        {
            get
            {
                return m_TypeGuid;
            }
        }

        /// <summary>
        /// Helper static method for getting Guid attribute value of types
        /// </summary>
        /// <param name="t">Type to check for attribute</param>
        /// <returns>Guid attribute value, or empty Guid if attribute not present</returns>
        public static Guid GetTypeGuid(Type t)
        {
            // Inherited is false and the lookup passes false, so a subclass without its own
            // attribute gets Guid.Empty rather than its base type's Guid.
            var attrs = t.GetCustomAttributes(typeof(SerializationGuidAttribute), false);
            if (attrs.Length > 0)
            {
                var guidAttr = (SerializationGuidAttribute)attrs[0];
                return guidAttr.TypeGuid;
            }
            else
            {
                return Guid.Empty;
            }
        }
    }
}
