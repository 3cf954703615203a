/*
 * Holds the Landis driver's settings: a list of ADR files, their text encoding (Windows-1250
 * unless set), a quick-update flag, and a regulator type that defaults to Rwp80_v1. XML load and
 * save are handed to LegacyXmlSerialization together with a new LandisDriver instance. ReadFrom
 * and WriteTo send the persistence reader and writer through those same two XML methods.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Collections;
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Landis
{
	public class LandisDriverParameters : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new LandisDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new LandisDriver(), this, writer);
		public string DefaultName => "landisDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private string m_AdrEncoding = "Windows-1250";


		/// <summary>
		/// Each constructor creates this list, so AdrFiles is not null after construction. The
		/// property returns the list itself, so callers add and remove files on it directly.
		/// </summary>
		private ArrayList m_AdrFiles = null;
		public ArrayList AdrFiles
		{
			get
			{
				return m_AdrFiles;
			}
		}

		public string AdrEncoding
		{
			get
			{
				return m_AdrEncoding;
			}
			set
			{
				m_AdrEncoding = value;
			}
		}

		private bool m_QuickUpdate = false;
		public bool QuickUpdate
		{
			get
			{
				return m_QuickUpdate;
			}
			set
			{
				m_QuickUpdate = value;
			}
		}

		private RegulatorType m_RegulatorType = RegulatorType.Rwp80_v1;
		public RegulatorType RegulatorType
		{
			get
			{
				return m_RegulatorType;
			}
			set
			{
				m_RegulatorType = value;
			}
		}

		#region Constructors

		public LandisDriverParameters()
		{
			m_AdrFiles = new System.Collections.ArrayList();
		}
		/// <summary>
		/// Fills a fresh list with the source's AdrFiles entries one at a time, so the two lists
		/// are separate but share the element objects. Encoding, QuickUpdate and RegulatorType keep
		/// their field defaults.
		/// </summary>
		public LandisDriverParameters(LandisDriverParameters landisParams)
		{
			if (m_AdrFiles == null)
			{
				m_AdrFiles = new System.Collections.ArrayList();
			}
			m_AdrFiles.Clear();
			for (int i = 0; i < landisParams.AdrFiles.Count; i++)
			{
				m_AdrFiles.Add(landisParams.AdrFiles[i]);
			}
		}

		#endregion Constructors

	}

}
