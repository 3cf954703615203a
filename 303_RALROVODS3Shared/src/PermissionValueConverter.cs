using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.DS3.Shared
{
	/// <summary>
	/// Converts between stored effective permissions (Allow or Deny) and request permissions, which
	/// also carry NoChange.
	/// </summary>
	public static class PermissionValueConverter
	{
		/// <summary>
		/// Converting of from AmEffectivePermissionValue = {Allow, Deny} to AmPermissionValue = {No change, Allow, Deny}.
		/// </summary>
		public static AmPermissionValue ConvertPermissionValue(AmEffectivePermissionValue value)
		{
			switch (value)
			{
				case AmEffectivePermissionValue.Allow:
					return AmPermissionValue.Allow;
				case AmEffectivePermissionValue.Deny:
					return AmPermissionValue.Deny;
				default:
					throw new Exception($"Unknown enum {value.GetType().Name}.{value}!");
			}
		}


		/// <summary>
		/// Converting of from AmPermissionValue = {No change, Allow, Deny} to AmEffectivePermissionValue = {Allow, Deny}.
		/// </summary>
		public static AmEffectivePermissionValue ConvertPermissionValue(AmPermissionValue value)
		{
			// NoChange, or any other value, throws here. Callers must filter it out first, as the
			// dictionary overload below does.
			switch (value)
			{
				case AmPermissionValue.Allow:
					return AmEffectivePermissionValue.Allow;
				case AmPermissionValue.Deny:
					return AmEffectivePermissionValue.Deny;
				default:
					throw new Exception($"Unknown enum {value.GetType().Name}.{value}!");
			}
		}

		/// <summary>
		/// Converting of dictionary with keys contains permission identificators and values AmEffectivePermissionValue = {Allow, Deny} to new dictionary
		/// with values type AmPermissionValue = {No change, Allow, Deny}.
		/// </summary>
		public static Dictionary<string, AmPermissionValue> ConvertPermissionValueDictionary(Dictionary<string, AmEffectivePermissionValue> value)
		{
			// A null input gives null rather than an empty dictionary. A duplicate key cannot
			// occur because the source is itself a dictionary.
			if (value == null)
			{
				return null;
			}
			else
			{
				return value.ToDictionary(k => k.Key, v => ConvertPermissionValue(v.Value));
			}
		}

		/// <summary>
		/// Converting of dictionary with keys contains permission identificators and values AmPermissionValue = {No change, Allow, Deny} to new dictionary
		/// with values type AmEffectivePermissionValue = {Allow, Deny}. AmPermissionValue = {No change} will be ignored. If ignored value is already
		/// stored in DS3 within alreadyStoredRights dictionary defined by parameter then will be stored. I not the value will be removed.
		/// </summary>
		public static Dictionary<string, AmEffectivePermissionValue> ConvertPermissionValueDictionary(Dictionary<string, AmPermissionValue> newRights,
			Dictionary<string, AmEffectivePermissionValue> alreadyStoredRights = null)
		{
			var result = new Dictionary<string, AmEffectivePermissionValue>();

			// Throws if newRights is null, unlike the other overload.
			foreach (var entry in newRights)
			{
				if (entry.Value == AmPermissionValue.Allow || entry.Value == AmPermissionValue.Deny)
				{
					result.Add(entry.Key, ConvertPermissionValue(entry.Value));
				}
				else
				{
					// NoChange keeps the previously stored value when one exists. With no stored
					// value, or no alreadyStoredRights, the key is left out of the result, which
					// means it is removed. Example: new {a:NoChange, b:Deny} with stored {a:Allow}
					// gives {a:Allow, b:Deny}.
					if (alreadyStoredRights != null && entry.Value == AmPermissionValue.NoChange)
					{
						if (alreadyStoredRights.TryGetValue(entry.Key, out AmEffectivePermissionValue previousValue))
						{
							result.Add(entry.Key, previousValue);
						}
					}
				}
			}

			return result;
		}
	}
}
