/*
 * Write-only serializable response: WriteTo emits one fixed element with fixed text whatever the
 * instance holds, and ReadFrom throws NotSupportedException, so instances can be sent but never
 * read back.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[SerializationGuid("1FFC2702-E48F-45F2-BBA9-12D3D89CB68A")]
	public class GetHistPStepResponse : IRalrovoSerializable
	{
		public string DefaultName
		{
			get
			{
				return "histPStepResponse";
			}
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public void ReadFrom(IReader reader)
		{
			throw new NotSupportedException();
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/datapoints", "xxx", "nejaka hodnota");
		}
	}
}
