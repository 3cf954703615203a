/*
 * Abstract state evaluator that may point at one data point through a ResourceReference. Each
 * collector override runs the base version first. Then, only when a reference is set, it adds that
 * reference's project and data point id to the collector it was handed, and for the property list
 * the property name as well. The reference is read from and written to a "resRef" element, and
 * writing skips it when it is null.
 */
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.DataPoints;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Occurrences.Implementation.OccurrencesRoot.OccurrenceData;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	public abstract class ResourceReferencingEvaluator : StateEvaluator
	{
		/// <summary>
		/// Null means the evaluator is bound to no data point; every override then contributes
		/// nothing beyond the base.
		/// </summary>
		private ResourceReference m_Reference;
		
		public ResourceReference Reference
		{
			get
			{
				return m_Reference;
			}
			
			set
			{
				m_Reference = value;
			}
		}

		public ResourceReferencingEvaluator()
		{
		}

		public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
		{
			base.GetUsedDataPoints(result);

			if (m_Reference != null)
			{
				result.AddUsedDp(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId());
			}
		}

		internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
		{
			base.GetDpPropertyReferences(result);

			if (m_Reference != null)
			{
				result.AddUsedDpProperty(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId(), m_Reference.GetReferencedPropertyName());
			}
		}

        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Occurrences.DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);

            if (m_Reference != null)
            {
                // With no parent control context, the occurrence is filed under the fixed name
                // "resourceReferencingEvaluator" and id "-1".
                dor.AddDataOccurrence(m_Reference.GetReferencedDpId(), SCADA.Modules.Schemas.Occurrences.OccurrenceDataType.DataPoint, "resourceReferencingEvaluator", "-1");
            }
        }

        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Occurrences.DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);

            if (m_Reference != null)
            {
                dor.AddDataOccurrence(m_Reference.GetReferencedDpId(), SCADA.Modules.Schemas.Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
            }
        }

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

            m_Reference = reader.ReadObject<ResourceReference>(SchemaNs, "resRef", m_Reference);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

            // A null reference leaves no resRef element, so ReadFrom can meet documents without
            // one.
            if (m_Reference != null)
            {
                writer.WriteObject(SchemaNs, "resRef", m_Reference);
            }
		}
	}
}
