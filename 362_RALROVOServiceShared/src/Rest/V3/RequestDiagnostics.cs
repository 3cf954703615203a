namespace RALROVO.Service.Shared.Rest.V3
{
	/// <summary>
	/// Client identification used for diagnostics; neither field is checked in this type.
	/// </summary>
	public class RequestDiagnostics
	{
		/// <summary>
		/// Human identifiable type of API client (e.g., .NET, Java, JavaScript).
		/// Should be possibly machine parsable.
		/// 
		/// -------------------------------------------
		/// Good calls:
		/// .NET Framework 4.7.2
		/// .NET Core 3.1
		/// Java 13
		/// Python 3.8
		/// JavaScript ES6 node v.12
		/// Mozilla FX 77
		/// -------------------------------------------
		/// Wrong calls:
		/// RALROVO dotnet client
		/// RALROVO java client
		/// RALROVO ds client python
		/// RALROVO client javascript
		/// </summary>
		public string ClientType { get; set; }

		/// <summary>
		/// ID of RAP client.
		/// </summary>
		public string ClientId { get; set; }
	}
}
