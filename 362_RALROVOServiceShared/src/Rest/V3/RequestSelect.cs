using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Service.Shared.Rest.V3
{
	public class RequestSelect
	{
		/// <summary>
		/// Select all/default/none properties
		/// </summary>
		public RequestSelectPropertySet InitialPropertySet { get; set; }
		/// <summary>
		/// Only properties specified in this set will be used. They will be added or removed from initial set.
		/// </summary>
		public List<string> IncludeProperties { get; set; }
		/// <summary>
		/// Properties specified in this set won't be used. 
		/// They will be added or removed to initial set. This cannot be mixed with IncludeProperties at the same time!
		/// </summary>
		public List<string> ExcludeProperties { get; set; }
	}

	/// <summary>
	/// Resolved form of RequestSelect: one operation plus one property list, so IncludeProperties
	/// and ExcludeProperties never both survive.
	/// </summary>
	public class DefaultRequestSelect
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultRequestSelect"/> class.
		/// </summary>
		/// <param name="requestSelect">
		/// <para>The request select.</para>
		/// <para>If the properties are specified, then that means the from default properties should be modified.
		/// that can be done by specifying the @include or/and @exclude properties in ODATA format $select
		/// (RequestSelect).</para>
		/// <para>@include without any @exclude tells that selected properties will
		/// override the default properties.</para>
		/// <para>but @include/@exclude must not be MIXED in one request.</para>
		/// </param>
		/// <exception cref="ApiExceptionV3"></exception>
		public DefaultRequestSelect(RequestSelect requestSelect)
		{
			// Rejects a request naming both include and exclude properties, since one Properties
			// list cannot hold both meanings.
			if (requestSelect != null && requestSelect.IncludeProperties?.Count > 0 && requestSelect != null && requestSelect.ExcludeProperties?.Count > 0)
				throw ApiExceptionV3.CreateInputErrorException(
					"Usage IncludeProperties and ExcludeProperties in the same time in request select is not supported.");


			// With no include list, Exclude is chosen; an exclude with no properties then means
			// every property is used.
			Operation = requestSelect != null && requestSelect.IncludeProperties?.Count > 0
				? DefaultRequestSelectOperation.Include
				: DefaultRequestSelectOperation.Exclude;

			// A null requestSelect passes the check above but throws NullReferenceException here,
			// so callers must pass an instance.
			MergeWithDefaultProperties = requestSelect.InitialPropertySet == RequestSelectPropertySet.DefaultProperties;

			Properties = Operation == DefaultRequestSelectOperation.Include
				? requestSelect.IncludeProperties
				: requestSelect.ExcludeProperties;


			// Including on top of all properties changes nothing, so this becomes exclude-nothing,
			// which selects everything.
			if (requestSelect.InitialPropertySet == RequestSelectPropertySet.AllProperties && Operation == DefaultRequestSelectOperation.Include)
			{
				Operation = DefaultRequestSelectOperation.Exclude;
				Properties = null;
			}
			else if (requestSelect.InitialPropertySet == RequestSelectPropertySet.NoProperties && Operation == DefaultRequestSelectOperation.Exclude)
			{
				Operation = DefaultRequestSelectOperation.Include;
				Properties = null;
			}
		}

		public DefaultRequestSelect()
		{
		}

		public bool? MergeWithDefaultProperties { get; set; }

		public DefaultRequestSelectOperation Operation { get; set; }

		public List<string> Properties { get; set; }

		/// <summary>
		/// Include: true only for listed names. Exclude: true only for unlisted names. A null list
		/// counts as empty, so Include with null is always false and Exclude with null always true.
		/// </summary>
		public bool IsPropertyUsed(string propertyName)
		{
			var propListContainsProperty = Properties?.Contains(propertyName) ?? false;
			var requestSelectIsIncludeOperation = Operation == DefaultRequestSelectOperation.Include;

			return requestSelectIsIncludeOperation && propListContainsProperty || !propListContainsProperty && !requestSelectIsIncludeOperation;
		}
	}
}
