/*
 * View model for a single grid cell. It holds the value a history log recorded for one probe at
 * one timeslice's timestamp, formatted as text.
 */
#region Using Directives


using RALROVO.ApplicationModel.ExportableAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.Wpf.Rules;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.ApplicationModel;

using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;

#endregion

namespace RALROVO.SharkPLC.IDE.Views
{
	public class HistoryValueView : IViewModel
	{
		public HistoryValueView(HistoryLogDocument doc, VariableProbe probe, HistoryTimesliceView timeslice)
		{
			Value value = doc.GetValueOrNull(timeslice.Timestamp, probe);
			// When no value is recorded, the cell shows "-"; otherwise it shows the second element
			// of the tuple from SolutionRules.GetDisplayValue.
			this.Value = (value == null) ? "-" : SolutionRules.GetDisplayValue(probe.Variable, value).Item2;
		}

		public string Value { get; private set; }
	}
}
