using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf.DataGridExtensions
{
	/// <summary>
	/// This identifier is reported as TypeId, so it has to stay the same for stored settings to be
	/// matched to this type.
	/// </summary>
	[SerializationGuid("952962E1-6D5F-4450-A3BC-D5A3616DDB8B")]
	public class DataGridSettingsEx : IRalrovoSerializable
	{
		#region Constants XML

		private const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-ide-2";

		public const string XML_ATTRIBUTE_key = "key";
		public const string XML_LIST_dataGridColumns = "dataGridColumns";

		#endregion

		#region Variables

		private string m_Key;
		private Dictionary<string, DataGridColumnSettingsEx> m_ColumnSettings;

		#endregion

		#region Properties

		public string Key 
		{
			get { return m_Key; }
			set { m_Key = value; }
		}

		#endregion

		#region constructors
		public DataGridSettingsEx()
		{
			m_ColumnSettings = new Dictionary<string, DataGridColumnSettingsEx>();
		}

		public DataGridSettingsEx(string key)
			: this()
		{
			Key = key;
		}
		#endregion

		#region methods
		/// <summary>
		/// Returns null for an unknown key unless a default column is given; in that case new
		/// settings are built from that column and kept under the key.
		/// </summary>
		public DataGridColumnSettingsEx GetColumnSettings(string key, DataGridColumn defaultValueSource = null)
		{
			DataGridColumnSettingsEx settingsEx;
			if (!m_ColumnSettings.TryGetValue(key, out settingsEx)
				&& defaultValueSource != null)
			{
				m_ColumnSettings[key] = settingsEx = new DataGridColumnSettingsEx(defaultValueSource, key);
			}
			return settingsEx;
		}
		#endregion

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return GetType().Name; }
		}

		public void ReadFrom(IReader reader)
		{
			Key = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_key, null);
			var columnSettings = reader.ReadListOfObjects<DataGridColumnSettingsEx>(XML_NAMESPACE, XML_LIST_dataGridColumns);
			// An empty or missing list keeps the dictionary already held instead of clearing it.
			if (columnSettings != null && columnSettings.Count > 0)
			{
				// Entries without a key are dropped. Two entries with the same key make
				// ToDictionary throw.
				m_ColumnSettings = (from r in columnSettings where r.Key != null select r).ToDictionary(r => r.Key, r => r);
			}
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_key, Key);

			// With no column settings the list is not written at all, and reading that back leaves
			// the dictionary as it was.
			if (m_ColumnSettings != null && m_ColumnSettings.Count > 0)
			{
				writer.WriteListOfObjects<DataGridColumnSettingsEx>(XML_NAMESPACE,
					XML_LIST_dataGridColumns, m_ColumnSettings.Values);
			}
		}

		#endregion
	}
}
