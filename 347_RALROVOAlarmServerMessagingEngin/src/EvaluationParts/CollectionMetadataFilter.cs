/*
 * Keeps only alarm points whose metadata matches every entry of MetadataMap exactly; an empty map
 * keeps all of them, and non-AlarmPoint elements are always kept.
 */
using System.Collections;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class CollectionMetadataFilter : CollectionFilter
	{
		public IDictionary<string, string> MetadataMap { get { return m_MetaMap; } }

		private readonly PersistentHashtable<string, string> m_MetaMap = new PersistentHashtable<string, string>();

		public CollectionMetadataFilter()
		{
		}

		public CollectionMetadataFilter(string id) : base(id)
		{
		}

		protected override bool FilterOut(object value)
		{
			var alarmPoint = value as AlarmPoint;
			if(alarmPoint == null)
				return false;
			var all = true;
			if(m_MetaMap.Count > 0)
			{
				foreach(var kvp in m_MetaMap)
				{
					// A null entry counts as a mismatch, and values compare with string equality,
					// so "1" and "01" differ; the loop stops at the first mismatch.
					all &= alarmPoint.Metadata[kvp.Key] != null && alarmPoint.Metadata[kvp.Key].Value == kvp.Value;
					if(!all) break;
				}
			}
			return !all;
		}
	}
}
