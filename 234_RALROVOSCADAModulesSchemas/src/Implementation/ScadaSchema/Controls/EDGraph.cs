/*
 * Control subtype named "edGraph" that adds no fields; its ReadFrom and WriteTo only call the
 * base, so its stored form is the Control one.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("47fcdf3d-8a96-425b-817c-e80ecd406904")]
	public class EDGraph : Control
	{
		public EDGraph()
		{
		}

		public override string DefaultName
		{
			get
			{
				return "edGraph";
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
