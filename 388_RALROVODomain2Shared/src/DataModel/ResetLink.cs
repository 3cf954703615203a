/*
 * Key/value model of a reset link that ties a code to the User and UserAuth Guids until ValidTo.
 */
using RALROVO.Domain2.Shared.Api.Data;
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class ResetLink : KVDataBase<ResetLink, ResetLink.ResetLinkKeys>
    {
        public enum ResetLinkKeys
        {
            Code,
            User,
            UserAuth,
            ValidTo
        }
        public string Code { get; set; }
        public Guid User { get; set; }
        public Guid UserAuth { get; set; }
        public DateTime ValidTo { get; set; }

        public ResetLink() : base()
        {
            // Code is put in the base's write-only key list.
            m_WriteOnlyKeys.Add(ResetLinkKeys.Code);
        }
    }
}
