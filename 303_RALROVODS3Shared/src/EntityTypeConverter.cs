using System;

namespace RALROVO.DS3.Shared
{
	/// <summary>
	/// Maps between the entity and member type enums. Any value without an explicit case throws
	/// instead of being passed through.
	/// </summary>
	public static class EntityTypeConverter
	{
		/// <summary>
		/// Converting of AmEntityType = {User, Group} to AmMemberType = {User, Group}.
		/// </summary>
		public static AmMemberType ConvertEntityType(AmEntityType value)
		{
			switch (value)
			{
				case AmEntityType.User:
					return AmMemberType.User;
				case AmEntityType.Group:
					return AmMemberType.Group;
				default:
					throw new Exception($"Unknown enum {value.GetType().Name}.{value}!");
			}
		}

		/// <summary>
		/// Converting of AmMemberType = {User, Group} to AmEntityType = {User, Group}.
		/// </summary>
		public static AmEntityType ConvertEntityType(AmMemberType value)
		{
			switch (value)
			{
				case AmMemberType.User:
					return AmEntityType.User;
				case AmMemberType.Group:
					return AmEntityType.Group;
				default:
					throw new Exception($"Unknown enum {value.GetType().Name}.{value}!");
			}
		}

		/// <summary>
		/// Converting of AmExtendedMemberType = {User, Group, ImplicitGroup} to AmEntityType = {User, Group, (ImplicitGroup)}.
		/// </summary>
		public static AmEntityType ConvertEntityType(AmExtendedMemberType value, bool convertImplicitGroupToGroup)
		{
			// ImplicitGroup has no member-side equivalent in AmMemberType. The flag decides
			// whether it is collapsed to Group or kept as ImplicitGroup.
			switch (value)
			{
				case AmExtendedMemberType.User:
					return AmEntityType.User;
				case AmExtendedMemberType.Group:
					return AmEntityType.Group;
				case AmExtendedMemberType.ImplicitGroup:
					return (convertImplicitGroupToGroup ? AmEntityType.Group : AmEntityType.ImplicitGroup);
				default:
					throw new Exception($"Unknown enum {value.GetType().Name}.{value}!");
			}
		}
	}
}
