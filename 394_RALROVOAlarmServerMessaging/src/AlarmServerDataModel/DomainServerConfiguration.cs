using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.JalmeDor.Domain.Shared;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.AlarmServer.DataModel.Data
{
    /// <summary>
    /// A user or group of the domain server, as the messaging editor shows and selects it.
    /// </summary>
    public class AuthenticationEntity : AuthenticationEntityInfo
    {
        public AuthenticationEntity(AuthenticationEntityInfo info)
            : base(info.Id, info.Name, info.Description)
        {
        }
    }

    /// <summary>
    /// The users and groups of the domain server that the editors resolve recipient ids against.
    /// </summary>
    public class DomainServerConfiguration
    {
        public DomainServerConfiguration(IEnumerable<UserInfo> users, IEnumerable<GroupInfo> groups)
        {
            Users = users.Select(u => new AuthenticationEntity(u)).ToList();
            Groups = groups.Select(g => new AuthenticationEntity(g)).ToList();
        }

        public IList<AuthenticationEntity> Users { get; private set; }

        public IList<AuthenticationEntity> Groups { get; private set; }

        /// <summary>The user or group with the id, or null when the domain has none.</summary>
        public AuthenticationEntity GetEntity(Guid id)
        {
            return Users.Concat(Groups).FirstOrDefault(e => e.Id == id);
        }
    }
}
