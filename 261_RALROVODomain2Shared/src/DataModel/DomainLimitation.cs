/*
 * One domain limit as a key-value pair. Key selects the limit and Value holds its amount as text,
 * which ValueAsInt converts to a number on demand.
 */
using System;
using RALROVO.Domain2.Shared.Exception;

namespace RALROVO.Domain2.Shared.DataModel
{
	public class DomainLimitation : KVDataBase<DomainLimitation, DomainLimitation.DomainLimitationKeys>
	{
		public enum DomainLimitationKeys : int
		{
			Guid,
			Key,
			Value
		}

		/// <summary>
		/// Members number from Users = 0 in declaration order, so ExtGroups is 12 and
		/// MaximumMembersInGroup is 18.
		/// </summary>
		public enum DomainLimitationsKeys_Key : uint
		{
			Users,
			Groups,
			TmpUsersPerUser,
			TmpUsers,
			ExtUsers,
			Contacts,
			Addresses,
			Metadata,
			MetadataPerUser,
			TokenMaxLifetime,
			TmpUserMaxLifetime,
			AuthTypesEnable,
			ExtGroups,
			// Limits 267 and 410 check with no counterpart here (406_RALROVONetCoreDomain2HostControl/Domain2Names-joins.md): no limit row has them, so CheckDomainLimits refuses ('Limit not found')
			MaxPermissionPerGroup,
			LIMITATION_INFO_MAX_ADMINS_IN_DOMAIN,
			MaximumOfContactInformationPerContact,
			MaximumOfAddressesPerContact,
			MaximumExternalUsersInGroup,
			MaximumMembersInGroup,
		}

		public Guid? Guid { get; set; }
		public DomainLimitationsKeys_Key? Key { get; set; }
		public string Value { get; set; }

		public int? ValueAsInt
		{
			get
			{
				// Null or empty text yields null rather than zero. Text that
				// DataModelHelpers.TryParseInt rejects throws a DomainException of type
				// UNKNOWN_ERROR quoting the value, so "" returns null but an unparsable string
				// never does.
				if (string.IsNullOrEmpty(Value))
					return null;
				if (DataModelHelpers.TryParseInt(Value, out int result))
					return result;
				else
					throw new DomainException(DomainExceptionType.UNKNOWN_ERROR,
						$"DomainLimitation: Value '{Value}' can't be parsed to INT");
			}
		}
	}
}
