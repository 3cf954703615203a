/*
 * Base for on-event actions that point at a single data-point property through a
 * ResourceReference. Each query adds that reference to the collector it is given, and it is
 * skipped when Reference is null. Occurrences record only the data point id. The reference is
 * serialized as a resRef child element.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls;
using RALROVO.SCADA.Modules.Schemas.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("55A44414-6EA8-4E2E-8DB1-FC9A982CE578")]
    public abstract class ResourceReferencingSchemaAction : OnEventSchemaAction
    {
        private ResourceReference m_Reference;
        public ResourceReference Reference
        {
            get { return m_Reference; }
            set { m_Reference = value; }
        }
        public ResourceReferencingSchemaAction()
        {
        }

        public ResourceReferencingSchemaAction(string eventName)
            : base(eventName)
        {
        }

        /// <summary>
        /// Does not call the base, which is empty in SchemaAction; the project id and data point id
        /// come from the reference.
        /// </summary>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            if (this.m_Reference != null)
                result.AddUsedDp(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId());
        }
        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            if (this.m_Reference != null)
                result.AddUsedDpProperty(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId(), m_Reference.GetReferencedPropertyName());
        }
        /// <summary>
        /// Without a parent control in scope, the occurrence is recorded under the fixed name
        /// "resourceReferencingSchemaAction" with id "-1".
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);
            if (this.m_Reference != null)
                dor.AddDataOccurrence(this.m_Reference.GetReferencedDpId(), OccurrenceDataType.DataPoint, "resourceReferencingSchemaAction", "-1");
        }
        /// <summary>
        /// Here the occurrence is attributed to the parent control name and id supplied by the
        /// caller.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            if (this.m_Reference != null)
                dor.AddDataOccurrence(this.m_Reference.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
        }

        /// <summary>
        /// Overrides the inherited name.
        /// </summary>
        public override string DefaultName
        {
            get { return "resRefAction"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            this.m_Reference = reader.ReadObject<ResourceReference>("http://dev.vendor.example/scada/schemas", "resRef");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // A null reference writes no resRef element.
            if (this.m_Reference != null)
                writer.WriteObject("http://dev.vendor.example/scada/schemas", "resRef", this.m_Reference);
        }
    }
}
