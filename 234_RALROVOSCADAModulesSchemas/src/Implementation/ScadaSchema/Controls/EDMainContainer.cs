/*
 * Control subtype named "edMainContainer" that adds no fields; its ReadFrom and WriteTo only call
 * the base, so it stores exactly what Control stores.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("7d795895-502f-4fab-9cea-6db74729a75c")]
	public class EDMainContainer : Control
	{
		public EDMainContainer()
		{
		}

		public override string DefaultName
		{
			get
			{
				return "edMainContainer";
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
