/*
 * Defines three filter condition shapes, each naming a property and an operator. The first
 * compares the property with one value, optionally under a dictionary key. The other two compare
 * it with a set of values and differ only in their operator type.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Service.Shared.Rest.V3
{
	public class RequestConditionScalarWithScalarV3 : RequestConditionV3
	{
		public RequestConditionOperatorScalarWithScalarV3 Operator { get; set; }

		public string Property { get; set; }

		public Object Value { get; set; }

		/// <summary>Key of the value when Property names a dictionary.</summary>
		public string Key { get; set; }
	}

	public class RequestConditionScalarWithScalarsV3 : RequestConditionV3
	{
		public RequestConditionOperatorScalarWithScalarsV3 Operator { get; set; }

		public string Property { get; set; }

		public HashSet<Object> Values { get; set; }
	}

	public class RequestConditionScalarsWithScalarsV3 : RequestConditionV3
	{
		public RequestConditionOperatorScalarsWithScalarsV3 Operator { get; set; }

		public string Property { get; set; }

		public HashSet<Object> Values { get; set; }
	}
}
