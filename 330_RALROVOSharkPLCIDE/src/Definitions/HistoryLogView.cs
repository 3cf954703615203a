/*
 * Declares the data-grid column rules for history log documents. It adds one fixed timestamp
 * column and one value column for each probe in the document's probe set. Views.HistoryLogView
 * reads these generators from the definition metadata.
 */
using System;
using System.Linq;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;

using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;


namespace RALROVO.SharkPLC.IDE.Definitions
{
	public class HistoryLogView
	{
		#region Rules
		[ItemDefinition]
		[Definition(new Type[] { typeof(HistoryLogDocument) })]
		private static IDefinitionChunk m_StaticRules = new EnumeratedSimpleDataGridRulesGenerator
		{
			Rules = target =>
				new SimpleDataGridColumnRules[]
				{
					new ResourceColumnDataGridRules("Timestamp_Value")
					{
						// The timestamp column is keyed on the document itself, while the value
						// columns are keyed on each probe.
						ComparisonKey = Tuple.Create(target, "Timestamp_Value"),
						HeaderGenerator = () => "Timestamp",
						CellViewGenerator = (rowmodel, rowview) => rowview
					}
				}
		};

		[ItemDefinition]
		[Definition(new Type[] { typeof(HistoryLogDocument) })]
		private static SimpleDataGridRulesGenerator m_ValueEditorRules = new EnumeratedSimpleDataGridRulesGenerator
		{
			Sensitivity = (target, action) => ((HistoryLogDocument)target).Probeset.AddCollectionChangedHandler((sender, args) => action()),
			Rules = target =>
				((HistoryLogDocument)target).Probeset
					.Select(probe =>
						new ResourceColumnDataGridRules("History_Value")
						{
							ComparisonKey = Tuple.Create(probe, "History_Value"),
							HeaderGenerator = () => probe.VariableRef.GetFullPath(),
							CellViewGenerator = (rowmodel, rowview) => new Views.HistoryValueView((HistoryLogDocument)target, probe, (Views.HistoryTimesliceView)rowview)
						})
		};
		#endregion
	}
}
