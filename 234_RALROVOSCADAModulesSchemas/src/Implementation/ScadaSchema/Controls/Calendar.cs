/*
 * Calendar control type with no state of its own: both serialization overrides only call the
 * Control versions, so it stores exactly what Control stores.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("b57c1d76-30ed-4979-99f8-785bcc8e31c1")]
	public class Calendar : Control
	{
		public Calendar()
		{
		}

		public override string DefaultName
		{
			get
			{
				return "calendar";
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
