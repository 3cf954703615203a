/*
 * Holds the COSEM driver's passwords, keyed by meter address. XML load and save are passed to
 * LegacyXmlSerialization together with a new CosemUpdateDriver, whose LoadFromXML and SaveToXML
 * handle the password elements. ReadFrom and WriteTo wrap those XML methods for the persistence
 * framework.
 */
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056
{
	public class CosemDriverParams : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new CosemUpdateDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new CosemUpdateDriver(), this, writer);
		public string DefaultName => "cosemDriverParams";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private Dictionary<int,string> m_Passwords = new Dictionary<int, string>();

		/// <summary>
		/// Maps a meter destination address to its password. CosemUpdateDriver looks up an address
		/// here only after a read times out, and uses the password to reopen that meter's
		/// association before it retries.
		/// </summary>
		public Dictionary<int, string> Passwords
		{
			get { return m_Passwords; }
		}


		public CosemDriverParams()
		{
			m_Passwords.Clear();
		}
	}
}
