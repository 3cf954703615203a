/*
 * Abstract base for paged requests: an optional project filter, a window given by Offset and
 * Count, and an optional server state string. ReadFrom and WriteTo first hand credentials and
 * culture to RequestBase, then handle these fields in the request namespace, and SimpleValidate
 * adds paging checks after the base ones. Copy gives derived types a clone that does not share the
 * ProjectIds array with the source.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "offsetAndCountRequest")]
	public abstract class OffsetAndCountRequest : RequestBase
	{
		[DataMember(Name = "projIds")]
		public Guid[] ProjectIds;

		[DataMember(Name = "offset")]
		public int Offset;

		[DataMember(Name = "count")]
		public int Count;

		[DataMember(Name = "serverState")]
		public string ServerState;

		public override string DefaultName
		{
			get
			{
				return "ofsAndCountReq";
			}
		}

		public override void SimpleValidate(string path, SimpleValidator validator)
		{
			base.SimpleValidate(path, validator);
			// Count also reads as 0 when absent, so a request with no count attribute fails here.
			if (Count <= 0)
			{
				validator.Add("Count must be greater than zero.");
			}
			if (Offset < 0)
			{
				validator.Add("Offset cannot be negative.");
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			// An absent id list leaves ProjectIds null, meaning no project filter; an empty one, told
			// by its element, gives an empty array, meaning none.
			ProjectIds = null;
			System.Collections.Generic.IList<Guid> list = reader.ReadListOfValues<Guid>("http://dev.jalmedor.eu/scada/request", "projIds", "projId");
			if (list != null && (list.Count > 0 || reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/request", "projIds", null) != null))
			{
				ProjectIds = list.ToArray();
			}
			Offset = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/request", "offset", 0);
			Count = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/request", "count", 0);
			ServerState = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/request", "serverState", (string)null);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			// A null ProjectIds writes no list at all, which ReadFrom turns back into null.
			if (ProjectIds != null)
			{
				writer.WriteListOfValues("http://dev.jalmedor.eu/scada/request", "projIds", "projId", ProjectIds);
			}
			// 0 is passed as the default for both paging values, the same fallback ReadFrom uses.
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/request", "offset", Offset, 0);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/request", "count", Count, 0);
			if (ServerState != null)
			{
				writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/request", "serverState", ServerState);
			}
		}

		protected T Copy<T>() where T : OffsetAndCountRequest
		{
			// MemberwiseClone copies every field as it stands; only ProjectIds is then replaced by
			// a new array, so editing the clone's ids leaves this request's ids untouched.
			T val = (T)MemberwiseClone();
			if (ProjectIds != null)
			{
				val.ProjectIds = ProjectIds.Select((Guid projId) => projId).ToArray();
			}
			return val;
		}
	}
}
