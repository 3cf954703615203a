/*
 * Identifies a schema by id and name, serializes both as attributes and orders schemas by id. It
 * can also report a domain through the project that SetProject links to it.
 */
using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    [SerializationGuid("590AFEEE-5ACD-403A-AB93-C8BD63699EB0")]
    public class Schema : IRalrovoSerializable, IComparable, IExternalPermissionElement
    {
        private Guid	      m_Id;	                // The schema's identification.
        private String	      m_Name;

        public Guid           Id { get { return m_Id; } }
        public String         Name { get { return m_Name; } }

        /// <summary>
        /// Only the name changes; the id, which ordering relies on, stays fixed.
        /// </summary>
        public void Rename(String newName)
        {
            m_Name = newName;
        }
        
        public Schema() 
        { 
        }
        public Schema(Guid id, String name) 
        { 
            m_Id = id;
            m_Name = name;
        }

        public string DefaultName
        {
            get { return "schema"; }
        }
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }
        public void ReadFrom(IReader reader)
        {
            m_Id = reader.ReadValueAsAttribute<Guid>(SchemasService.SchemNamespace, "id", Guid.Empty);
            m_Name = reader.ReadValueAsAttribute<String>(SchemasService.SchemNamespace, "name", String.Empty);
            // A schema without an id is rejected on reading.
            if (m_Id == Guid.Empty)
            {
                throw new ArgumentException("Project.ReadFrom(): invalid project's id.");
            }
        }
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>(SchemasService.SchemNamespace, "id", m_Id);
            writer.WriteValueAsAttribute<String>(SchemasService.SchemNamespace, "name", m_Name);
        }

        /// <summary>
        /// Orders by id alone, so two schemas with the same id compare equal whatever their names;
        /// null and objects of other types sort before this schema.
        /// </summary>
        public int CompareTo(object obj)
        {
            Schema other = obj as Schema;
            if (other != null)
                return m_Id.CompareTo(other.m_Id);
            // anything <> null is considered greater
            return 1;
        }
        /// <summary>
        /// Pouziva se pro System, nataham project id, ktere drzi schema a pro serializaci stromu schemat pro system,
        /// pak je mozne jako domenu vratit domenu prjektu
        /// </summary>
        private Guid? m_ProjectId;

        /// <summary>
        /// The project id is not part of the serialized form, so it has to be set again after
        /// reading.
        /// </summary>
        internal void SetProject(Guid? projectId)
        {
            m_ProjectId = projectId;
        }

        /// <summary>
        /// Returns null when no callback is given or no project is linked; otherwise the callback
        /// maps the project id to a domain.
        /// </summary>
        public String GetDomain(Func<Guid, String> getDomainByRootId)
        {
            if (getDomainByRootId == null || m_ProjectId == null)
            {
                return null;
            }
            return getDomainByRootId(m_ProjectId.Value);
        }
    }
}
