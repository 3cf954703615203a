using System;
using System.Globalization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Represents owner of the security permission. This can be an identified user, group of users or everyone. 
    /// </summary>
    [SerializationGuid("DB1C4781-7211-43c4-A001-679CC7FF262E")]
    public class PermissionOwner : IRalrovoSerializable
    {
        /// <summary>
        /// Name of the serialization parameter with a <see cref="Func{String}"/> as a value, which can be used to obtain implicit domain.
        /// Implicit domain is used as owner's <see cref="Domain"/> if the owner was serialized without the domain.
        /// </summary>
        public const string GetImplicitDomainSerializationParam = "PO-ImplDom";

        /// <summary>
        /// This stays null both when no domain was given and when the given domain was empty,
        /// because the setter normalizes empty to null.
        /// </summary>
        private string m_Domain;
        private Func<string> m_GetImplicitDomain;

        /// <summary>
        /// Returns domain of the indentified user or domain of the group.
        /// If the <see cref="Domain"/> is null or empty returns result of the <see cref="Func{String}"/> specified by <see cref="SetImplicitDomainFunc"/>. 
        /// Null is a valid returned value.
        /// </summary>
        public string Domain
        {
            get
            {
                // The implicit domain is asked for only when no explicit domain is stored. An
                // empty result from the function is turned into null, so Domain never returns "".
                if (m_Domain == null && m_GetImplicitDomain != null)
                {
                    var domain = m_GetImplicitDomain();
                    return String.IsNullOrEmpty(domain) ? null : domain;
                }
                return m_Domain;
            }
            private set
            {                
                // Empty is stored as null, so DomainPersistent never has to tell "" apart from
                // null.
                m_Domain = String.IsNullOrEmpty(value) ? null : value;
            }
        }

        /// <summary>
        /// Returns exact serialized value of property <see cref="Domain"/> without implicit use/replacement.
        /// </summary>
        public string DomainPersistent
        {
            get { return m_Domain; }
        }

        /// <summary>
        /// Gets the name. For type <see cref="PermissionOwnerType.User"/> it is username, for <see cref="PermissionOwnerType.Group"/> it is group name.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the type of permission owner.
        /// </summary>
        public PermissionOwnerType Type { get; private set; }

        /// <summary>
        /// This parameterless constructor is used by deserialization, which then fills the
        /// properties in ReadFrom.
        /// </summary>
        public PermissionOwner() { }
        /// <summary>
        /// Constructor without setting domain.
        /// </summary>
        public PermissionOwner(PermissionOwnerType type, String name) : this(type, name, null) { }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">Type of the owner.</param>
        /// <param name="name">Name of the user or group. Can be null if type is <see cref="PermissionOwnerType.Everyone"/>.</param>
        /// <param name="domain">Domain of the user or group.</param>
        public PermissionOwner(PermissionOwnerType type, String name, String domain)
        {
            this.Type = type;
            this.Name = name;
            this.Domain = domain;
        }
        /// <summary>
        /// Sets the <see cref="Func{String}"/> which is used to obtain a domain if non is explicitly specified in the <see cref="Domain"/> property.
        /// </summary>
        /// <param name="getImplicitDomain"></param>
        public void SetImplicitDomainFunc(Func<string> getImplicitDomain)
        {
            m_GetImplicitDomain = getImplicitDomain;
        }

        /// <summary>
        /// Determines if the owner is the identity specified with the principal.
        /// </summary>
        /// <param name="principal">The user to test for permittance.</param>
        /// <returns>true if the specified user is permited (is authenticated and owner or in the owner's group)</returns>
        public bool IsPermitted(IRalrovoPrincipal principal)
        {
            // Only authenticated principals can match anything. Even Everyone is refused when
            // IsAuthenticated is false.
            if (principal.Identity.IsAuthenticated)
            {
                if (this.Type == PermissionOwnerType.Everyone)
                    return true;    // nekontroluje se identita uzivatele 
                else if (this.Type == PermissionOwnerType.User && this.Name == principal.Identity.Name && 
                    DomainEntityKey.DomainsEquals(DomainEntityType.PersistentUser, Domain, DomainEntityType.LoggedUser, principal.Identity.Domain))
                    return true;
                else if (this.Type == PermissionOwnerType.Group && principal.IsInGroup(Domain, Name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns string identification (type, name) of owner without application information.
        /// </summary>
        /// <returns></returns>
        public string ToStringIdentification()
        {
            // Domain includes the implicit domain, so this text can change when the
            // implicit-domain function is set.
            if (string.IsNullOrEmpty(Domain))
                return String.Format(CultureInfo.InvariantCulture, "{0}/{1}", Type, Name);
            else
                return String.Format(CultureInfo.InvariantCulture, "{0}/{1}\\{2}", Type, Domain, Name);
        }

        public override bool Equals(object obj)
        {
            var owner = obj as PermissionOwner;
            if (owner == null)
                return false;
            // Both sides are compared through Domain, which includes any implicit domain. Two
            // owners with the same stored data can therefore differ if their implicit-domain
            // functions differ.
            return Name == owner.Name && Type == owner.Type && 
                DomainEntityKey.DomainsEquals(DomainEntityType.PersistentUser, Domain, DomainEntityType.PersistentUser, owner.Domain);
        }

        public override int GetHashCode()
        {
            // The hash uses only Name and Type and leaves out the domain. Owners that are equal
            // always share a hash, even though their domains go through DomainsEquals.
            if (Name == null)
                return 0;
            return Name.GetHashCode() + ((int)Type);
        }

        public override string ToString()
        {
            return String.Format("Owner: {0}", ToStringIdentification());
        }

        #region IRalrovoSerializable Members

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public string DefaultName
        {
            get { return "permissionOwner"; }
        }

        public void ReadFrom(IReader reader)
        {
            Type = reader.ReadValueAsAttribute<PermissionOwnerType>("http://dev.jalmedor.eu/permissions", "type", PermissionOwnerType.User);
            Name = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/permissions", "name", String.Empty);
            // A missing domain attribute becomes null here. The implicit-domain function attached
            // below then supplies the effective Domain.
            Domain = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/permissions", "domain", null);
            
            // This only has an effect when the caller placed the function into the serialization
            // parameters under GetImplicitDomainSerializationParam.
            if (reader.SerializationParameters.TryGetData(GetImplicitDomainSerializationParam, out Func<string> getImpicitDomain))
                SetImplicitDomainFunc(getImpicitDomain);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<PermissionOwnerType>("http://dev.jalmedor.eu/permissions", "type", Type);

            // A null Name is skipped. On read, a missing name comes back as String.Empty, not as
            // null.
            if (Name != null)
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/permissions", "name", Name, String.Empty);

            // The stored value is written, not the implicit domain, so saving and reloading does
            // not hard-code an implicit domain into the data.
            if (!string.IsNullOrEmpty(DomainPersistent))
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/permissions", "domain", DomainPersistent, (string)null);
        }

        #endregion
    }
}
