using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Collections;
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Landis
{
	public class LandisDriverParameters : IDriverParameters
	{
		/// <summary>
		/// Default text encoding name used for the address files.
		/// </summary>
		private string m_AdrEncoding = "Windows-1250";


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
		/// Only the address file list is copied; encoding, quick update and regulator type keep
		/// their field defaults. The list is copied item by item, so the new object owns its own
		/// list but shares the items.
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
