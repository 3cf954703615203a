/*
 * Control subtype named "fvePlugin" that adds no fields; its ReadFrom and WriteTo only call the
 * base, so it stores exactly what Control stores.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("56f002e9-3bd1-49f0-8c96-22e92f129d96")]
	public class FVEPlugin : Control
	{
		public FVEPlugin()
		{
		}

		public override string DefaultName
		{
			get
			{
				return "fvePlugin";
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
		}
	}
}
