using System;
using System.Linq;
using System.Reflection;

namespace RALROVO.Core.Persistence.Serialization
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
	public sealed class SerializationGuidAttribute : Attribute
	{
		private readonly Guid m_TypeGuid;

		public SerializationGuidAttribute(string typeGuid)
		{
			// Throws FormatException if typeGuid is not a valid Guid string.
			m_TypeGuid = new Guid(typeGuid);
		}

		/// <summary>The GUID by its parts, as <see cref="Guid(uint, ushort, ushort, byte, byte, byte, byte, byte, byte, byte, byte)"/> takes them (013's ScadaInspector types).</summary>
		public SerializationGuidAttribute(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) => m_TypeGuid = new Guid(a, b, c, d, e, f, g, h, i, j, k);


		public Guid TypeGuid
		{
			get
			{
				return m_TypeGuid;
			}
		}

        /// <summary>
        /// Returns Guid.Empty when the type has no attribute. Because Inherited is false, a
        /// subclass without its own attribute also gets Empty.
        /// </summary>
        public static Guid GetTypeGuid(Type t)
		{
		    var attr = t.GetTypeInfo().GetCustomAttributes<SerializationGuidAttribute>().ElementAtOrDefault(0);
            if (attr != null)
            {  
                return attr.TypeGuid;
            }
            return Guid.Empty;
		}
	}
}
