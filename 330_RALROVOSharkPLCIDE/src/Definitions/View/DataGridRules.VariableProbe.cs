/*
 * Registers the column rules for the variable probe grid: Module, TargetPlc, Namespace, Path and
 * Type. Each column filters with a contain filter and sorts on the same VariableProbeView string
 * property.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Document.Constants;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class DataGridRulesVariableProbe
    {
		#region [ Variable probes ]

		[ItemDefinition]
		[Definition(typeof(VariableProbeCollectionView))]
		private static IDefinitionChunk m_rules = new EnumeratedSimpleDataGridRulesGenerator() { Rules = (target) => new SimpleDataGridColumnRules[]
		{
				new ResourceColumnDataGridRules("VariableProbe_Module")
				{
				    // Priorities drop by one per column, from Module at 1000 to Type at 996.
				    // ComparisonKey matches the resource name in each column.
				    Priority = 1000,
					ComparisonKey = "VariableProbe_Module",
					Filter = ContainFilter.Create<string>(x => (((VariableProbeView)x).Module, true)),
					Sort = Sort.Create<VariableProbeView, string>(x => x.Module),
				},
				new ResourceColumnDataGridRules("VariableProbe_TargetPlc")
				{
				    Priority = 999,
					ComparisonKey = "VariableProbe_TargetPlc",
					Filter = ContainFilter.Create<string>(x => (((VariableProbeView)x).TargetPlc, true)),
					Sort = Sort.Create<VariableProbeView, string>(x => x.TargetPlc),
				},
				new ResourceColumnDataGridRules("VariableProbe_Namespace")
				{
				    Priority = 998,
					ComparisonKey = "VariableProbe_Namespace",
					Filter = ContainFilter.Create<string>(x => (((VariableProbeView)x).Namespace, true)),
					Sort = Sort.Create<VariableProbeView, string>(x => x.Namespace),
				},
				new ResourceColumnDataGridRules("VariableProbe_Path")
				{
				    Priority = 997,
					ComparisonKey = "VariableProbe_Path",
					Filter = ContainFilter.Create<string>(x => (((VariableProbeView)x).Path, true)),
					Sort = Sort.Create<VariableProbeView, string>(x => x.Path),
				},
				new ResourceColumnDataGridRules("VariableProbe_Type")
				{
				    Priority = 996,
					ComparisonKey = "VariableProbe_Type",
					Filter = ContainFilter.Create<string>(x => (((VariableProbeView)x).Type, true)),
					Sort = Sort.Create<VariableProbeView, string>(x => x.Type),
				},
		}};
		#endregion
    }
}
