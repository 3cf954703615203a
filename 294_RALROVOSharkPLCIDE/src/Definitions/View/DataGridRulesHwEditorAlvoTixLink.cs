/*
 * Supplies hardware-editor data-grid columns, but only when the editor's root node sits under a
 * "channel" whose communication protocol is the AlvoTixLink key. A definition chunk hands
 * GenerateAlvoTixLinkColumnRules to an enumerated rules generator, and reuses the generic editor's
 * protocol-change sensitivity to trigger it. For each property in m_Properties, CreateColumnRules
 * builds the filter, sort, formatter and cell view from shared helpers for the Data role, and
 * assigns descending priorities through a shared counter.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using static RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.HwEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
  internal static class DataGridRulesHwEditorAlvoTixLink
  {
    #region Properties
    /// <summary>
    /// Array order sets column priority: the first property gets 500 and the second 490.
    /// </summary>
    static readonly PropertyDefinitionBase[] m_Properties = new PropertyDefinitionBase[]
    {
      AlvoTixLinkDataPointParameters.FullNameOfSplcVariableProperty,
      AlvoTixLinkDataPointParameters.GuidOfSplcVariableProperty,
    };
    #endregion

    #region Definitions
    [ItemDefinition]
    [Definition(typeof(HwEditor))]
    static IDefinitionChunk m_HwEditorRules = new EnumeratedSimpleDataGridRulesGenerator
    {
      Rules=GenerateAlvoTixLinkColumnRules,
      Sensitivity=DataGridRulesHwEditorGeneric.CreateOnProtocolChangedSensitivity,
    };
    static IEnumerable<SimpleDataGridColumnRules> GenerateAlvoTixLinkColumnRules(object target)
    {
      // An empty sequence is returned if the target is not an HwEditor, has no root node or
      // channel ancestor, or uses another protocol.
      if (target is HwEditor editor && editor.RootNode is not null)
      {
        var channel=editor.RootNode.ParentsAndSelfFirstOrDefault("channel");

        if (channel is not null && ChannelProperties.CommunicationProtocol.Get(channel)==AlvoTixLinkProtocol.Key)
        {
          int priorityCounter=500;

          // ToArray runs the selector once, in array order, so the captured counter yields 500
          // then 490. Enumerating a lazy query again would keep lowering it.
          return m_Properties
            .Select(property => CreateColumnRules(property, ref priorityCounter))
            .ToArray();
        }
      }

      return Enumerable.Empty<SimpleDataGridColumnRules>();
    }
    #endregion

    #region CreateColumnRules
    static SimpleDataGridColumnRules CreateColumnRules(PropertyDefinitionBase property, ref int priorityCounter)
    {
      var filter=DataGridRulesHwEditorGeneric.ParametersHelpers.CreateFilter(property, DataPointRole.Data);

      var sort=DataGridRulesHwEditorGeneric.ParametersHelpers.CreateSort(property, DataPointRole.Data);

      var cellStringFormatter=DataGridRulesHwEditorGeneric.ParametersHelpers.CreateCellStringFormatter(property, DataPointRole.Data);

      // Captures this column's property, so every row's cell view is built for the same parameter.
      IViewModel createValueView(object rowModel, object rowView)
      {
        return DataGridRulesHwEditorGeneric.ParametersHelpers.CreateValueView
        (
          rowModel,
          property,
          DataPointRole.Data
        );
      }

      var rules=new ResourceColumnDataGridRules("HwEditor_Value")
      {
        Filter=filter,
        Sort=sort,
        ComparisonKey=Tuple.Create(property.Name),
        HeaderGenerator=() => DisplayName.Get(property)??property.ShortName,
        CellViewGenerator=createValueView,
        Priority=priorityCounter,
        CellStringFormat=cellStringFormatter,
      };

      // The next column is placed 10 below this one.
      priorityCounter-=10;

      return rules;
    }
    #endregion
  }
}
