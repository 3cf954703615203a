/*
 * Key/value model of a registration link that ties a code to a user and a domain until ValidTo,
 * plus a Type string.
 */
using RALROVO.Domain2.Shared.Api.Data;
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class RegistrationLink : KVDataBase<RegistrationLink, RegistrationLink.RegistrationLinkKeys>
    {
        public enum RegistrationLinkKeys
        {
            Code,
            User,
            Domain,
            ValidTo,
            Type
        }

        public string Code { get; set; }
        public Guid User { get; set; }
        public Guid Domain { get; set; }
        public DateTime ValidTo { get; set; }
        public string Type { get; set; }

        public RegistrationLink () : base()
        {
            // Code is put in the base's write-only key list.
            m_WriteOnlyKeys.Add(RegistrationLinkKeys.Code);
        }
    }

}
