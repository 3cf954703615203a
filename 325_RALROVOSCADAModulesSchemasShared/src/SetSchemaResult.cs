/*
 * Result listing file names that already exist, kept in a set so each name appears once, and
 * serialized as existFiles with one f entry per name.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    [SerializationGuid("5D9388B0-2825-4ECD-859B-85BA2AA701B8")]
    public class SetSchemaResult : IRalrovoSerializable
    {
        private HashSet<string> m_ExistFiles;


        public SetSchemaResult()
        {
            m_ExistFiles = new HashSet<string>();
        }

        /// <summary>
        /// Adding a name already present has no effect.
        /// </summary>
        public void Add(string item)
        {
            m_ExistFiles.Add(item);
        }

        public string DefaultName
        {
            get { return "setSchemaResult"; }
        }
        /// <summary>
        /// Duplicate names in the read list collapse into one; a missing list keeps the current
        /// set.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            IList<string> lst = reader.ReadListOfValues<string>(SchemasService.SchemNamespace, "existFiles", "f");
            if (lst != null)
            {
                m_ExistFiles = new HashSet<string>(lst);
            }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }
        public void WriteTo(IWriter writer)
        {
            if (m_ExistFiles != null)
            {
                writer.WriteListOfValues<string>(SchemasService.SchemNamespace, "existFiles", "f", m_ExistFiles);
            }
        }


    }
}
