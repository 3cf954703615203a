/*
 * Returns the lookup that GlobalContext.LookupManager gives for an IParentInfo's Parent, passing
 * true as the second argument.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.Core.Extensions
{
	public static class ParentInfoExtensions
	{
		public static LookupBase Lookup(this IParentInfo<object> info)
		{
			return GlobalContext.LookupManager.GetLookup(info.Parent, true);
		}
	}
}
