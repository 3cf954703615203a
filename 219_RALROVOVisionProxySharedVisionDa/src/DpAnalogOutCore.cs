/*
 * Core for analog output data points. It only sets the core class to CC_RC_ANALOG_OUT (31) and
 * adds no serialized data.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("CAA77506-3D9B-4cfd-B148-44BAFF1D5952")]
	public class DpAnalogOutCore : DPCore
	{
		public override CORE_CLASS CoreClass => CORE_CLASS.CC_RC_ANALOG_OUT;
	}
}
