/*
 * Evaluator that takes its data point from the inherited ResourceReference and adds a list of
 * TextToStateMapping entries, each pairing a text with a state number. The list is created lazily
 * by AddMapping and replaced by ReadFrom. It is stored as a "map" element whose items are named
 * "m", the DefaultName of TextToStateMapping.
 */
using RALROVO.Core.Persistence.Serialization;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SCADA.Modules.Occurrences.Implementation.OccurrencesRoot.OccurrenceData;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("ADFE531A-C9E5-4A74-AF2E-B3D8CD3A822D")]
	public class TextEvaluator : ResourceReferencingEvaluator
	{
		private List<TextToStateMapping> m_StateMappings;

		public IEnumerable<TextToStateMapping> StateMappings
		{
			get
			{
				// Yields an empty sequence while the list is still null, which holds before any
				// AddMapping call or read.
				return m_StateMappings != null ? m_StateMappings.AsEnumerable() : Enumerable.Empty<TextToStateMapping>();
			}
		}

		public TextEvaluator()
		{
		}

		public void AddMapping(TextToStateMapping mapping)
		{
			if (m_StateMappings == null)
			{
				m_StateMappings = new List<TextToStateMapping>(1);
			}

			m_StateMappings.Add(mapping);
		}

		public override string DefaultName
		{
			get
			{
				return "textEval";
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			// Replaces any mappings added earlier; the "m" item name must match what WriteTo uses.
			m_StateMappings = (List<TextToStateMapping>)reader.ReadListOfObjects<TextToStateMapping>(SchemaNs, "map", "m");
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			// Null and empty lists both leave the map element out.
			if ((m_StateMappings != null) && (m_StateMappings.Count > 0))
			{
				writer.WriteListOfObjects(SchemaNs, "map", "m", m_StateMappings);
			}
		}
	}
}
