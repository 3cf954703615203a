/*
 * Adds a read-only value column to the hardware editor's data grid, but only when the editor's
 * root node lies under a channel whose communication protocol is SSCP. GenerateSscpRules makes
 * that decision and builds the column rules. It is registered through m_HwEditorRules as the Rules
 * callback of an EnumeratedSimpleDataGridRulesGenerator for HwEditor, with its Sensitivity taken
 * from DataGridRulesHwEditorGeneric.CreateOnProtocolChangedSensitivity. The two extension helpers
 * read the SSCP variable out of a row's data point parameters and feed the column's filter and
 * sort keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views.HwEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
  internal static class DataGridRulesHwEditorSscp
  {
    private static IEnumerable<RALROVO.ApplicationModel.View.SimpleDataGridColumnRules> GenerateSscpRules(object target)
    {
      if (target is HwEditor hwEditor && hwEditor.RootNode != null)
      {
        // Searches the root node and its parents for an item matching "channel"; the protocol
        // check below needs that channel.
        var channel = hwEditor.RootNode.ParentsAndSelfFirstOrDefault("channel");
        if (channel != null && Definitions.SolutionModel.ChannelProperties.CommunicationProtocol.Get(channel) == SscpProtocol.Key)
        {
          return
            new RALROVO.ApplicationModel.View.SimpleDataGridColumnRules[]
            {
              new ResourceColumnDataGridRules("HwEditor_Value")
              {
                // Filter and Sort both key on a (full path string, has-variable) tuple. A null row
                // maps to (null, false), the same key as a row whose variable is unset. The column
                // cannot be edited (WriteabilityPredicate returns false). Its header is the
                // variable property's DisplayName metadata, or its ShortName when none is set.
                Filter = RALROVO.ApplicationModel.View.Filtering.ContainFilter.Create(x => ( x != null ? ( x.GetSscpVariableFullPath()?.Value, x.HasValueSscpVariable() ) : ((string) null, false) )),
                Sort = RALROVO.ApplicationModel.View.Sorting.Sort.Create(x => ( x != null ? ( x.GetSscpVariableFullPath()?.Value, x.HasValueSscpVariable() ) : ((string) null, false) )),
                WriteabilityPredicate = () => false,
                HeaderGenerator = () => MetadataProperties.DisplayName.Get(SscpDataPointParameters.VariableProperty) ?? SscpDataPointParameters.VariableProperty.ShortName,
                ComparisonKey = Tuple.Create(SscpDataPointParameters.VariableProperty.Name),
                Priority = 940,
                CellViewGenerator = (rowmodel, rowview) =>
                  DataGridRulesHwEditorGeneric.ParametersHelpers.CreateValueView(rowmodel, SscpDataPointParameters.VariableProperty,
                    DataPointRole.Data),
                CellStringFormat = DataGridRulesHwEditorGeneric.ParametersHelpers.CreateCellStringFormatter(SscpDataPointParameters.VariableProperty,
                  DataPointRole.Data),
              }
            };
        }
      }

      // Reached when the target is not an HwEditor, has no root node, has no channel, or uses
      // another protocol; in each case no extra column is added.
      return Enumerable.Empty<RALROVO.ApplicationModel.View.SimpleDataGridColumnRules>();
    }

    /// <summary>
    /// Returns null for a null row, for parameters that are not SscpDataPointParameters, or for an
    /// unset variable; otherwise it returns the variable's full-path identifier.
    /// </summary>
    private static RALROVO.SharkPLC.Compiler.Utilities.IIdentifier? GetSscpVariableFullPath(this object? dataPoint)
    {
      if (dataPoint == null) return null;
      if (!(DataPointProperties.DataPointParameters.Get(dataPoint) is SscpDataPointParameters sscpDp)) return null;
      var variable = SscpDataPointParameters.VariableProperty.Get(sscpDp);
      return variable?.GetFullPathIdent();
    }

    /// <summary>
    /// Follows the same checks as GetSscpVariableFullPath but only reports whether a variable is
    /// set, giving the second element of the filter and sort tuple.
    /// </summary>
    private static bool HasValueSscpVariable(this object? dataPoint)
    {
      if (dataPoint == null) return false;
      if (!(DataPointProperties.DataPointParameters.Get(dataPoint) is SscpDataPointParameters sscpDp)) return false;
      var variable = SscpDataPointParameters.VariableProperty.Get(sscpDp);
      return variable != null;
    }

    /// <summary>
    /// Registers the generator as a definition chunk keyed to HwEditor.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(HwEditor))]
    private static RALROVO.ApplicationModel.Infrastructure.Document.IDefinitionChunk m_HwEditorRules =
      new RALROVO.ApplicationModel.View.EnumeratedSimpleDataGridRulesGenerator
      {
        Rules = GenerateSscpRules,
        Sensitivity = DataGridRulesHwEditorGeneric.CreateOnProtocolChangedSensitivity
      };
  }
}
