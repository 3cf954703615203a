/*
 * Contributes one extra column to the VariableBrowser data grid. The generator's rule function
 * ignores its argument and returns a single resource-backed column keyed
 * "VariableBrowser_InstanceInitialValue". The column builds each cell from that row's model. The
 * rule set reaches the grid through its ItemDefinition and Definition attributes.
 */
using System.ComponentModel.Composition;
using System.Windows;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;

using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;

using RALROVO.Core.Extensions;
using Microsoft.Win32;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;
using RALROVO.SharkPLC.Compiler;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
  /// <summary>
  /// Class DataGridRulesVariableBrowser
  /// </summary>
  static class DataGridRulesVariableBrowser
  {
    /// <summary>
    /// DataGrid ValueEditor Rules
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(VariableBrowser))]
    static SimpleDataGridRulesGenerator m_ValueEditorRules = new EnumeratedSimpleDataGridRulesGenerator
    {
      Rules = _ => new[] {    
        new ResourceColumnDataGridRules("VariableBrowser_InstanceInitialValue")
        {
          // Priority places this column among the other rules for the same grid.
          Priority = 2,
          ComparisonKey = "VariableBrowser_InstanceInitialValue",
          CellViewGenerator = (rowmodel, rowview) =>
          {
            // The cast requires every row model to be a code-model VariableModel; any other row
            // type throws InvalidCastException. The full namespace names the exact type among the
            // imported namespaces.
            RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModel variableModel = (RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModel)rowmodel;
            // Each cell gets its own InstanceInitialValueView around the row's model; the row view
            // argument is not used.
            return new RALROVO.SharkPLC.IDE.Views.CodeModel.InstanceInitialValueView(variableModel); 
          }
        },
      },
    };
  }
}
