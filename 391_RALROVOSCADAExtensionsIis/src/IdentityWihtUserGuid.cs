/*
 * Identity built from login and domain, with an optional user Guid that is set once at
 * construction.
 */
using RALROVO.Core.Access.Authentication;
using System;

namespace RALROVO.SCADA.Extensions.Iis
{
    public class IdentityWihtUserGuid : Identity
    {
        public readonly Guid? UserGuid;

        public IdentityWihtUserGuid(Guid userGuid, string login, string domain) : base(login, domain) => UserGuid = userGuid;

        /// <summary>
        /// UserGuid stays null when this constructor is used.
        /// </summary>
        public IdentityWihtUserGuid(string login, string domain) : base(login, domain)
        {
        }
    }
}
