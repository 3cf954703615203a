/*
 * Holds two integer settings serialized as attributes whose names differ from the property names:
 * MinChangeRate is stored as minChangeInterval and HystInterface as hystInterfaceNumber.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("5231EFF0-712B-40EA-A5C3-1C908970CCF3")]
	public class DpHystHistProperties : IRalrovoSerializable
	{
		private int m_MinChangeRate;
		private int m_HystInterface;
		public int MinChangeRate
		{
			get
			{
				return m_MinChangeRate;
			}
			set
			{
				m_MinChangeRate = value;
			}
		}

		public int HystInterface
		{
			get
			{
				return m_HystInterface;
			}
			set
			{
				m_HystInterface = value;
			}
		}

		public string DefaultName => "dpHystHistProperties";
		public void ReadFrom(IReader reader)
		{
			// HystInterface falls back to -1 and MinChangeRate to 0 when the attribute is absent.
			m_HystInterface = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "hystInterfaceNumber", -1);
			m_MinChangeRate = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "minChangeInterval", 0);
		}

		public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void WriteTo(IWriter writer)
		{
			// The fourth argument repeats the fallback that ReadFrom uses for each attribute, so
			// changing a default means changing it in both methods.
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "minChangeInterval", m_MinChangeRate, 0);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "hystInterfaceNumber", m_HystInterface, -1);
		}
	}
}
