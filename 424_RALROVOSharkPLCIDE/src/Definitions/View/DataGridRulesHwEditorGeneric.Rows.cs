using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	// Written from the callers (the generic parameter columns, the Modbus group columns): the hardware
	// editor's rows are its items; a data point row is the data point, and a row's group is found as the group
	// columns' own view (GroupPropertyValueView.Group) finds it.
	public static partial class DataGridRulesHwEditorGeneric
	{
		public static Item GetDataPoint(object rowModel)
		{
			return rowModel is Item item && item.IsItem("datapoint") ? item : null;
		}

		internal static Item GetGroup(object rowModel)
		{
			if (!(rowModel is Item item))
				return null;
			if (item.IsItem("group"))
				return item;
			if (item.IsItem("datapoint"))
			{
				Item group = item.Get(DataPointProperties.GroupReferenceProperty).Target as Item;
				string groupName = item.Get(DataPointProperties.GroupProperty);
				if (group != null && group.GetName().Equals(groupName, StringComparison.InvariantCultureIgnoreCase))
					return group;
			}
			return null;
		}
	}
}
