/*
 * Button action reported as BA_ANALOG_INIT. It carries one double value, serialized as an
 * attribute after the base class's data, which falls back to 0.0 when absent.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("0D2945D3-6D2B-4338-A1CA-DDCBF07183BF")]
	public class DpInitButtonAction : DpButtonAction
	{
		private double m_Value;
		public double Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}

		public override BUTTON_ACTION ButtonActionClass => BUTTON_ACTION.BA_ANALOG_INIT;

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			m_Value = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "value", 0.0);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "value", m_Value);
		}
	}
}
