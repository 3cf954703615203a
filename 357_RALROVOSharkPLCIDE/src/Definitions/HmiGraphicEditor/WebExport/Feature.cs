/*
 * Grants named users visibility of one feature key in the web configuration. The constructor
 * starts with an empty access list, and HmiWebConfig adds a feature only when that list ends up
 * non-empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport
{
	[DataContract]
	public class Feature
	{
		/// <summary>
		/// unique name - id
		/// </summary>
		[DataMember(Name = "key", Order = 0)]
		public string Key { get; set; }

		/// <summary>
		/// array of user names - list of the users seeing the feature
		/// </summary>
		[DataMember(Name = "access", Order = 10, EmitDefaultValue = false)]
		public List<string> Access { get; set; }

		public Feature()
		{
			Access = new List<string>();
		}
	}
}
