/*
 * Password reset link record: a code tied to a User and a UserAuth Guid, valid until ValidTo.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class ResetLink : KVDataBase<ResetLink, ResetLink.ResetLinkKeys>
    {
        public enum ResetLinkKeys
        {
            Code = 0,
            User = 1,
            UserAuth = 2,
            ValidTo = 3
        }

        public ResetLink()
        {
            // Only Code is registered as write-only.
            m_WriteOnlyKeys.Add(ResetLinkKeys.Code);
        }

        public string Code { get; set; }
        public Guid User { get; set; }

        public Guid UserAuth { get; set; }

        public DateTime ValidTo { get; set; }
    }
}
