/*
 * Digital mask data point interface holding a value, an AndMask and a DontCareMask grouped in
 * ProcessMask, and an associated string. All are serialized as attributes, with 0 or an empty
 * string as the fallback.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("B54B66D0-D030-44f4-B88B-9D16EDCD461D")]
	public class DpDigMaskInterface : DpInterface
	{
		/// <summary>
		/// A mutable struct also used by DpDigitalButtonAction. Because Mask returns a copy,
		/// changing one mask through the property means assigning a whole new ProcessMask.
		/// </summary>
		public struct ProcessMask
		{
			public uint AndMask;
			public uint DontCareMask;
		}

		private uint m_Value;
		private ProcessMask m_Mask;
		private string m_AppropriateString;
		public uint Value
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

		public ProcessMask Mask
		{
			get
			{
				return m_Mask;
			}
			set
			{
				m_Mask = value;
			}
		}

		public string AppropriateString
		{
			get
			{
				return m_AppropriateString;
			}
			set
			{
				m_AppropriateString = value;
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			m_Value = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "value", 0u);
			// The two masks are written straight into the members of the field's struct, which
			// works on the field but not through the Mask property.
			m_Mask.AndMask = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "andMask", 0u);
			m_Mask.DontCareMask = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "dontCareMask", 0u);
			m_AppropriateString = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "appropriateString", "");
		}
		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "value", m_Value);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "andMask", m_Mask.AndMask);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "dontCareMask", m_Mask.DontCareMask);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "appropriateString", m_AppropriateString);
		}
	}
}
