using System;

namespace RALROVO.ApplicationModel.View
{
	public partial class ResourceColumnDataGridRules
	{
		/// <summary>The text of a cell for its row (CellStringFormat.GetCellStringFormat reads it; null: none set).</summary>
		public Func<object, string> CellStringFormat;
	}
}
