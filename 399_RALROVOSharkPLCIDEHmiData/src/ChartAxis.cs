/*
 * Abstract base for chart axis settings that stores an id and min/max bounds as attributes in the
 * shark_hmi namespace. Min and Max start as "auto" and fall back to "auto" when the attribute is
 * missing on read, while Id has no fallback. Chart reads its axes as a list of abstract objects
 * and keeps only the ChartAxis instances.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class ChartAxis : IRalrovoSerializable
    {
        public const string XML_ATTRIBUTE_id = "id";
        public const string XML_ATTRIBUTE_min = "min";
        public const string XML_ATTRIBUTE_max = "max";

        public const string DEFAULT_MinMax = "auto";

        public abstract string DefaultName { get; }

        public string Id { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }

        public ChartAxis()
        {
            InitializeDefaultValues();
        }

        /// <summary>
        /// The base constructor calls this, so an override runs before the derived class's own
        /// constructor body.
        /// </summary>
        protected virtual void InitializeDefaultValues()
        {
            Min = DEFAULT_MinMax;
            Max = DEFAULT_MinMax;
        }

        /// <summary>
        /// Looked up from the SerializationGuid attribute on the concrete runtime subclass, not on
        /// this abstract class.
        /// </summary>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public virtual void ReadFrom(IReader reader)
        {
            Id = reader.ReadValueAsAttribute<string>(Namespaces.shark_hmi, XML_ATTRIBUTE_id);
            Min = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_min, DEFAULT_MinMax);
            Max = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_max, DEFAULT_MinMax);
        }

        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_id, Id);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_min, Min);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_max, Max);
        }
    }
}
