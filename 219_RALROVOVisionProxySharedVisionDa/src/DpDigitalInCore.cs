/*
 * Core for digital input data points. It sets CC_RC_DIGITAL_IN (50) and inherits the graph visuals
 * serialization.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("A3505703-BD64-4c82-8E47-55834E8E20CE")]
	public class DpDigitalInCore : DpDigitalCore
	{
		public override CORE_CLASS CoreClass => CORE_CLASS.CC_RC_DIGITAL_IN;
	}
}
