/*
 * Declares, through composition attributes, how the grid of IEC 104 datapoints in
 * ImportIec104VariablesTool is sorted, filtered and laid out. One metadata definition sets the
 * default row order: ascending by a weight taken from each row's Line. A rules generator builds
 * one column rule per displayed field of Iec104DatapointPrototypeView. Each rule pairs a resource
 * key with a priority, a comparison key, a sort and, for most columns, a filter. Both the sort and
 * the column rules reach each row through casts to that view type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.References;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Resources;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Nothing here is called directly; the attributed static fields are the only outputs.
    /// </summary>
    internal static class DataGridRulesImportIec104VariablesTool
    {
        /// <summary>
        /// Default ordering for the tool's grid, ascending by GetWeight. SortOrder 1 places it
        /// first in any chain of sorts.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition m_SortMetadata = MetadataDefinition.Create(
            typeof(ImportIec104VariablesTool),
            MetadataProperties.Sort,
            new SortBase[]
            {
                new Sort<int>(x => (GetWeight(x), true)) { SortOrder = 1, SortDirection = ListSortDirection.Ascending}
            });

        /// <summary>
        /// The Rules delegate ignores its target argument and builds a new array on each call.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(ImportIec104VariablesTool))]
        static readonly IDefinitionChunk
            m_rules = new EnumeratedSimpleDataGridRulesGenerator() { Rules = target => {
                // Priorities fall from 1000 for Line to 953 for Retain. The Type and Property
                // columns both use 980. Each sort and filter casts its row argument to
                // Iec104DatapointPrototypeView, so any other row type would throw there.
                return new SimpleDataGridColumnRules[]
                {
                    new ResourceColumnDataGridRules("Iec104VariableImport_Line")
                    {
                        // The Line column sorts on the raw integer. It orders rows the same way as
                        // the default sort, but only for Iec104DatapointPrototypeView rows,
                        // because GetWeight maps other objects to 0.
                        Priority = 1000,
                        ComparisonKey = Tuple.Create("@Line"),
                        Sort = Sort.Create<int>(x => (((Iec104DatapointPrototypeView) x).Line, true))
                    },
                    new ResourceColumnDataGridRules("Iec104VariableImport_Address")
                    {
                        Priority = 990,
                        ComparisonKey = Tuple.Create("@Address"),
                        Sort = Sort.Create<int>(x => (((Iec104DatapointPrototypeView) x).Address, true))
                    },
                    new ResourceColumnDataGridRules("Iec104VariableImport_Type")
                    {
                        Priority = 980, ComparisonKey = Tuple.Create("@Type"),
                        Sort = Sort.Create<int>(x => ((int) ((Iec104DatapointPrototypeView) x).Type, true)),
                        Filter = new EnumEqualFilter<Iec104ASDUType>(x => (((Iec104DatapointPrototypeView)x).Type, true), new EnumeratedFilterValue<Iec104ASDUType>
                        {
                            Options = Enum.GetValues(typeof(Iec104ASDUType)).Cast<Iec104ASDUType>().ToArray()
                        })
                    },
                    new ResourceColumnDataGridRules("Iec104VariableImport_Property")
                    {
                        Priority = 980,
                        ComparisonKey = Tuple.Create("@Property"),
                        Sort = Sort.Create<int>(x => ((int) ((Iec104DatapointPrototypeView) x).Property, true)),
                        Filter = new EnumEqualFilter<Iec104VariableProperty>(x => (((Iec104DatapointPrototypeView)x).Property, true), new EnumeratedFilterValue<Iec104VariableProperty>
                        {
                            Options = Enum.GetValues(typeof(Iec104VariableProperty)).Cast<Iec104VariableProperty>().ToArray()
                        })
                    },
                    new ResourceColumnDataGridRules("Iec104VariableImport_Variable")
                    {
                        Priority = 955, 
                        ComparisonKey = Tuple.Create("@MappedVariable"),
                        Sort = new NameStringSort(x => (((Iec104DatapointPrototypeView) x).Variable, true)),
                        Filter = ContainFilter.Create<string>(x => (((Iec104DatapointPrototypeView) x).Variable, true), null)
                    },
                    new ResourceColumnDataGridRules("Iec104VariableImport_VariableType")
                    {
                        Priority = 954, 
                        ComparisonKey = Tuple.Create("@MappedVariableType"),
                        Sort = new NameStringSort(x => (((Iec104DatapointPrototypeView) x).TypeString, true)),
                        Filter = ContainFilter.Create<string>(x => (((Iec104DatapointPrototypeView) x).TypeString, true), null)
                    },
                    new ResourceColumnDataGridRules("Iec104VariableImport_Retain")
                    {
                        Priority = 953,
                        ComparisonKey = Tuple.Create("@Retain"),
                        Sort = Sort.Create<bool>(x => (((Iec104DatapointPrototypeView) x).Retain, true)),
                        Filter = EqualFilter.Create<bool>(x => (((Iec104DatapointPrototypeView) x).Retain, true), new EnumeratedFilterValue<bool>
                        {
                            Options = new[] { true, false}
                        })
                    },
                };
            }};

        /// <summary>
        /// Supplies the default sort key and tolerates objects of any type instead of casting them.
        /// </summary>
        private static int GetWeight(object x)
        {
            // An object that is not an Iec104DatapointPrototypeView gets weight 0. It therefore
            // sorts ahead of every row whose Line is above 0.
            if (!(x is Iec104DatapointPrototypeView variableView))
                return 0;
            return variableView.Line;
        }
    }
}
