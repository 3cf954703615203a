/*
 * Control subtype with default name "webCam" and no fields; its ReadFrom and WriteTo just call
 * Control's, so it stores only base data.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("0756006b-5d88-439f-94bd-4b803194ac99")]
	public class WebCam : Control
	{
		public WebCam()
		{
		}

		public override string DefaultName
		{
			get
			{
				return "webCam";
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
