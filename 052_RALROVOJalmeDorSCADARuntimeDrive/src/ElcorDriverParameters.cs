/*
 * Holds the Elcor driver settings: whether archives are read, a start hour, a response timeout and
 * an RTS flag. XML loading and saving go through LegacyXmlSerialization with a fresh ElcorDriver
 * and this object, and ReadFrom and WriteTo wrap those XML methods for the persistence readers and
 * writers.
 */
using System.Xml.XPath;
using System.Xml.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94
{
	public class ElcorDriverParameters : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new ElcorDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new ElcorDriver(), this, writer);
		public string DefaultName => "elcorDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private bool m_ReadArchive;
		private int m_StartHour;

		private ushort m_ResponseTimeout;
		private bool m_EnableRTS;
	
		public bool ReadArchive
		{
			get{return m_ReadArchive;}
			set{m_ReadArchive = value;}
		}
		public int StartHour
		{
			get{return m_StartHour;}
			set{m_StartHour = value;}
		}
		public ushort ResponseTimeout
		{
			get{return m_ResponseTimeout;}
			set{m_ResponseTimeout = value;}
		}
		public bool EnableRTS
		{
			get{return m_EnableRTS;}
			set{m_EnableRTS = value;}
		}
		/// <summary>
		/// Defaults are a timeout of 500, with no unit given here, RTS enabled, start hour 0 and
		/// archive reading off.
		/// </summary>
		public ElcorDriverParameters()
		{
			m_ResponseTimeout = 500;
			m_EnableRTS = true;
			m_StartHour = 0;
			m_ReadArchive = false;
		}
	} // End of class ElcorDriverParameters
} // End of namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94
