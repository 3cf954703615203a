/*
 * Declares the result of adding variables to a chart: a PLC, a chart tool and the chosen
 * variables. It also declares a string selector whose items are the names of every ChartToolBase
 * exported as IToolView from the global container.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.DisposeForget;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.View.Dialog
{
    public class AddVariableToChartDialogResult
    {
        public Item SelectedPlc
        { get; set; }

        public ChartToolBase SelectedChartTool
        { get; set; }

        public IEnumerable<VariableModel> SelectedVariables
        { get; set; }
    }

    public class ChartToolSelectorView : SelectorView<string>
    {
        public ChartToolSelectorView()
            : base((string x) => x)
        {
            // The LINQ query is deferred, so the container is queried and the names sorted each
            // time ItemsSource is enumerated.
            this.ItemsSource = GlobalContext.Container.GetExportedValues<IToolView>()
                                             .OfType<ChartToolBase>()
                                             .Select((x) => x.Name)
                                             .OrderBy(x => x);
        }
    }
}
