/*
 * Aggregates everything held about one domain: its detail record, administrators, contacts,
 * addresses, authentication policies and two domain limitation lists, one for limits and one for
 * used amounts, each with a matching key in DomainInfoFullKeys.
 */
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class DomainInfoFull: KVDataBase<DomainInfoFull, DomainInfoFull.DomainInfoFullKeys>
    {
        public DomainInfoDetail DomainInfoDetail { get; set; }

        public List<UserInfoFull> AdminInfo { get; set; }

        public List<ContactInfo> ContactInfo { get; set; }

        public List<AddressInfo> AddressInfo { get; set; }

        public List<AuthTypePolicyInfo> AuthTypePolicyInfo { get; set; }

        public List<DomainLimitation> DomainLimitation_Limit { get; set; }

        public List<DomainLimitation> DomainLimitation_Used { get; set; }

        public enum DomainInfoFullKeys
        {
            DomainInfoDetail,
            AdminInfo,
            ContactInfo,
            AddressInfo,
            AuthTypePolicyInfo,
            DomainLimitation_Limit,
            DomainLimitation_Used
        }
    }
}
