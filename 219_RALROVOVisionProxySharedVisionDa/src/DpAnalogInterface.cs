/*
 * Analog data point interface carrying a unit, a number of decimals and the current value, all
 * read-only outside deserialization.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("299A4D10-DD96-4ada-89DD-FF10C9E47EC8")]
	public class DpAnalogInterface : DpInterface
	{
		private string m_Unit;
		private int m_Decimals;
		private double m_Value;
		public string Unit => m_Unit;

		public int Decimals => m_Decimals;

		public double Value => m_Value;

		/// <summary>
		/// These defaults match the fallbacks in ReadFrom, so a missing attribute leaves the same
		/// value a fresh instance has: °C, 1 decimal and 0.0.
		/// </summary>
		public DpAnalogInterface()
		{
			m_Unit = "°C";
			m_Decimals = 1;
			m_Value = 0.0;
		}
		/// <summary>
		/// The base class's data is read first, then these three attributes; WriteTo keeps the same
		/// order.
		/// </summary>
		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			m_Unit = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "unit", "°C");
			m_Decimals = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "decimals", 1);
			m_Value = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "value", 0.0);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "unit", m_Unit);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "decimals", m_Decimals);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "value", m_Value);
		}
	}
}
