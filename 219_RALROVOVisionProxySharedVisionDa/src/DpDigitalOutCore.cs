/*
 * Core for digital output data points. It sets CC_RC_DIGITAL_OUT (51) and inherits the graph
 * visuals serialization.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("3B03F42D-E159-4f28-9E2E-FE51A43FB111")]
	public class DpDigitalOutCore : DpDigitalCore
	{
		public override CORE_CLASS CoreClass => CORE_CLASS.CC_RC_DIGITAL_OUT;
	}
}
