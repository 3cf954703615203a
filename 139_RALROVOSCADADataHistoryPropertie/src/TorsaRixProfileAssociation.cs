/*
 * Links a history value source to a storage profile. The association carries a profile id and
 * optional detailed save parameters, and it can be cloned, serialized and asked for record keys.
 * GetKeys combines the profile's own keys with the detailed parameters' keys, so both the
 * association and the profile decide what a saved record is keyed by.
 */
using System.Collections.Generic;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.Db.Server.Shared;

using RALROVO.SCADA.Data.HistoryProperties.BasicPack.Shared;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    [SerializationGuid("D9106805-BC95-423E-8D92-ED6A8B5339B1")]
    public class TorsaRixProfileAssociation : ProfileAssociation
    {
        string m_ProfileId;
        TorsaRixSaveParams m_DetailedParameters;

        public string ProfileId { get => m_ProfileId; set => m_ProfileId = value; }
        public TorsaRixSaveParams DetailedParameters { get => m_DetailedParameters; set => m_DetailedParameters = value; }

        public override ProfileAssociation Clone()
        {
            TorsaRixProfileAssociation result = new TorsaRixProfileAssociation();
            result.ValueProvider = ValueProvider;
            // The clone gets a new HistoryTriggers with a copied Conditions array, so adding or
            // replacing conditions on the clone leaves the source alone. The condition objects,
            // ValueProvider and DetailedParameters stay shared.
            result.Triggers = new HistoryTriggers() { Conditions = Triggers?.Conditions == null ? null : (TriggerCondition[])Triggers.Conditions.Clone() };
            result.DetailedParameters = DetailedParameters;
            result.ProfileId = ProfileId;
            return result;
        }

        public KeyValuePair[] GetKeys(TorsaRixProfile profile, bool idKeysOnly)
        {
            // There are three cases. With detailed parameters, their keys build on the profile's
            // keys, or on null when there is no profile id. With only a profile id, the profile's
            // keys are returned. With neither, the result is null. The profile is dereferenced
            // only when ProfileId is set.
            if (m_DetailedParameters != null)
                return m_DetailedParameters.GetKeys(m_ProfileId != null ? profile.SaveParams.GetKeys(null, idKeysOnly) : null, idKeysOnly);
            else if (m_ProfileId != null)
                return profile.SaveParams.GetKeys(null, idKeysOnly);
            return null;
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            var sp = writer.SerializationParameters;
            var serOnlyValues = sp?.GetData("SerOnlyValues", false) ?? false;
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/hist-props", "pid", m_ProfileId);
            writer.WriteObject("http://dev.jalmedor.eu/scada/hist-props", "dp", m_DetailedParameters);
        }

        public override void ReadFrom(IReader reader)
        {
            // Reads mirror WriteTo: base content first, then the pid attribute, then the dp
            // object.
            base.ReadFrom(reader);
            // A missing pid attribute falls back to string.Empty rather than null, and GetKeys
            // treats that as having a profile id.
            m_ProfileId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/hist-props", "pid", string.Empty);
            m_DetailedParameters = reader.ReadObject<TorsaRixSaveParams>("http://dev.jalmedor.eu/scada/hist-props", "dp");
        }
    }
}
