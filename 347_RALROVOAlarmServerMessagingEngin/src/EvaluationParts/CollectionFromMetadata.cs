/*
 * Builds a collection from an IEnumerable stored as metadata on SourceValue, treats missing
 * metadata as an empty set, and diffs it like any Collection. Dependency names the part to
 * evaluate first; SourceValue is set separately.
 */
using System.Collections;
using System.Collections.Generic;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.Extensions;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class CollectionFromMetadata<T> : Collection
	{
		public bool m_Init = false;

		public override IEnumerable<string> DependsOn
		{
			get
			{
				yield return Dependency;
				if(TerminationCondition != null)
					yield return TerminationCondition;
			}
		}

		public string Dependency { get; set; }

		public EvaluationValue<T> SourceValue { get; set; }

		protected override IEnumerable ElementsEnr
		{
			get
			{
				// On the first enumeration, SourceValue is linked as a base value of
				// ElementsValue.
				if(!m_Init)
				{
					ElementsValue.BaseValues.Add(SourceValue);
					m_Init = true;
				}
				return SourceValue.GetMeta<IEnumerable>() ?? new object[0];
			}
		}

		public CollectionFromMetadata()
		{
		}

		public CollectionFromMetadata(string id) : base(id)
		{
		}
	}
}
