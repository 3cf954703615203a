/*
 * Button action that sets a digital value and reports itself as BA_SET_DIGITAL. It carries the
 * value, a time function duration byte, a ProcessMask of the same type DpDigMaskInterface uses,
 * and an AlrChk flag that is read-only outside deserialization.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("1B752D01-35AB-4547-A2E4-02F8729B4EDD")]
	public class DpDigitalButtonAction : DpButtonAction
	{
		private uint m_Value;
		private byte m_TimeFunctionDuration;
		private DpDigMaskInterface.ProcessMask m_Mask;
		private bool m_AlrChk;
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

		public byte TimeFunctionDuration
		{
			get
			{
				return m_TimeFunctionDuration;
			}
			set
			{
				m_TimeFunctionDuration = value;
			}
		}

		public DpDigMaskInterface.ProcessMask Mask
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

		/// <summary>
		/// Only ReadFrom can change this flag, and it falls back to false when the attribute is
		/// absent.
		/// </summary>
		public bool AlrChk => m_AlrChk;

		public override BUTTON_ACTION ButtonActionClass => BUTTON_ACTION.BA_SET_DIGITAL;

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			m_Value = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "value", 0u);
			// The attribute name is timeFuncDuration, which differs from the property name. Both
			// methods must keep that spelling, or the value falls back to 0 on read.
			m_TimeFunctionDuration = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "timeFuncDuration", (byte)0);
			m_Mask.AndMask = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "andMask", 0u);
			m_Mask.DontCareMask = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "dontCareMask", 0u);
			m_AlrChk = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "alrChk", false);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "value", m_Value);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "timeFuncDuration", m_TimeFunctionDuration);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "andMask", m_Mask.AndMask);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "dontCareMask", m_Mask.DontCareMask);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "alrChk", m_AlrChk);
		}
	}
}
