/*
 * Root of the schema action hierarchy: empty virtual hooks for collecting used data points,
 * property references and occurrences, plus the IRalrovoSerializable members. Subclasses override
 * the hooks and mostly call the base first, which here does nothing.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using System;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("BAECDDF0-D0B7-4991-991F-06CE81722F96")]
    public abstract class SchemaAction : IRalrovoSerializable
    {
        public SchemaAction()
        {
        }

        internal virtual void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
        }

        public virtual void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
        }
        /// <summary>
        /// The two FillDataOccurrences overloads are separate entry points, and each subclass must
        /// override both to be seen by either kind of caller.
        /// </summary>
        public virtual void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
        }

        public virtual void FillDataOccurrences(DataOccurrencesRoot dor)
        {
        }

        #region IRalrovoSerializable Members

        public virtual string DefaultName
        {
            get { return "action"; }
        }

        /// <summary>
        /// Read from the SerializationGuid attribute of the runtime type, so each subclass reports
        /// its own GUID without overriding this property.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }
        public virtual void ReadFrom(IReader reader)
        {
        }

        public virtual void WriteTo(IWriter writer)
        {
        }

        #endregion
    }
}
