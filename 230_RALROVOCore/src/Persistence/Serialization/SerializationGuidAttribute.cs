/*
 * Attaches a fixed Guid to a class or struct and reads it back for a given type.
 */
using System;
using System.Reflection;
using System.Linq;

namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// When assigned to a serializable type it provides an ability to determine the GUID of the type.
    /// </summary>
    [AttributeUsage (AttributeTargets.Class | AttributeTargets.Struct, 
                     Inherited = false, 
                     AllowMultiple = false)]
    public sealed class SerializationGuidAttribute : System.Attribute
    {
        private readonly Guid m_TypeGuid;

        public SerializationGuidAttribute (string typeGuid)
        {
            // The string is parsed here, so a malformed value throws when the attribute is created
            // by reflection, not when TypeGuid is read.
            m_TypeGuid = new Guid (typeGuid);
        }

        public Guid TypeGuid
        {
            get
            {
                return m_TypeGuid;
            }
        }


        public static Guid GetTypeGuid (Type t)
        {
            // A type without the attribute yields Guid.Empty; because Inherited is false, a
            // derived type does not pick up its base type's Guid.
            var attribute = t.GetTypeInfo ().GetCustomAttributes<SerializationGuidAttribute>().ElementAtOrDefault (0);

            if (attribute != null)
                return attribute.TypeGuid;

            return Guid.Empty;
        }
    }    
}
