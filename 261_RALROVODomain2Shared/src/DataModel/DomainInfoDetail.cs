/*
 * Core description of a domain: its names, validity window, lifecycle state and delete-after time.
 * ValidToIsSetToNull is the one property without a matching key in DomainInfoDetailKeys, so it
 * stays outside the key list the other properties follow.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class DomainInfoDetail: KVDataBase<DomainInfoDetail, DomainInfoDetail.DomainInfoDetailKeys>
	{
		public enum DomainInfoDetailKeys
		{
			Guid,
			DomainName,
			Name,
			ValidFrom,
			ValidTo,
			State,
			DeleteAfter,
		};

		/// <summary>
		/// Values run in declaration order from OPENED = 0 to PreparedToDelete = 4.
		/// </summary>
		public enum DomainInfoDetailKeys_State : uint
		{
			OPENED,
			BLOCKED,
			DELETED,
			REGISTRATION,
			// State names 267 and 410 use with no counterpart here (406_RALROVONetCoreDomain2HostControl/Domain2Names-joins.md)
			PreparedToDelete,
		}

		public Guid?          Guid          { get; set; }
		public string         DomainName    { get; set; }
		public string         Name          { get; set; }
		public DateTime?      ValidFrom     { get; set; }
		public DateTime?      ValidTo       { get; set; }
		public DomainInfoDetailKeys_State? State { get; set; }
		public DateTime?     DeleteAfter    { get; set; }
        public bool?    ValidToIsSetToNull  { get; set; }

        public DomainInfoDetail()
		{           
            // DeleteAfter is registered in both the read-only and the write-only key sets.
            m_ReadOnlyKeys.Add(DomainInfoDetailKeys.DeleteAfter);
            m_WriteOnlyKeys.Add(DomainInfoDetailKeys.DeleteAfter);
        }
	}
}
