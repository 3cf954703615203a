/*
 * Links a data point's history settings to one TorsaRix profile, by its id, and to optional
 * detailed save parameters, and persists both after the base association data. GetKeys combines
 * the profile's keys with the detailed parameters' keys.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.Db.Server.Shared;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
	[SerializationGuidAttribute("D9106805-BC95-423E-8D92-ED6A8B5339B1")]
	public class TorsaRixProfileAssociation : ProfileAssociation
  {
		TorsaRixSaveParams m_DetailedParameters;
		public TorsaRixSaveParams DetailedParameters { get => m_DetailedParameters; set => m_DetailedParameters = value; }

		string m_ProfileId = null;
		public string ProfileId { get => m_ProfileId; set => m_ProfileId = value; }

		/// <summary>
		/// The trigger conditions array is copied, but the condition objects, ValueProvider and
		/// DetailedParameters are shared with the original.
		/// </summary>
		public override ProfileAssociation Clone()
		{
			return new TorsaRixProfileAssociation()
			{
				ValueProvider = this.ValueProvider,
				Triggers = new HistoryTriggers()
				{
					Conditions = (Triggers != null && Triggers.Conditions != null ? (TriggerCondition[])Triggers.Conditions.Clone() : null)
				},
				DetailedParameters = m_DetailedParameters,
				ProfileId = m_ProfileId
			};
		}

		/// <summary>
		/// With detailed parameters, their keys are built on top of the profile's keys when a
		/// profile id is set. Without detailed parameters, the profile's keys are returned alone;
		/// with neither, the result is null. A non-empty ProfileId needs a non-null profile.
		/// </summary>
		public KeyValuePair[] GetKeys(TorsaRixProfile profile, bool idKeysOnly)
		{
			if (m_DetailedParameters != null)
			{
				return m_DetailedParameters.GetKeys(
					(!string.IsNullOrEmpty(this.m_ProfileId) ? profile.SaveParams.GetKeys(null, idKeysOnly) : null),
					idKeysOnly
				);
			}
			else if (!string.IsNullOrEmpty(this.m_ProfileId))
			{
				return profile.SaveParams.GetKeys(null, idKeysOnly);
			}
			else
			{
				return null;
			}
		}

		public override void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
		{
			base.WriteTo(writer);
			SerializationParameters param = writer.SerializationParameters;

			bool onlyValues = false;
			if (param != null)
			{
				onlyValues = param.GetData("SerOnlyValues", false);
			}

			// The profile id is written as attribute "pid" and the detailed parameters as child
			// object "dp"; ReadFrom reads the same names in the same namespace.
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/hist-props", "pid", m_ProfileId);
			writer.WriteObject("http://dev.vendor.example/scada/hist-props", "dp", m_DetailedParameters);
		}

		public override void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
			base.ReadFrom(reader);

			// A missing attribute reads as an empty string, which GetKeys takes as no profile id.
			m_ProfileId = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/hist-props", "pid", String.Empty);
			m_DetailedParameters = reader.ReadObject<TorsaRixSaveParams>("http://dev.vendor.example/scada/hist-props", "dp", Array.Empty<object>());
		}
	}
}
