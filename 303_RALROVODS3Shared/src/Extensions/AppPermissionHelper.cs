/*
 * Copies a DS3 app-permission record, whose fields are read through ValueOrDefault, into the
 * AmAppPermissionsCopy shape. The member type and each Allow/Deny value are mapped one-to-one, and
 * any enum value outside the mapped cases raises a FormatException. The finished copy is then
 * handed by reference to AppPermissionScadaFixer before it is returned.
 */
using RALROVO.Core.Nt.Access.Authentication;
using System;
using System.Collections.Generic;

namespace RALROVO.DS3.Shared.Extensions;

public static class AppPermissionHelper
{
	//AmAppPermissions from Service.Shared has the same meaning as AmAppPermissionsCopy.
	//On current DS3 it is two versions of AmAppPermissions in two namespaces causes issues on Business.Authentication.DS3
	public static AmAppPermissionsCopy ConvertPermissionsFromDS3(AmAppPermissions ap)
	{
		var result = new AmAppPermissionsCopy()
		{
			Application = ap.Application.ValueOrDefault,
			Conditions = ap.Conditions.ValueOrDefault,
			Order = ap.Order.ValueOrDefault,
			OwnerDomainGuid = ap.OwnerDomainGuid.ValueOrDefault,
			OwnerGuid = ap.OwnerGuid.ValueOrDefault,
			OwnerType = ConvertMemberType(ap.OwnerType.ValueOrDefault),
			OwnPerms = ConvertAmEffectivePermissionValueDictionary(ap.OwnPerms.ValueOrDefault)
		};

		// Runs after every field is filled. Because the object is passed by ref, the fixer may
		// adjust it or replace it entirely.
		AppPermissionScadaFixer.FixAppPermissionsConsistency(ref result);
		return result;
	}

	/// <summary>
	/// Maps User, Group and ImplicitGroup by name. Unlike EntityTypeConverter, ImplicitGroup is
	/// kept as it is and not folded into Group.
	/// </summary>
	private static AmExtendedMemberTypeCopy ConvertMemberType(AmExtendedMemberType type)
	{
		switch (type)
		{
			case AmExtendedMemberType.User:
				return AmExtendedMemberTypeCopy.User;
			case AmExtendedMemberType.Group:
				return AmExtendedMemberTypeCopy.Group;
			case AmExtendedMemberType.ImplicitGroup:
				return AmExtendedMemberTypeCopy.ImplicitGroup;
			default:
				throw new FormatException("Uknown member type: " + type.ToString());
		}
	}

	/// <summary>
	/// Builds a new dictionary with the same keys. The input must be non-null, since it is
	/// enumerated directly.
	/// </summary>
	private static Dictionary<string, AmEffectivePermissionValueCopy> ConvertAmEffectivePermissionValueDictionary(Dictionary<string, AmEffectivePermissionValue> dictionary)
	{
		var result = new Dictionary<string, AmEffectivePermissionValueCopy>();

		foreach(var pair in dictionary)
		{
			result.Add(pair.Key, ConvertAmEffectivePermissionValue(pair.Value));
		}

		return result;
	}

	private static AmEffectivePermissionValueCopy ConvertAmEffectivePermissionValue(AmEffectivePermissionValue value)
	{
		switch (value)
		{
			case AmEffectivePermissionValue.Allow:
				return AmEffectivePermissionValueCopy.Allow;

			case AmEffectivePermissionValue.Deny:
				return AmEffectivePermissionValueCopy.Deny;

			default:
				throw new FormatException("Uknown permission value: " + value.ToString());
		}
	}
}
