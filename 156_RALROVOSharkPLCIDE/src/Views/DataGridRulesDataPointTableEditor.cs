/*
 * Defines the grid columns of the data point table editor: a name column, plus two columns that
 * show a data point's variable name and target PLC name, each with a contain filter and a sort.
 */
using System;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Data.Dynamitey.Dynamic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.PropertyBinding;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Services;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Infrastructure.Services;

namespace RALROVO.SharkPLC.IDE.Views
{
	internal static class DataGridRulesDataPointTableEditor
	{
		/// <summary>
		/// Attached through its attributes to the DataPointTableEditor definition. Rules is a
		/// function of the target and builds a new column array on every call.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(DataPointTableEditor))]
		private static IDefinitionChunk m_DataGridRulesGeneratorDataPointTableEditor = new EnumeratedSimpleDataGridRulesGenerator()
			{
				Rules = target => new[]
					{
						new ResourceColumnDataGridRules("DataPointTableEditor_Name")
							{
								// Priorities descend 1000, 999, 998 in declaration order. Each
								// filter and sort selector returns a value paired with a flag that
								// says whether the row defines it. The name column takes that flag
								// from NameProperty.IsDefinedFor, while rows that are not
								// DataPointView report (null, false) for the variable and PLC
								// columns.
								Priority = 1000,
								ComparisonKey = "DataPointTableEditor_Name",
								Filter = ContainFilter.Create<String>(x => (ItemProperties.NameProperty.Get(x), ItemProperties.NameProperty.IsDefinedFor(x))),
								Sort = Sort.Create<String>(ItemProperties.NameProperty)
							},

						new ResourceColumnDataGridRules("DataPointTableEditor_Variable")
							{
								Priority = 999,
								ComparisonKey = "DataPointTableEditor_Variable",
								Filter = ContainFilter.Create<String>(itemView => itemView is DataPointView ? ((itemView as DataPointView).VariableName, true) : ((String)null, false)),
								Sort = Sort.Create<String>(itemView => itemView is DataPointView ? new Tuple<String, Boolean>((itemView as DataPointView).VariableName, true) : new Tuple<String, Boolean>(null, false))
							},

						new ResourceColumnDataGridRules("DataPointTableEditor_PLC")
							{
								Priority = 998,
								ComparisonKey = "DataPointTableEditor_PLC",
								Filter = ContainFilter.Create<String>(itemView => itemView is DataPointView ? ((itemView as DataPointView).TargetPlcName, true) : ((String)null, false)),
								Sort = Sort.Create<String>(itemView => itemView is DataPointView ? new Tuple<String, Boolean>((itemView as DataPointView).TargetPlcName, true) : new Tuple<String, Boolean>(null, false))
							}
					}
			};
	}
}
