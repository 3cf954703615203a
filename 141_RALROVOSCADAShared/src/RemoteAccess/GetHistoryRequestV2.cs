/*
 * History query for many data points in one project. ProvidersDps lists provider and data point
 * pairs, From–To bounds the time, and paging comes from the base class plus VariableOffset.
 * SimpleValidate adds to the base checks on project id, Count and Offset, and WriteTo appends the
 * pair list after the fields the base writes. There is no ReadFrom override, so reading uses the
 * base one.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Tuple for request for history.
    /// </summary>
    [DataContract(Name = "getHistoryRequestTupleV2")]
    public class HistoryTuple
    {
        [DataMember(Name = "providerId")]
        public Guid ProviderId { get; set; }

        [DataMember(Name = "dpId")]
        public Guid DpId { get; set; }
    }

    /// <summary>
    /// Represents a GetHistoryRequestV2 request of the client.
    /// </summary>
    [DataContract(Name = "getHistoryRequestV2")]
    public class GetHistoryRequestV2 : OffsetAndCountRequestPerProjectV2
    {
        [DataMember(Name = "providerDps")]
        public IList<HistoryTuple> ProvidersDps;

        [DataMember(Name = "historyState")]
        public string HistoryState;

        [DataMember(Name = "from")]
        public DateTime From;

        [DataMember(Name = "to")]
        public DateTime To;

        /// <summary>
        /// Represents a variable offset (skip).
        /// </summary>
        [DataMember(Name = "dpOffset")]
        public int VariableOffset;


        /// <summary>
        /// The request is valid only with at least one pair, VariableOffset below the pair count,
        /// and From not after To. For 3 pairs, VariableOffset 2 passes and 3 is reported. A null
        /// list trips only the first check, because ProvidersDps?.Count &gt; 0 is false for null.
        /// </summary>
        public override void SimpleValidate(string path, SimpleValidator validator)
        {
            base.SimpleValidate(path, validator);

            if (ProvidersDps == null || ProvidersDps.Count == 0)
            {
                validator.Add("ProvidersDps cannot be empty.");
            }
            if ((ProvidersDps?.Count > 0) && (VariableOffset >= ProvidersDps.Count))
            {
                validator.Add("VariableOffset cannot be greater than ProvidersDps.Count.");
            }
            if (From > To)
            {
                validator.Add("Date 'From' cannot be greater than date 'To'.");
            }
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Of this class's own fields, only ProvidersDps is written here, as a "providersDps"
            // list of "providerDp" items.
            if (ProvidersDps != null)
            {
                writer.WriteListOfValues<HistoryTuple>(RequestXmlNamespace, "providersDps", "providerDp",
                    ProvidersDps);
            }
        }
    }
}
