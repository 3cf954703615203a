/*
 * Holds a data grid's filter flag and its per-column settings, and saves or restores them through
 * the IRalrovoSerializable reader and writer. The DataGrid constructor copies the current state
 * from a live grid. ReadFrom fills the same two properties from stored data, and WriteTo writes
 * them under the same namespace and names. TypeId and DefaultName identify the type and its node.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf.DataGridExtensions
{
	public class DataGridSettings : IRalrovoSerializable
	{
		#region Constants

		public static readonly Guid SerializationTypeGuid = new Guid("912B33FF-1B96-48de-9E38-77C27FC836B6");

		public const string XML_NAMESPACE = "http://dev.jalmedor.eu/SCADA";

		public const string XML_NODE_dataGridSettings = "dataGridSettings";
		public const string XML_ATTRIBUTE_filter = "filter";
		public const string XML_LIST_dataGridColumns = "dataGridColumns";

		#endregion

		#region Variables

		private bool m_Filter;
		private IList<DataGridColumnSettings> m_Columns;

		#endregion

		#region Properties

		public bool Filter
		{
			get { return m_Filter; }
			set { m_Filter = value; }
		}

		public IList<DataGridColumnSettings> Columns
		{
			get { return m_Columns; }
			set { m_Columns = value; }
		}

		#endregion

		#region constructors
		/// <summary>
		/// Leaves Columns null until the DataGrid constructor or ReadFrom sets it.
		/// </summary>
		public DataGridSettings()
		{
		}

		public DataGridSettings(DataGrid dataGrid) : this()
		{
			// The unboxing cast needs the attached property to hold a bool.
			Filter = (bool)dataGrid.GetValue(DataGridExtension.FilterProperty);

			Columns = new List<DataGridColumnSettings>();
			// Adds one settings entry per grid column, in the grid's current column order.
			foreach (var c in dataGrid.Columns)
				Columns.Add(new DataGridColumnSettings(c));
		}
		#endregion

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return XML_NODE_dataGridSettings; }
		}

		public void ReadFrom(IReader reader)
		{
			// False is passed as the default argument for the filter attribute.
			Filter = reader.ReadValueAsAttribute<bool>(XML_NAMESPACE, XML_ATTRIBUTE_filter, false);
			Columns = reader.ReadListOfObjects<DataGridColumnSettings>(XML_NAMESPACE, XML_LIST_dataGridColumns, "dataGridColumnSettings", null);
		}

		public Guid TypeId
		{
			get { return SerializationTypeGuid; }
		}

		public void WriteTo(IWriter writer)
		{
			// Uses the same namespace, attribute and list names that ReadFrom reads, so written
			// data can be read back.
			writer.WriteValueAsAttribute<bool>(XML_NAMESPACE, XML_ATTRIBUTE_filter, Filter);
			writer.WriteListOfObjects<DataGridColumnSettings>(XML_NAMESPACE, XML_LIST_dataGridColumns, Columns);
		}

		#endregion
	}
}
