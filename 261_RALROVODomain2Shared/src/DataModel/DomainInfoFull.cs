/*
 * Bundles one domain's data: the detail record, admins as full user records, contacts, addresses,
 * auth-type policies, and two DomainLimitation lists, one of limits and one of amounts used. Each
 * key in DomainInfoFullKeys names the property of the same name, so keys and properties map one to
 * one.
 */
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class DomainInfoFull : KVDataBase<DomainInfoFull, DomainInfoFull.DomainInfoFullKeys>
    {
        public enum DomainInfoFullKeys
        {
            DomainInfoDetail,
            AdminInfo,
            ContactInfo,
            AddressInfo,
            AuthTypePolicyInfo,
            DomainLimitation_Limit, // Response only
            DomainLimitation_Used,  // Response only
        }

        public DomainInfoDetail DomainInfoDetail { get; set; }

        public List<UserInfoFull> AdminInfo { get; set; }

        public List<ContactInfo> ContactInfo { get; set; }

        public List<AddressInfo> AddressInfo { get; set; }		

		public List<AuthTypePolicyInfo> AuthTypePolicyInfo { get; set; }

		public List<DomainLimitation> DomainLimitation_Limit { get; set; }

		public List<DomainLimitation> DomainLimitation_Used { get; set; }
    }
}
