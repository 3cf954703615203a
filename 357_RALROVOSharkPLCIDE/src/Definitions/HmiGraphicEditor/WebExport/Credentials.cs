/*
 * One login entry of the web configuration. It pairs a user name with the hash that HmiWebConfig
 * computes from that user's password and name.
 */
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport
{
	[DataContract]
	public class Credentials
	{
		/// <summary>
		/// unique name - id
		/// </summary>
		[DataMember(Name = "name", Order = 0)]
		public string Name { get; set; }

		/// <summary>
		/// md5 hash of the password text(name + password)
		/// </summary>
		[DataMember(Name = "pass", Order = 1)]
		public string Pass { get; set; }
	}
}
