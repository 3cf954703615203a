/*
 * Non-generic base for state definitions. It carries a name and a color as shark_hmi attributes
 * and leaves the typed value to subclasses through UncastedValue. Neither attribute has a fallback
 * on read.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class TpgStateDefinitionBase : IRalrovoSerializable
    {
        public const string XML_ATTRIBUTE_name = "name";
        public const string XML_ATTRIBUTE_color = "color";

        public string Name { get; set; }
        public string Color { get; set; }

        public abstract object UncastedValue { get; }

        /// <summary>
        /// Uses the runtime type's full name, so each closed generic, such as
        /// TpgStateDefinition&lt;float&gt;, gets its own name.
        /// </summary>
        public string DefaultName => GetType().FullName;

        /// <summary>
        /// Taken from the SerializationGuid attribute on the concrete runtime type.
        /// </summary>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public virtual void ReadFrom(IReader reader)
        {
            Name = reader.ReadValueAsAttribute<string>(Namespaces.shark_hmi, XML_ATTRIBUTE_name);
            Color = reader.ReadValueAsAttribute<string>(Namespaces.shark_hmi, XML_ATTRIBUTE_color);
        }

        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_name, Name);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_color, Color);
        }
    }
}
