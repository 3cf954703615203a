using System.Text.Json.Serialization;

namespace RALROVO.Service.Shared.Rest.V3
{
	/// <summary>
	/// Describes what data the request wants: limits, filters, selection, ordering, version,
	/// language and mode.
	/// </summary>
	public class RequestDataSpecification
	{
		public RequestLimits Limits { get; set; }

		public RequestFilters Filters { get; set; }

		public RequestSelect Select { get; set; }

		public RequestOrder Order { get; set; }

		public string DataVersion { get; set; }

		public string Language { get; set; }

		public RequestMode Mode { get; set; }

		/// <summary>
		/// RALROVO-2599 Signifant only for internal calls from IdentityServer.
		/// When Administration fills data connected to itself (with authorization, etc.) we dont want get related data filtered by selected system.
		/// </summary>
		public bool AdministrationMode { get; set; }

		public class RequestLimits
		{
			/// <summary>
			/// Count is a plain int, so an absent limit reads as 0.
			/// </summary>
			public int Count { get; set; }
		}
	}
}
