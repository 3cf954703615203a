/*
 * Write element type whose constructor and both serialization methods throw, so no instance can be
 * created, loaded or saved, in line with the driver refusing writes.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	[SerializationGuid("8A323D3B-A786-4ACC-99F6-070EF2A8DC11")]
	public class CymerexDbWriteElement : WriteElement
	{
		public CymerexDbWriteElement()
		{
			throw new InvalidOperationException("Cymerex DB does not support writing");
		}

		public override void ReadFrom(IReader reader)
		{
			throw new InvalidOperationException("Cymerex DB does not support writing");
		}

		public override void WriteTo(IWriter writer)
		{
			throw new InvalidOperationException("Cymerex DB does not support writing");
		}
	}
}
