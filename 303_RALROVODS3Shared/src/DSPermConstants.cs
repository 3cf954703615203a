using System;

namespace RALROVO.DS3.Shared
{
	/// <summary>
	/// Holds the permission identifiers checked by the service. The fields are static but not
	/// readonly, so any code can reassign them at runtime and every later permission check will see
	/// the new value. Each value is parsed from a fixed string when the type is first used, so a
	/// malformed literal fails type initialization.
	/// </summary>
	public class DSPermConstants
	{
		/// <summary>
		/// Protects actions as CreateDomain, DeleteDomain, Restart, GetAuthConfig, SetAuthConfig.
		/// </summary>
		public static Guid Perm_System_ManageAnyDomain = Guid.Parse("8204575f-fd81-41eb-a174-ebf42e07c5f3");

		/// <summary>
		/// Protects actions as CheckEntityRead, CheckEntityRead, GetAppPermissions, GetDomain.
		/// </summary>
		public static Guid Perm_System_ReadAnyDomain = Guid.Parse("67113baa-e39b-4ab4-969b-63cc42360f83");

		/// <summary>
		/// Protects actions as SetSystemPermissions, then actions which ChangeSystemPermissions uses.
		/// </summary>
		public static Guid Perm_System_ChangeSystemPermissions = Guid.Parse("d5241368-8c2c-42c9-9b28-fe341a9314e4");

		/// <summary>
		/// Protects actions as cvsAdvAuthSessionImpersonateLoginToDomain.
		/// </summary>
		public static Guid Perm_System_AuthenticateImperson = Guid.Parse("0e220d43-3301-4ce9-a671-f6983ee75fac");

		/// <summary>
		/// Protects actions as cvsAdvAuthSessionImpersonateLoginToDomain.
		/// </summary>
		public static Guid Perm_Domain_AuthenticateImperson = Guid.Parse("3fe0cb89-09be-45cb-9e1f-99467eccfab7");

		/// <summary>
		/// Protects actions as CreateUser, DeleteUser, UpdateDomain, DeleteDomain, SetDomainRootGroup, ClearDomainRootGroup, AddGroupMembers,
		/// UpdateAppPermissions, DeleteAppPermissions.
		/// </summary>
		public static Guid Perm_Domain_ManageDomain = Guid.Parse("85396e64-1fd2-4204-8851-16e8617f904f");

		/// <summary>
		/// Protects actions as CreateUserSelf, UpdatePasswordSelf1, UpdatePasswordSelf2, UpdateMultiFactorAuthDataSelf. Used when user change value for own GUID. 
		/// </summary>
		public static Guid Perm_User_ChangeSelf = Guid.Parse("7e1121cb-80c3-49dc-93e8-6c33de2446b6");

		/// <summary>
		/// Password policies as minimal password length, secret complexity etc. will be not aplied.<para/>
		/// Usefull for setting password to initial value or for very privileged users.
		/// </summary>
		public static Guid Perm_User_IgnorePasswordAuthPolicy = Guid.Parse("36b6334c-9356-4bf5-b641-9950be9c29d1");

		/// <summary>
		/// If this permission is granted for SID who tries to use LimitedValidity feature for user, this command succesed.<br/>
		/// In other case the command fails if LimitedValidity is true.
		/// </summary>
		public static Guid Perm_User_AuthTokenLimitedValidity = Guid.Parse("75489b97-88f2-4d2f-b116-e1f18d4a3be3");
	}
}
