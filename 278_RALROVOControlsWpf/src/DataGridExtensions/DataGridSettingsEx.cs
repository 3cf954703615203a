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

		/// <summary>
		/// The columns' settings that have a stored position, in that order.
		/// </summary>
		public DataGridColumnSettingsEx[] GetColumnSettings()
		{
			return (from s in m_ColumnSettings.Values where s.Position != null orderby s.Position.Value select s).ToArray();
		}

		/// <summary>
		/// Stores the given order: the given settings take positions 0, 1, …; settings with a
		/// stored position that are not given follow in their old order.
		/// </summary>
		public void UpdateColumnPositions(IEnumerable<DataGridColumnSettingsEx> positions)
		{
			var order = positions.ToList();
			order.AddRange(GetColumnSettings().Except(order));
			for (int i = 0; i < order.Count; i++)
				order[i].Position = i;
		}

		/// <summary>
		/// Creates the settings of a column from its current values, keeps them under the key and
		/// inserts them into the stored order at the index (at the end when the index is outside it).
		/// </summary>
		public DataGridColumnSettingsEx CreateColumnSettings(string key, DataGridColumn column, int index)
		{
			var settingsEx = m_ColumnSettings[key] = new DataGridColumnSettingsEx(column, key);
			var order = GetColumnSettings().ToList();
			order.Insert(index >= 0 && index <= order.Count ? index : order.Count, settingsEx);
			UpdateColumnPositions(order);
			return settingsEx;
		}

		/// <summary>
		/// Orders the settings by the stored order: those in it come first, in that order, and
		/// the others keep their given order at the end.
		/// </summary>
		public static DataGridColumnSettingsEx[] ApplySort(IEnumerable<DataGridColumnSettingsEx> settings, DataGridColumnSettingsEx[] order)
		{
			var settingsList = settings.ToList();
			return settingsList.Where(s => Array.IndexOf(order, s) >= 0).OrderBy(s => Array.IndexOf(order, s))
				.Concat(settingsList.Where(s => Array.IndexOf(order, s) < 0)).ToArray();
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
