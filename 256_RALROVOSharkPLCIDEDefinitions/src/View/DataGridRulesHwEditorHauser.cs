/*
 * Adds Unit Address and Sensor Number columns to the hardware editor's data grid, but only when
 * the editor's root sits under a channel whose communication protocol is Hauser. Otherwise the
 * generator yields no columns, and its sensitivity setting regenerates the rules when the protocol
 * changes. Each column gets filter, sort, formatter and cell view helpers from the generic
 * parameter helpers for the data role, with a header taken from the display name metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views.HwEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
  internal static class DataGridRulesHwEditorHauser
  {
    /// <summary>
    /// Column order follows this array, and the priorities count down from it.
    /// </summary>
    static readonly PropertyDefinitionBase[] m_Properties =
    {
        HauserDataPointParameters.DeviceAddress,
        HauserDataPointParameters.SensorNumber
    };

    [ItemDefinition]
    [Definition(typeof(HwEditor))]
    static IDefinitionChunk m_HwEditorRules = new EnumeratedSimpleDataGridRulesGenerator
    {
      Rules = GenerateDaikinItcColumnRules,
      Sensitivity = DataGridRulesHwEditorGeneric.CreateOnProtocolChangedSensitivity
    };

    static IEnumerable<SimpleDataGridColumnRules> GenerateDaikinItcColumnRules(object target)
    {
      // Looks upward from the root node to the nearest item of type "channel", or the root itself
      // if it is one, so this works whether the editor is opened on a channel or on something
      // inside it.
      if ((target is HwEditor edit) && (edit.RootNode != null))
      {
        var channel = edit.RootNode.ParentsAndSelfFirstOrDefault("channel");
        if (channel != null && ChannelProperties.CommunicationProtocol.Get(channel) == HauserProtocol.Key)
        {
          int priorityCounter = 500;
          // ToArray runs the Select right away, while priorityCounter is still in scope.
          // DeviceAddress gets priority 500 and SensorNumber gets 490.
          return m_Properties.Select(property => CreateColumnRules(property, ref priorityCounter)).ToArray();
        }
      }

      return Enumerable.Empty<SimpleDataGridColumnRules>();
    }

    static SimpleDataGridColumnRules CreateColumnRules(PropertyDefinitionBase property, ref int priorityCounter)
    {
      // we have to create these lambdas here so each uses a different property instance which is normally not the case due to caching of lambdas
      Func<object, object, IViewModel> createValueView = null;
      FilterBase filter = null;
      SortBase sort = null;
      Func<object, string> cellStringFormatter = null;

      filter = filter ?? DataGridRulesHwEditorGeneric.ParametersHelpers.CreateFilter(property, DataPointRole.Data);
      sort = sort ?? DataGridRulesHwEditorGeneric.ParametersHelpers.CreateSort(property, DataPointRole.Data);
      cellStringFormatter = cellStringFormatter ?? DataGridRulesHwEditorGeneric.ParametersHelpers.CreateCellStringFormatter(property, DataPointRole.Data);
      createValueView = createValueView ??
                        ((rowModel, rowView) => DataGridRulesHwEditorGeneric.ParametersHelpers.CreateValueView(rowModel, property, DataPointRole.Data));


      SimpleDataGridColumnRules columnRules =
        new ResourceColumnDataGridRules("HwEditor_Value")
        {
          Filter = filter,
          Sort = sort,
          ComparisonKey = Tuple.Create(property.Name),
          HeaderGenerator = () => MetadataProperties.DisplayName.Get(property) ?? property.ShortName,
          CellViewGenerator = createValueView,
          Priority = priorityCounter,
          CellStringFormat = cellStringFormatter
        };

      // Steps the shared counter down by 10 so the next column ranks just below this one.
      priorityCounter = priorityCounter - 10;
      return columnRules;
    }
  }
}
