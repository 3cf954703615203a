/*
 * Control subtype named "edInfoTable" that adds no fields; its ReadFrom and WriteTo only call the
 * base, so it stores exactly what Control stores.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("eeb65839-4d59-4324-96e1-5c1ce0f295ad")]
	public class EDInfoTable : Control
	{
		public EDInfoTable()
		{
		}

		public override string DefaultName
		{
			get
			{
				return "edInfoTable";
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
