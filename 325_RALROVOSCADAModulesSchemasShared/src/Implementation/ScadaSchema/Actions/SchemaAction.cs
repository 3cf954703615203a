/*
 * Root of the schema action hierarchy. Each hook for data-point reporting, occurrence filling and
 * serialization is an empty virtual, so a subclass overrides only what it uses. TypeId resolves
 * the SerializationGuid of the runtime type, so each subclass reports its own id.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

using System;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("BAECDDF0-D0B7-4991-991F-06CE81722F96")]
    public abstract class SchemaAction : IRalrovoSerializable
    {
        public SchemaAction ()
        {
        }

        /// <summary>
        /// Internal, so only code in this assembly can collect property references from actions.
        /// </summary>
        internal virtual void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
        }
        public virtual void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
        }

        public virtual void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
        }

        public virtual void FillDataOccurrences(DataOccurrencesRoot dor)
        { 
        }

        public virtual string DefaultName => "action";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public virtual void ReadFrom(IReader reader)
        {
        }

        public virtual void WriteTo(IWriter writer)
        {
        }
    }
}
