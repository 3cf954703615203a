/*
 * Head core of a data point. It only reports CC_HEAD (2) and adds no serialized data.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("276B95A2-19D9-428a-B591-4FEE49AA90FB")]
	public class DpHeadCore : DPCore
	{
		public override CORE_CLASS CoreClass => CORE_CLASS.CC_HEAD;
	}
}
