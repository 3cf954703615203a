/*
 * Filters data points by tags: a point passes when its "Tags_V1" property holds a
 * TagTupleCollection that contains the parameter's tag collection.
 */
using System;
using System.Linq;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    internal class TagValueDataFilter : IDataFilter
    {
        private readonly TagValueDataFilterParameter m_Parameter;
        private readonly int? m_ReferenceId;

        public TagValueDataFilter(TagValueDataFilterParameter parameter, int? referenceId)
        {
            m_Parameter = parameter ?? throw new ArgumentNullException("parameter");
            m_ReferenceId = referenceId;
        }

        public ISuitabilityResult[] IsSuitable(DataPoint dp)
        {
            DPValueProperty tagProperty = dp.ValueProperties["Tags_V1"] as DPValueProperty;
            if (tagProperty != null)
            {
                TagTupleCollection tags = tagProperty.GetValue() as TagTupleCollection;
                if (tags != null)
                {
                    if (tags.Contains(m_Parameter.Value))
                    {
                        // A match yields one result carrying the reference id.
                        return new ISuitabilityResult[] {
                            new SimpleTrueSuitabilityResult(m_ReferenceId) };
                    }
                }
            }
            // Null, not an empty array, means the point is unsuitable, including when it has no
            // tag property or no tags.
            return null;
        }
    }
}
