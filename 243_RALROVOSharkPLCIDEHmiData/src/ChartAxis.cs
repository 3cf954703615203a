/*
 * Base for chart axes that persists an identifier and a minimum and maximum bound as string
 * attributes, with both bounds defaulting to "auto". Subclasses supply the element name through
 * DefaultName and may extend ReadFrom, WriteTo and InitializeDefaultValues. TypeId comes from the
 * SerializationGuid attribute of the concrete runtime type.
 */
using System;
using System.Runtime.CompilerServices;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class ChartAxis : IRalrovoSerializable
    {
        public const string XML_ATTRIBUTE_id = "id";
        public const string XML_ATTRIBUTE_min = "min";
        public const string XML_ATTRIBUTE_max = "max";

        public const string DEFAULT_MinMax = "auto";

        public string Id { get; set; }

        public string Min { get; set; }

        public string Max { get; set; }

        /// <summary>
        /// InitializeDefaultValues is virtual and called here, so an override runs before the
        /// derived class's constructor body and must not depend on state that body sets.
        /// </summary>
        public ChartAxis()
        {
            this.InitializeDefaultValues();
        }

        protected virtual void InitializeDefaultValues()
        {
            Min = ChartAxis.DEFAULT_MinMax;
            Max = ChartAxis.DEFAULT_MinMax;
        }

        #region IRalrovoSerializable Members

        public abstract string DefaultName { get; }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public virtual void ReadFrom(IReader reader)
        {
            // Id reads as null when the attribute is absent, while Min and Max fall back to
            // "auto", which are the same values a new instance starts with.
            Id = reader.ReadValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                ChartAxis.XML_ATTRIBUTE_id,
                null);

            Min = reader.ReadValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                ChartAxis.XML_ATTRIBUTE_min,
                ChartAxis.DEFAULT_MinMax);

            Max = reader.ReadValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                ChartAxis.XML_ATTRIBUTE_max,
                ChartAxis.DEFAULT_MinMax);
        }

        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(
                HmiNamespace.NAMESPACE,
                ChartAxis.XML_ATTRIBUTE_id,
                Id);

            writer.WriteValueAsAttribute(
                HmiNamespace.NAMESPACE,
                ChartAxis.XML_ATTRIBUTE_min,
                Min);

            writer.WriteValueAsAttribute(
                HmiNamespace.NAMESPACE,
                ChartAxis.XML_ATTRIBUTE_max,
                Max);
        }

        #endregion IRalrovoSerializable Members
    }
}
