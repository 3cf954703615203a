/*
 * Key-value data model for a domain's basic details: identity, names, validity window, state and
 * deletion time, all held as nullable properties.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class DomainInfoDetail : KVDataBase<DomainInfoDetail, DomainInfoDetail.DomainInfoDetailKeys>
    {
        public Guid? Guid { get; set; }

        public string DomainName { get; set; }

        public string Name { get; set; }

        public DateTime? ValidFrom { get; set; }

        public DateTime? ValidTo { get; set; }

        public DomainInfoDetailKeys_State? State { get; set; }

        public DateTime? DeleteAfter { get; set; }

        public bool? ValidToIsSetToNull { get; set; }


        public DomainInfoDetail()
        {
            // DeleteAfter is put in both the read-only and the write-only key sets of the base
            // class.
            m_ReadOnlyKeys.Add(DomainInfoDetailKeys.DeleteAfter);
            m_WriteOnlyKeys.Add(DomainInfoDetailKeys.DeleteAfter);
        }

        public enum DomainInfoDetailKeys
        {
            Guid,
            DomainName,
            Name,
            ValidFrom,
            ValidTo,
            State,
            DeleteAfter
        }

        /// <summary>
        /// States are stored as uint with fixed numbers 0 to 3.
        /// </summary>
        public enum DomainInfoDetailKeys_State : uint
        {
            OPENED = 0,
            BLOCKED = 1,
            DELETED = 2,
            REGISTRATION = 3
        }
    }
}
