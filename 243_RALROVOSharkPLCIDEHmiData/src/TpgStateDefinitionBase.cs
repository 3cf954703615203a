/*
 * Base for Tpg state definitions that persists a name and a color as string attributes and leaves
 * the typed value to subclasses, which expose it untyped through UncastedValue. Its element name
 * is the runtime type's full name, and its TypeId comes from the SerializationGuid attribute on
 * that runtime type.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class TpgStateDefinitionBase
        : IRalrovoSerializable
    {
        public const string XML_ATTRIBUTE_name = "name";
        public const string XML_ATTRIBUTE_color = "color";



        public string Name { get; set; }

        public string Color { get; set; }

        public string DefaultName => this.GetType().FullName;
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());
        /// <summary>
        /// Name and Color read as null when absent, and no other defaults apply.
        /// </summary>
        public virtual void ReadFrom(IReader reader)
        {
            this.Name = reader.ReadValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                TpgStateDefinitionBase.XML_ATTRIBUTE_name,
                null);
            this.Color = reader.ReadValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                TpgStateDefinitionBase.XML_ATTRIBUTE_color,
                null);
        }
        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                TpgStateDefinitionBase.XML_ATTRIBUTE_name,
                this.Name);
            writer.WriteValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                TpgStateDefinitionBase.XML_ATTRIBUTE_color,
                this.Color);
        }

        public abstract object UncastedValue { get; }
    }
}
