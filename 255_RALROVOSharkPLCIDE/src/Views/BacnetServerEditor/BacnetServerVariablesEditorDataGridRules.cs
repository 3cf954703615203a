/*
 * Declares how the BACnet server variables editor grid sorts and filters its columns, and sets the
 * editor's default sort. The rules field and the sort metadata field carry ItemDefinition and
 * Definition attributes tied to the editor. The rules generator returns one rule set per column,
 * each pairing a comparison key with a sort and a filter that read an
 * IBacnetServerVariablesEditorItemView. Every sort and filter lambda returns its value paired with
 * true. Rows whose object identifier is not valid sort after all others, both in the column sorts
 * and in the default sort.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Controls.Converters;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.ComponentModel;
using System.Linq;
using MetadataProperties = RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;

namespace RALROVO.SharkPLC.IDE.Views.BacnetServerEditor
{
    public class BacnetServerVariablesEditorDataGridRules
    {
        /// <summary>
        /// One shared converter turns a MappedVariable reference into the text used to sort and
        /// filter that column. The 'as string' cast gives null if the converter returns anything
        /// other than a string.
        /// </summary>
        static VariableModelReferenceConverter m_VarModelReferConverter = new VariableModelReferenceConverter();
        [ItemDefinition]
        [Definition(typeof(BacnetServerVariablesEditor))]
        static readonly IDefinitionChunk m_rules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = (target) =>
            {
                // Six column rule sets are returned. Priorities fall by 100 from 1000 to 500 in
                // the order listed, and each comparison key matches the item property the column
                // reads. The object type column sorts by the enum name text, so its order is
                // alphabetical, and it filters by equality against all BacnetDataPointType values.
                return new SimpleDataGridColumnRules[]
                {
                    // object identifier
                    new ResourceColumnDataGridRules("BacnetServerVariablesEditorView_ObjectIdentifier")
                    {
                        Priority = 1000,
                        ComparisonKey = Tuple.Create("@ObjectIdentifier"),
                        Sort = Sort.Create(
                            (object x) =>
                            {
                                // Invalid identifiers sort as uint.MaxValue, so in ascending order
                                // they come after every valid one. For example, identifiers 5,
                                // invalid and 2 sort as 2, 5, invalid.
                                IBacnetServerVariablesEditorItemView bac = (IBacnetServerVariablesEditorItemView)x;
                                { return bac.IsObjectIdentifierValid ? (bac.ObjectIdentifier, true) : (uint.MaxValue, true); }
                            }),
                        Filter =  RangeFilter.Create((object x) =>
                        {
                            // The range filter reads ObjectIdentifier directly, without the
                            // validity check that the sort applies.
                            IBacnetServerVariablesEditorItemView vRef = (IBacnetServerVariablesEditorItemView)x;
                            return (vRef.ObjectIdentifier, true);
                        }, null)
                        
                    },
                    // object type
                    new ResourceColumnDataGridRules("BacnetServerVariablesEditorView_ObjectType")
                    {
                        Priority = 900,
                        ComparisonKey = Tuple.Create("@ObjectType"),
                        Sort = Sort.Create(
                            (object x) => { return (((IBacnetServerVariablesEditorItemView)x).ObjectType.ToString(), true); }),
                        Filter = new EnumEqualFilter<BacnetDataPointType>(
                                x => { return (((IBacnetServerVariablesEditorItemView)x).ObjectType, true); },
                                new EnumeratedFilterValue<BacnetDataPointType>()
                                {
                                    Options = Enum.GetValues(typeof(BacnetDataPointType)).Cast<BacnetDataPointType>()
                                }
                            )
                    },
                    // object instance
                    new ResourceColumnDataGridRules("BacnetServerVariablesEditorView_ObjectInstance")
                    {
                        Priority = 800,
                        ComparisonKey = Tuple.Create("@ObjectInstance"),
                        Sort =  Sort.Create(
                            (object x) =>
                            {
                                // Applies the identifier sort rule to ObjectInstance: an invalid
                                // identifier pushes the row to the end.
                                IBacnetServerVariablesEditorItemView bac = (IBacnetServerVariablesEditorItemView)x;
                                { return bac.IsObjectIdentifierValid ? (bac.ObjectInstance, true) : (uint.MaxValue, true); }
                            }),
                        Filter = RangeFilter.Create((object x) =>
                        {
                            // As with the identifier column, the filter uses the raw
                            // ObjectInstance regardless of validity.
                            IBacnetServerVariablesEditorItemView vRef = (IBacnetServerVariablesEditorItemView)x;
                            return (vRef.ObjectInstance, true);
                        }, null)
                    },
                    // object Name
                    new ResourceColumnDataGridRules("BacnetServerVariablesEditorView_ObjectName")
                    {
                        Priority = 700,
                        ComparisonKey = Tuple.Create("@ObjectName"),
                        Sort = Sort.Create(
                            (object x) => { return (((IBacnetServerVariablesEditorItemView)x).ObjectName, true); }),
                        Filter = ContainFilter.Create((object x) => { return (((IBacnetServerVariablesEditorItemView)x).ObjectName, true); }, null)
                    },
                    // mapped variable
                    new ResourceColumnDataGridRules("BacnetServerVariablesEditorView_MappedVariable")
                    {
                        Priority = 600,
                        ComparisonKey = Tuple.Create("@MappedVariable"),
                        Sort = Sort.Create(
                            (object x) => { return (m_VarModelReferConverter.Convert(((IBacnetServerVariablesEditorItemView)x).MappedVariable, null, null, null) as string, true); }),
                        Filter = ContainFilter.Create(
                            (object x) => { return (m_VarModelReferConverter.Convert(((IBacnetServerVariablesEditorItemView)x).MappedVariable, null, null, null) as string, true); }, null)
                    },
                    // units
                    new ResourceColumnDataGridRules("BacnetServerVariablesEditorView_Units")
                    {
                        Priority = 500,
                        ComparisonKey = Tuple.Create("@Units"),
                        Sort = Sort.Create(
                            (object x) => (((IBacnetServerVariablesEditorItemView)x).Units, true)),
                        Filter = ContainFilter.Create(
                            (object x) => { return (((IBacnetServerVariablesEditorItemView)x).Units, true); }, null)
                    }
                };
            }
        };

        /// <summary>
        /// Weight for the default sort. Valid rows give their object instance and invalid ones give
        /// uint.MaxValue. Any object that is not an item view gives uint.MinValue, so it sorts
        /// first in ascending order.
        /// </summary>
        static uint GetWeight(object x)
        {
            if (x is IBacnetServerVariablesEditorItemView item)
            {
                return item.IsObjectIdentifierValid ? item.ObjectInstance : uint.MaxValue;
            }
            else
            {
                return uint.MinValue;
            }
        }

        #region Metadata for Metadata Assembly
        /// <summary>
        /// Attached as the MetadataProperties.Sort metadata of BacnetServerVariablesEditor. It
        /// holds a single uint sort keyed by GetWeight.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition m_BacnetServerEditorSortMetadata = MetadataDefinition.Create(typeof(BacnetServerVariablesEditor),
            MetadataProperties.Sort, new SortBase[]
            {
                new Sort<uint>( (object x)=> (GetWeight(x), true) )
                {
                   // Ascending with SortOrder 1. For example, instances 7, invalid and 3 come out
                   // as 3, 7, invalid.
                   SortOrder = 1,
                   SortDirection =  ListSortDirection.Ascending
                }
            }
            );
        #endregion
    }
}
