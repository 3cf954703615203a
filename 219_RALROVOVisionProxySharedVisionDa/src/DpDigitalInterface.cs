/*
 * Digital data point interface holding a value and a preprocess mask. Both are read-only outside
 * deserialization and are 0 by default and when absent.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("B6C92F47-4D67-4708-BE56-C119CF9640A3")]
	public class DpDigitalInterface : DpInterface
	{
		private uint m_Value;
		private uint m_PreprocessMask;
		public uint Value => m_Value;

		public uint PreprocessMask => m_PreprocessMask;

		public DpDigitalInterface()
		{
			m_Value = 0u;
			m_PreprocessMask = 0u;
		}
		/// <summary>
		/// The mask is read before the value, and WriteTo writes them in the same order after the
		/// base data.
		/// </summary>
		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			m_PreprocessMask = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "preprocessMask", 0u);
			m_Value = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "value", 0u);
		}
		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "preprocessMask", m_PreprocessMask);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "value", m_Value);
		}
	}
}
