/*
 * Defines an immutable record of one user's identity, contact details and domain data. Every
 * property is get-only and is set once from the constructor's matching parameter, so an instance
 * never changes after construction. LastLoginGroup is the only nullable identifier, so a user
 * without one carries null.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    /// <summary>
    /// A group member as 366's StoreData.ApiReads reader GetGroupUsers (nothing calls it) builds it, with the
    /// members its constructor is given.
    /// </summary>
    public class UserInfo
    {
        public string Login { get; }
        public uint LoginId { get; }
        public bool Disabled { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string Email { get; }
        public string Department { get; }
        public string Phone { get; }
        public Guid? LastLoginGroup { get; }
        public Guid Guid { get; }
        public Guid Domain { get; }
        public Guid HomeDomain { get; }
        /// <summary>
        /// This uses the domain type enum nested in DomainInfo, so its values follow that enum.
        /// </summary>
        public DomainInfo.DomainType HomeDomainType { get; }
        public uint Flag { get; }

        /// <summary>
        /// The parameters come in the same order as the properties. Callers pass them by position,
        /// so swapping two parameters of the same type, such as the strings or the Guids, compiles
        /// but fills the wrong properties.
        /// </summary>
        public UserInfo(string login, uint loginId, bool disabled, string firstName, string lastName, string email, string department,
            string phone, Guid? lastLoginGroup, Guid guid, Guid domain, Guid homeDomain, DomainInfo.DomainType homeDomainType, uint flag)
        {
            // Assignments map one to one onto parameters. The constructor is the only way to set
            // these properties, so a new member needs a parameter and an assignment together.
            Login = login; LoginId = loginId; Disabled = disabled; FirstName = firstName; LastName = lastName; Email = email;
            Department = department; Phone = phone; LastLoginGroup = lastLoginGroup; Guid = guid; Domain = domain;
            HomeDomain = homeDomain; HomeDomainType = homeDomainType; Flag = flag;
        }
    }
}
