/*
 * Abstract core for digital data points that adds a GraphVisuals object. It is read and written as
 * a concrete DpCoreGraphVisuals under graphVisuals, after the base data; the input and output
 * cores only set their class.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	public abstract class DpDigitalCore : DPCore
	{
		public DpCoreGraphVisuals GraphVisuals;
		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			GraphVisuals = reader.ReadObject<DpCoreGraphVisuals>("http://dev.vendor.example/vision-proxy", "graphVisuals");
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteObject("http://dev.vendor.example/vision-proxy", "graphVisuals", GraphVisuals);
		}
	}
}
