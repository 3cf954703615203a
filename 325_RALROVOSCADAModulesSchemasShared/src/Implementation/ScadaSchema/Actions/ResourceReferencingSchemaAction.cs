/*
 * Base for event actions that point at a data-point resource through a ResourceReference. It
 * reports that reference to the used-data-point and property collectors. It adds the reference as
 * a data occurrence after whatever the base action adds, and persists it as an optional resRef
 * child after the base content. A null reference is left out of every report and of the written
 * output.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("55A44414-6EA8-4E2E-8DB1-FC9A982CE578")]
    public abstract class ResourceReferencingSchemaAction : OnEventSchemaAction
    {
        private ResourceReference m_Reference;

        public ResourceReference Reference
        {
            get => m_Reference;
            set => m_Reference = value;
        }

        public ResourceReferencingSchemaAction()
        {
        }

        public ResourceReferencingSchemaAction(string eventName)
            :base(eventName)
        {
        }

        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            if (m_Reference != null)
            {
                result.AddUsedDp(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId());
            }
        }

        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            if (m_Reference != null)
            {
                result.AddUsedDpProperty(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId(), m_Reference.GetReferencedPropertyName());
            }
        }

        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            // Without a parent control, the occurrence is labelled with the fixed name
            // resourceReferencingSchemaAction and the text -1.
            base.FillDataOccurrences(dor);

            if (m_Reference != null)
            {
                
                dor.AddDataOccurrence(
                    m_Reference.GetReferencedProjectId(),
                    m_Reference.GetReferencedDpId(),
                    OccurrenceDataType.DataPoint,
                    "resourceReferencingSchemaAction",
                    "-1");
            }
        }

        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            // Inside a control, the occurrence is labelled with the nearest parent control's name
            // and id instead.
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);

            if (m_Reference != null)
            {
                dor.AddDataOccurrence(
                    m_Reference.GetReferencedProjectId(),
                    m_Reference.GetReferencedDpId(), 
                    OccurrenceDataType.DataPoint,
                    lastParentControlName,
                    lastParentControlId);
            }
        }


        public override string DefaultName => "resRefAction";

        public override void ReadFrom(IReader reader)
        {
            // Base content is read first, matching the order in which WriteTo emits it.
            base.ReadFrom(reader);

            m_Reference = reader.ReadObject<ResourceReference>("http://dev.jalmedor.eu/scada/schemas", "resRef");
        }

        public override void WriteTo(IWriter writer)
        {
            // Base content goes out before resRef, the order ReadFrom expects.
            base.WriteTo(writer);

            if (m_Reference != null)
            {
                writer.WriteObject("http://dev.jalmedor.eu/scada/schemas", "resRef", m_Reference);
            }
        }
    }
}
