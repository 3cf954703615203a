/*
 * Defines the fourth chart tool view, a ChartToolBase named with the translated "Chart 4" and
 * identified by the constant "CHART_TOOL_4".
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
    public class ChartTool4 : ChartToolBase, IIdentification
    {
        #region Construction
        public ChartTool4()
        {
            Name = GT._("Chart 4");

        }

        #endregion

        #region IIdentification

        /// <summary>
        /// Returns a fixed string that is not translated, so this tool keeps the same Id whatever
        /// language is active, while its Name changes with translation.
        /// </summary>
        public string Id
        {
            get { return "CHART_TOOL_4"; }
        }

        #endregion
    }
}
