using System;

namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Represents the external permission item. 
    /// </summary>
    public interface IExternalPermissionElement
    {
        /// <summary>
        /// Gets the domain which is effective for this item.
        /// </summary>
        /// <param name="getDomainByRootId">This function allows you to get specific domain name for specific root id.
        /// If the item itself has no specific domain, then the root id is not important. 
        /// If the item has some specific domain assigned, you can use getDomainByRootId function to retrieve the domain name for specific root id.
        /// You do not have to pass specific identification of the root here, since it should be already included in the function itself.</param>
        string GetDomain(Func<Guid, string> getDomainByRootId);
    }
}
