/*
 * Declares the grid column rules for the IEC 104 server variables editor: Address, Variable, Type
 * and Group. Each column takes its header text from the display name of the matching data-point
 * parameter property. Each column gives a comparison key, a sort selector and a filter, and every
 * selector returns a (value, true) tuple. The rules are produced lazily through the Rules delegate
 * of an enumerated generator.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Criterion;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.ExpressionBuilder.ViewModels;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Controls.Converters;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.Units.Build.ExpressionBuilder.Expression;
using RALROVO.SharkPLC.Compiler.Units.Build.ExpressionBuilder.Expression.Element;
using RALROVO.SharkPLC.Compiler.Units.Build.ExpressionBuilder.Expression.Literal;
using RALROVO.SharkPLC.Compiler.Units.Build.ExpressionBuilder.Expression.ValueExpression;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Views.Shared;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// The class holds only one static definition field, which is found through its attributes,
    /// plus a shared converter. It has no callable members.
    /// </summary>
    internal static class Iec104ServerVariablesEditorDataGridRules
    {
        /// <summary>
        /// A single converter instance is shared by the Variable column's sort and filter. It turns
        /// the mapped variable into display text, with null passed for target type, parameter and
        /// culture, so sorting and filtering act on the same string the grid shows.
        /// </summary>
        private static readonly VariableModelReferenceConverter m_VarModelReferConverter = new VariableModelReferenceConverter();

        /// <summary>
        /// These attributes mark the field as an item definition and bind it to the
        /// Iec104ServerVariablesEditor view type.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Views.IEC104ServerEditor.Iec104ServerVariablesEditor) })]
        private static readonly IDefinitionChunk m_Iec104ServerVariablesRules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = (target) => new[]
            {
                new ResourceColumnDataGridRules("Iec104ServerVariableView_Address")
                {
                    // Priorities fall by 100 per column: Address 1000, Variable 900, Type 800,
                    // Group 700. Address sorts by its unsigned value, and any row that is not a
                    // variable view gets (0u, false). Type and Group sort by their enum's integer
                    // value. Their filters match by equality and offer every value of the enum as
                    // an option.
                    Priority = 1000,
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(Iec608705104DataPointParameters.AddressProperty),

                    ComparisonKey = Tuple.Create("@Address"),
                    Sort = Sort.Create((object x) => x is Views.IEC104ServerEditor.Iec104ServerVariableView i ? (i.Address, true) : (0u, false)), 
                    Filter = RangeFilter.Create((object x) => ((x as Views.IEC104ServerEditor.Iec104ServerVariableView).Address, true), null)
                },
                new ResourceColumnDataGridRules("Iec104ServerVariableView_Variable")
                {
                    Priority = 900, 
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(Iec608705104DataPointParameters.MappedVariableProperty),

                    ComparisonKey = Tuple.Create("@Variable"),
                    Sort = Sort.Create((object x) => ((string)m_VarModelReferConverter.Convert(((Views.IEC104ServerEditor.Iec104ServerVariableView)x).MappedVariable, null, null, null), true)), 
                    Filter = new ContainFilter<string>((object x) => ((string)m_VarModelReferConverter.Convert(((Views.IEC104ServerEditor.Iec104ServerVariableView)x).MappedVariable, null, null, null), true), new FilterValue<string>() ) 
                },
                new ResourceColumnDataGridRules("Iec104ServerVariableView_Type")
                {
                    Priority = 800,
                    ComparisonKey = Tuple.Create("@Type"),
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(Iec608705104DataPointParameters.TypeProperty),
                    Sort = Sort.Create((object x) => ((int)((Views.IEC104ServerEditor.Iec104ServerVariableView)x).Type, true)),
                    Filter = new EnumEqualFilter<Iec104ASDUType>((object x) => (((Views.IEC104ServerEditor.Iec104ServerVariableView)x).Type, true), new EnumeratedFilterValue<Iec104ASDUType>
                    {
                        Options = Enum.GetValues(typeof(Iec104ASDUType)).Cast<Iec104ASDUType>()
                    })
                },
                new ResourceColumnDataGridRules("Iec104ServerVariableView_Group")
                {
                    Priority = 700,  
                    ComparisonKey = Tuple.Create("@Group"),
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(Iec608705104DataPointParameters.GroupProperty),
                    Sort = Sort.Create((object x) => ((int)((Views.IEC104ServerEditor.Iec104ServerVariableView)x).Group, true)),
                    Filter = new EnumEqualFilter<Iec104ASDUReason>((object x) => (((Views.IEC104ServerEditor.Iec104ServerVariableView)x).Group, true), new EnumeratedFilterValue<Iec104ASDUReason>
                    {
                        Options = Enum.GetValues(typeof(Iec104ASDUReason)).Cast<Iec104ASDUReason>()
                    })
                }
            }
        };
    }
}
