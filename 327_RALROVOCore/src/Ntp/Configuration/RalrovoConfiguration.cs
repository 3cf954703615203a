/*
 * Models administration credentials read from a JSON configuration file; each JSON property name
 * is the same as its C# property name.
 */
using System.Text.Json.Serialization;

namespace RALROVO.Core.Ntp.Configuration
{
	public class CfgFileCredentitials
	{
		[JsonPropertyName(nameof(UserName))]
		public string UserName { get; set; }

		[JsonPropertyName(nameof(Password))]
		public string Password { get; set; }
	}
  
	public class CfgFileAdministration
  {
		[JsonPropertyName(nameof(Credentials))]
		public CfgFileCredentitials Credentials { get; set; }
  }
}
