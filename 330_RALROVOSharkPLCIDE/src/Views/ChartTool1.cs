/*
 * Defines the first chart tool view: a ChartToolBase whose constructor sets its display name to
 * the translated "Chart 1" and whose IIdentification Id is the fixed string "CHART_TOOL_1".
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.ChartSourceModel;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using RALROVO.SharkPLC.IDE.Definitions.Solution;
using RALROVO.SharkPLC.IDE.Definitions.ValueModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel.Definitions;
using System.Xml.Serialization;
using RALROVO.Core.NT.Debugging;
using RALROVO.ApplicationModel.View.Mefed;

namespace RALROVO.SharkPLC.IDE.Views
{
    [ToolView("Anchorables")]
    public class ChartTool1 : ChartToolBase, IIdentification
    {
        #region Construction
        public ChartTool1()
        {
            // The add-to-chart dialog resolves a chart tool by comparing this Name with the
            // selected string, so it has to differ from the other chart tools' names.
            Name = GT._("Chart 1");

        }

        #endregion

        #region IIdentification

        public string Id
        {
            get { return "CHART_TOOL_1"; }
        }

        #endregion
    }
}
