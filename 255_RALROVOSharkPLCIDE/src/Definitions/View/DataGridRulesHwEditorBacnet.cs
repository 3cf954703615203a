/*
 * Supplies the BACnet columns for the hardware editor's data grid. A rules generator tagged as a
 * HwEditor definition points at GenerateBacnetRules. That method checks that the editor's root
 * node lies under a BACnet channel, then builds one value column per BACnet data point parameter.
 * Filtering, sorting, cell views and formatting are delegated to
 * DataGridRulesHwEditorGeneric.ParametersHelpers with the Data role.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Persistence;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Services;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf.Dialogs;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using static RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.HwEditor;
using Microsoft.Practices.Composite.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class DataGridRulesHwEditorBacnet
    {
        /// <summary>
        /// The order of this list fixes the column priorities computed in GenerateBacnetRules, so
        /// the first entry gets the highest priority.
        /// </summary>
        static readonly IEnumerable<PropertyDefinitionBase> m_Properties = new PropertyDefinitionBase[]
        {
            // Write the properties in the same order as they appear in the 
            // ValueType drop down
            BacnetDataPointParameters.ObjectTypeProperty,
            BacnetDataPointParameters.ObjectInstanceProperty,
            BacnetDataPointParameters.PropertyIdProperty,
            BacnetDataPointParameters.PriorityProperty,
            BacnetDataPointParameters.ValueTypeProperty,
            BacnetDataPointParameters.ArrayIndexProperty,
        };

        /// <summary>
        /// Found through its attributes as a definition chunk for the HwEditor view;
        /// GenerateBacnetRules receives the target object and casts it to the editor itself.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Views.HwEditor.HwEditor))]
        static IDefinitionChunk m_HwEditorRules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = GenerateBacnetRules,
            Sensitivity = DataGridRulesHwEditorGeneric.CreateOnProtocolChangedSensitivity,
        };

        static IEnumerable<SimpleDataGridColumnRules> GenerateBacnetRules(Object target)
        {
            var hwEditor = target as Views.HwEditor.HwEditor;
            // A target that is not a HwEditor, or an editor without a root node yet, yields no
            // columns rather than failing.
            if (hwEditor == null || hwEditor.RootNode == null)
            {
                return Enumerable.Empty<SimpleDataGridColumnRules>();
            }

            // Walks up from the root node, itself included, to the nearest channel element;
            // without a channel, or when its protocol key is not BACnet, no columns are produced.
            var channel = hwEditor.RootNode.ParentsAndSelfFirstOrDefault("channel");
            if (channel == null || ChannelProperties.CommunicationProtocol.Get(channel) != BacnetProtocol.Key)
            {
                return Enumerable.Empty<SimpleDataGridColumnRules>();
            }

            // Each column takes the counter after subtracting 10, so the six properties get
            // priorities 490, 480, 470, 460, 450 and 440 in list order; ToArray runs the Select
            // once because the lambda mutates this captured counter, and a second lazy pass would
            // continue below 440.
            int priorityCounter = 500;
            // Every column reuses the HwEditor_Value resource, is keyed by the property name
            // alone, and shows the DisplayName as header or falls back to ShortName when it is
            // null.
            return m_Properties.Select(property =>
                new ResourceColumnDataGridRules("HwEditor_Value")
                {
                    // Attention: Do not change the row model in the filter function callback methods
                    //
                    // The row model passed as parameter could be null when operating the 
                    // DataGridRulesHwEditorAction rules
                    //
                    // In this situation, if you change the row model, RALROVO.SharkPLC.IDE.Views.HwEditor.DataGridRulesHwEditorAction
                    // will not be able to retrieve and update the actual row model resulting in 
                    // a dead lock situation.
                    Filter = DataGridRulesHwEditorGeneric.ParametersHelpers.CreateFilter(property, DataPointRole.Data),
                    Sort = DataGridRulesHwEditorGeneric.ParametersHelpers.CreateSort(property, DataPointRole.Data),
                    ComparisonKey = Tuple.Create<string>(property.Name),
                    HeaderGenerator = () => DisplayName.Get(property) ?? property.ShortName,
                    CellViewGenerator = (rowmodel, rowview) =>
                    {
                        return DataGridRulesHwEditorGeneric.ParametersHelpers.CreateValueView(rowmodel, property, DataPointRole.Data);
                    },
                    Priority = priorityCounter -= 10,
                    CellStringFormat = DataGridRulesHwEditorGeneric.ParametersHelpers.CreateCellStringFormatter(property, DataPointRole.Data),
                }).ToArray();
                
        }
    }
}
