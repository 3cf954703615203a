/*
 * Lazily builds one shared mapping from permission names to SchemaPermission values, and filters
 * schemas by an application-permission condition. The filter returns a dictionary from each
 * matching schema to a code for the rule that matched: 0 for all items, 1 for domain name, 2 for
 * project, 3 for a single schema. It returns null when the condition name is unknown, a GUID will
 * not parse or nothing matches.
 */
using RALROVO.Core.Nt.Access;
using RALROVO.Core.Nt.Access.Authentication;
using RALROVO.SCADA.Modules.Schemas.Shared;
using RALROVO.SCADA.Modules.Schemas.Shared.Rights;
using RALROVO.SCADA.Modules.Schemas.Shared.Implementation;
using RALROVO.SCADA.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.Kernel.Rights.AppPermissions
{
    public static class SchemaScadaAppPermission
    {
        #region Fields
        static object m_Lock = new object();
        static ApplicationPermissionsMapping<SchemaPermission, SchemaPermissionItem> m_SchemaMapping;
        #endregion

        #region Properties
        public static ApplicationPermissionsMapping<SchemaPermission, SchemaPermissionItem> SchemaMapping
        {
            get
            {
                // Every read takes the lock, so concurrent first calls create and fill the mapping
                // only once.
                lock (m_Lock)
                {
                    if (m_SchemaMapping == null)
                    {
                        // The factory turns a permission and its allow flag into a
                        // SchemaPermissionItem.
                        m_SchemaMapping = new ApplicationPermissionsMapping<SchemaPermission, SchemaPermissionItem>(
                            (perm, allow) => { return new SchemaPermissionItem(perm, allow); });

                        m_SchemaMapping.Add("Schema_View", SchemaPermission.View);
                        m_SchemaMapping.Add("Schema_Edit", SchemaPermission.Edit);
                        m_SchemaMapping.Add("Schema_Delete", SchemaPermission.Delete);
                    }
                    return m_SchemaMapping;
                }
            }
        }
        #endregion

        #region Methods
        public static Dictionary<object, int> GetSchemaByAplicationPermissionCondition(IEnumerable<Schema> schemas, Guid projectId, string conditionName, string conditionValue, bool allItems, Func<Guid, string> domainGetter)
        {
            Dictionary<object, int> result = new Dictionary<object, int>();
            // With allItems the condition is ignored, and an empty schema sequence yields an empty
            // dictionary rather than null.
            if (allItems)
            {
                foreach (var schema in schemas)
                    result.Add(schema, 0);
                return result;
            }
            else
            {
                switch (conditionName)
                {
                    case "Domain.Guid":
                        // This case returns an empty dictionary, not null, so callers see a
                        // different result than for no match.
                        return new Dictionary<object, int>();
                    case "Domain.Name":
                        // String == compares ordinally and case-sensitively, and a schema that
                        // appears twice in the input makes Add throw.
                        foreach (var schema in schemas.Where(dp => dp.GetDomain(domainGetter) == conditionValue))
                            result.Add(schema, 1);
                        break;
                    case "Project.Guid":
                        // Every schema is tagged only when the value parses and equals projectId;
                        // a different project's GUID returns null.
                        if (Guid.TryParse(conditionValue, out var schemaProjectId) && schemaProjectId == projectId)
                        {

                            foreach (var schema in schemas)
                            {
                                result.Add(schema, 2);
                            }
                        }
                        else
                            return null;
                        break;
                    case "Schema.Guid":
                        // An unparsable id returns null, while a valid id with no matching schema
                        // falls through and becomes null below.
                        if (!Guid.TryParse(conditionValue, out var schemaId))
                            return null;
                        else
                        {
                            var schemaItem = schemas.FirstOrDefault(p => p.Id == schemaId);
                            if (schemaItem == null)
                                break;
                            result.Add(schemaItem, 3);
                        }
                        break;
                    default:
                        return null;
                }
            }
            // A matched case with no results also returns null.
            if (result.Count <= 0)
                return null;
            return result;
        }
        #endregion
    }
}
