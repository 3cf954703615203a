/*
 * Button data point interface holding a title, three repetition counts stored as bytes, and an
 * optional button action held as a polymorphic DpButtonAction. ReadFrom and WriteTo handle the
 * base class's data first, then the same attributes in the same order, with the action last.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("6AE044CB-E9D4-4cb7-A0C4-8A7A2B7C65B3")]
	public class DpButtonInterface : DpInterface
	{
		private string m_Title;
		private DpButtonAction m_ButtonAction;
		private byte m_RepsLocal;
		private byte m_RepsRemote;
		private byte m_RepsWriteAgain;
		public string Title
		{
			get
			{
				return m_Title;
			}
			set
			{
				m_Title = value;
			}
		}

		public DpButtonAction ButtonAction
		{
			get
			{
				return m_ButtonAction;
			}
			set
			{
				m_ButtonAction = value;
			}
		}

		public byte RepsLocal
		{
			get
			{
				return m_RepsLocal;
			}
			set
			{
				m_RepsLocal = value;
			}
		}

		public byte RepsRemote
		{
			get
			{
				return m_RepsRemote;
			}
			set
			{
				m_RepsRemote = value;
			}
		}

		public byte RepsWriteAgain
		{
			get
			{
				return m_RepsWriteAgain;
			}
			set
			{
				m_RepsWriteAgain = value;
			}
		}

		/// <summary>
		/// Only the title needs setting here. The byte counts start at 0 and ButtonAction at null,
		/// which matches the fallbacks in ReadFrom.
		/// </summary>
		public DpButtonInterface()
		{
			m_Title = "";
		}
		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			m_Title = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "title", "");
			m_RepsLocal = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "repsLocal", (byte)0);
			m_RepsRemote = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "repsRemote", (byte)0);
			m_RepsWriteAgain = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "repsWriteAgain", (byte)0);
			// Read as an abstract object so that any DpButtonAction subclass, such as a digital,
			// increment or init action, can be restored. The as-cast yields null if the object
			// read is not a DpButtonAction.
			m_ButtonAction = (reader.ReadAbstractObject("http://dev.vendor.example/vision-proxy", "buttonAction") as DpButtonAction);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "title", m_Title);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "repsLocal", m_RepsLocal);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "repsRemote", m_RepsRemote);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "repsWriteAgain", m_RepsWriteAgain);
			// A null action writes no buttonAction element.
			if (m_ButtonAction != null)
			{
				writer.WriteAbstractObject("http://dev.vendor.example/vision-proxy", "buttonAction", m_ButtonAction);
			}
		}
	}
}
