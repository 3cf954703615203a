/*
 * Registration link record: a code tied to a user and a domain, valid until ValidTo, with a
 * free-text link type.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class RegistrationLink : KVDataBase<RegistrationLink, RegistrationLink.RegistrationLinkKeys>
    {
        public enum RegistrationLinkKeys
        {
            Code = 0,
            User = 1,
            Domain = 2,
            ValidTo = 3,
            Type = 4
        }

        public RegistrationLink()
        {
            // Code is the only key registered as write-only here.
            m_WriteOnlyKeys.Add(RegistrationLinkKeys.Code);
        }

        public string Code { get; set; }
        public Guid User { get; set; }

        public Guid Domain { get; set; }

        public DateTime ValidTo { get; set; }

        public string Type { get; set; }
    }
}
