/*
 * One exported HMI page, identified by its page Guid and title, with the names of the users
 * allowed to read it. HmiWebConfig fills Access after resolving the page's user group.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport
{
	[DataContract]
	public class Schema
	{
		public Schema()
		{
			Access = new List<string>();
		}

		[DataMember(Name = "id", Order = 0)]
		public Guid Id { get; set; }
		[DataMember(Name = "title", Order = 1)]
		public string Title { get; set; }

		[DataMember(Name = "access", Order = 2, EmitDefaultValue = false)]
		public List<string> Access { get; set; }
	}
}
