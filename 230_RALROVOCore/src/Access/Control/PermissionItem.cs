using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Represetns item in security permission description.
    /// </summary>
    public abstract class PermissionItem:IRalrovoSerializable
    {
        #region fields
        /// <summary>
        /// Flag
        /// </summary>
        private bool m_Allow;
        /// <summary>
        /// Name
        /// </summary>
        private String m_Name;
        #endregion

        #region parametres

        /// <summary>
        /// Allow permission
        /// </summary>
        public bool Allow
        {
            get { return m_Allow; }
            set { m_Allow = value; }
        }

        /// <summary>
        /// Display name / item name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public String Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        #endregion

        #region ctors
        /// <summary>
        /// Creates the item.
        /// </summary>
        public PermissionItem()
        {
        }

        /// <summary>
        /// Creates the item.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="allow"></param>
        public PermissionItem(string name, bool allow)
        {
            m_Name = name;
            m_Allow = allow;
        }
        #endregion

        /// <summary>
        /// Compare this instance to another PermissionItem compare type and name but not "Flag"
        /// </summary>
        /// <param name="anotherItem">another PermissionItem</param>
        /// <returns></returns>
        public abstract bool EqualsButOmittingAllowFlag(PermissionItem anotherItem);

        /// <summary>
        /// Create copy of itself
        /// </summary>
        /// <returns></returns>
        public abstract PermissionItem DeepClone();

        /// <summary>
        /// Serialization type key; each concrete item type must return its own value.
        /// </summary>
        public abstract Guid TypeId { get; }
        public abstract String DefaultName { get; }

        /// <summary>
        /// Missing attributes read as an empty name and a denied item, so a truncated record never
        /// grants access.
        /// </summary>
        public virtual void ReadFrom(IReader reader)
        {
            m_Name = reader.ReadValueAsAttribute<String>(Permissions.PermissionsXmlNamespace, "name", "");
            m_Allow = reader.ReadValueAsAttribute<bool>(Permissions.PermissionsXmlNamespace, "allow", false);
        }
        /// <summary>
        /// Writes only name and allow; subclasses that carry more state must override both this and
        /// ReadFrom in matching order.
        /// </summary>
        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Permissions.PermissionsXmlNamespace, "name", m_Name);
            writer.WriteValueAsAttribute(Permissions.PermissionsXmlNamespace, "allow", m_Allow);
        }
    }

}
