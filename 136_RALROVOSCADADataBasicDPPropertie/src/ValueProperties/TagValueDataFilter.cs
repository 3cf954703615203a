/*
 * Filters datapoints by tags. The provider turns a TagValueDataFilterParameter into a
 * TagValueDataFilter, which reads the datapoint's Tags_V1 value property and reports a match when
 * that collection contains the parameter's tag collection. The parameter stores its collection as
 * a single tags element in the datapoints namespace.
 */
using System;
using System.Linq;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Data.Core;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    internal class TagValueDataFilterProvider : IDataFilterProvider
    {
        #region IDataFilterProvider Members

        public IDataFilter CreateFilter(DataFilterParameter parameter)
        {
            var filterParameter = parameter as TagValueDataFilterParameter;
            // Tests the original argument rather than the cast result, so a null parameter and one
            // of another type both throw ArgumentException here and never reach the filter's own
            // null check.
            if (parameter is TagValueDataFilterParameter == false)
            {
                throw new ArgumentException("Invalid filter parametr type.");
            }
            return new TagValueDataFilter(filterParameter);
        }

        #endregion
    }

    [SerializationGuid("86FC8453-1287-45D4-85C2-4BBED4C30984")]
    public class TagValueDataFilterParameter : DataFilterParameter
    {
        public static readonly Guid TagValueDataFilterId = new Guid("5C976579-C0CA-4005-BFD6-4CE0DA480010");

        private TagTupleCollection m_Value;
        public TagTupleCollection Value
        {
            get
            {
                return this.m_Value;
            }
            set
            {
                this.m_Value = value;
            }
        }

        public TagValueDataFilterParameter()
            : base()
        {
        }

        #region IRalrovoSerializable Members

        public override void ReadFrom(IReader reader)
        {
            this.m_Value = reader.ReadObject<TagTupleCollection>("http://dev.scada-vendor.example/scada/datapoints", "tags");
        }

        public override void WriteTo(IWriter writer)
        {
            // A null collection writes no element at all.
            if (this.m_Value != null)
            {
                writer.WriteObject("http://dev.scada-vendor.example/scada/datapoints", "tags", (IRalrovoSerializable)this.m_Value);
            }
        }
        #endregion
    }


    internal class TagValueDataFilter : IDataFilter
    {
        private TagValueDataFilterParameter m_Parameter;

        public TagValueDataFilter(TagValueDataFilterParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }
            this.m_Parameter = parameter;
        }

        #region IDataFilter Members

        public ISuitabilityResult[] IsSuitable(DataPoint dp)
        {
            // The property is looked up by TagValueProperty.PropertyName; a missing property, a
            // null value, or a value of another type all fall through to null. The whole parameter
            // collection is passed to Contains.
            DPValueProperty property = dp.ValueProperties[TagValueProperty.PropertyName];
            if (property != null)
            {
                TagTupleCollection tags = property.GetValue() as TagTupleCollection;
                if (tags != null && tags.Contains(this.m_Parameter.Value))
                {
                    // A match yields a one-element array holding a true result; no match returns
                    // null, not an empty array.
                    return new ISuitabilityResult[] { new SimpleTrueSuitabilityResult() };
                }
            }
            return null;
        }

        #endregion
    }
}
