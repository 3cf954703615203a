/*
 * A sort specification as an ordered list of property entries, each with a direction and a text
 * ignore-case setting.
 */
using System.Collections.Generic;

namespace RALROVO.Service.Shared.Rest.V3
{
	public class RequestOrder : List<RequestOrderPropertyV3>
	{
		public RequestOrder()
		{
		}
	}

	public class RequestOrderPropertyV3
	{
		public string Property { get; set; }

		public RequestOrderDirection Direction { get; set; }

		public string IgnoreCase { get; set; }
	}
}
