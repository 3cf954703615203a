using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SCADA.Modules.Schemas.Shared;

namespace RALROVO.SCADA.Modules.Schemas
{
    /// <summary>
    /// Empties a project's schema configuration for the module's clean-up of all schemas: every schema
    /// leaves the list and its groups, and the rights table computed over them is dropped (it is
    /// computed again on the next request).
    /// </summary>
    internal sealed class InconsistentSchemaRightsRemover
    {
        private readonly ProjectSchemas m_ProjectSchemas;

        public InconsistentSchemaRightsRemover(ProjectSchemas projectSchemas)
        {
            m_ProjectSchemas = projectSchemas;
        }

        /// <summary>Removes the schemas from the configuration and returns their ids (their files are to be deleted).</summary>
        public List<Guid> ResolveAndUpdateSchemaRightsTable(Guid projectId)
        {
            List<Guid> removed = m_ProjectSchemas.Schemas.Select(s => s.Id).ToList();
            foreach (Guid schemaId in removed)
                m_ProjectSchemas.RemoveSchema(schemaId);
            m_ProjectSchemas.SchemaRightsTable = null;
            return removed;
        }
    }
}
