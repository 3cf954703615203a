/*
 * Declares the mapping editor's four grid columns through one rules generator registered for
 * MappingEditor: name, type, and the two mapping directions. Filtering and sorting in each column
 * read the matching text from the row's MappingEditorItemView. The two mapping columns build a
 * MappingValueView over the underlying data-point item. Priorities fall from 1000 to 700 in steps
 * of 100, in the order the columns are listed.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Solution.Resources;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class DataGridRulesMappingEditor
    {
        /// <summary>
        /// Both mapping columns share the MappingEditor_Mapping resource and are told apart by
        /// ComparisonKey ("Mapping" and "RevMapping") and by header. IOtoST is bound to
        /// MappingDefinition, and STtoIO to RevMappingDefinition. Their cells are created only for
        /// items of kind "datapoint"; every other row gets a null cell view. The type column sets
        /// no cell view or header generator.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MappingEditor))]
        private static RALROVO.ApplicationModel.Infrastructure.Document.IDefinitionChunk m_ValueEditorRules =
            new EnumeratedSimpleDataGridRulesGenerator()
            {
                Rules =
                        target => new[]
                               {
                                   new ResourceColumnDataGridRules("MappingEditor_Name")
                                       {
                                           // Rows are converted with an "as" cast to
                                           // MappingEditorItemView, and the column's text value is
                                           // paired with true for both filter and sort. The name
                                           // column's WriteabilityPredicate always returns false,
                                           // so it cannot be edited.
                                           Filter =
                                               ContainFilter.Create((object xx) => ((xx as MappingEditorItemView).Name, true)),
                                           Sort = Sort.Create((object xx) => ((xx as MappingEditorItemView).Name, true)),
                                           ComparisonKey = Tuple.Create("Name"),
                                           CellViewGenerator = (rowmodel, rowview) => ValueView.Create(rowmodel, ItemProperties.NameProperty),
                                           Priority = 1000,
                                           WriteabilityPredicate = () => false
                                       },
                                   new ResourceColumnDataGridRules("MappingEditor_Type")
                                       {
                                           Filter =
                                               ContainFilter.Create((object xx) => ((xx as MappingEditorItemView).Type, true)),
                                           Sort = Sort.Create((object xx) => ((xx as MappingEditorItemView).Type, true)),
                                           ComparisonKey = Tuple.Create("Type"),
                                           Priority = 900
                                       },
                                   new ResourceColumnDataGridRules("MappingEditor_Mapping")
                                       {
                                           Filter =
                                               ContainFilter.Create((object xx) => ((xx as MappingEditorItemView).Mapping, true)),
                                           Sort = Sort.Create((object xx) => ((xx as MappingEditorItemView).Mapping, true)),
                                           ComparisonKey = Tuple.Create("Mapping"),
                                           HeaderGenerator = () => Strings.IOtoST,
                                           CellViewGenerator = (rowmodel, rowview) => rowmodel.IsItem("datapoint")
                                               ? new MappingValueView(rowview, (RALROVO.ApplicationModel.Infrastructure.Document.Item)rowmodel, DataPointProperties.MappingDefinition)
                                               : null,
                                           Priority = 800
                                       },
                                   new ResourceColumnDataGridRules("MappingEditor_Mapping")
                                       {
                                           Filter =
                                               ContainFilter.Create((object xx) => ((xx as MappingEditorItemView).RevMapping, true)),
                                           Sort = Sort.Create((object xx) => ((xx as MappingEditorItemView).RevMapping, true)),
                                           ComparisonKey = Tuple.Create("RevMapping"),
                                           HeaderGenerator = () => Strings.STtoIO,
                                           CellViewGenerator = (rowmodel, rowview) => rowmodel.IsItem("datapoint")
                                               ? new MappingValueView(rowview, (RALROVO.ApplicationModel.Infrastructure.Document.Item)rowmodel, DataPointProperties.RevMappingDefinition)
                                               : null,
                                           Priority = 700
                                       }
                               }
            };
    }
}
