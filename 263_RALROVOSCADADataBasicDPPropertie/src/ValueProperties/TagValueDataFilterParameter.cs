/*
 * Filter parameter that carries the tag collection a TagValueDataFilter looks for, persisted as
 * the "tags" object in the datapoints namespace.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

[SerializationGuid("86FC8453-1287-45D4-85C2-4BBED4C30984")]
public class TagValueDataFilterParameter : DataFilterParameter
{
    public static readonly Guid TagValueDataFilterId = new("5C976579-C0CA-4005-BFD6-4CE0DA480010");

    private TagTupleCollection m_Value;
    public TagTupleCollection Value { get => m_Value; set => m_Value = value; }

    public TagValueDataFilterParameter() { }

    public override void ReadFrom(IReader reader)
    {
        m_Value = reader.ReadObject<TagTupleCollection>("http://dev.jalmedor.eu/scada/datapoints", "tags");
    }

    public override void WriteTo(IWriter writer)
    {
        // With no collection set, nothing is written.
        if (m_Value != null)
        {
            writer.WriteObject("http://dev.jalmedor.eu/scada/datapoints", "tags", m_Value);
        }
    }
}
