/*
 * Declares the hardware editor's grid columns through a rules generator registered for HwEditor,
 * producing one column for each entry of a fixed property list. The name column is handled
 * separately: it indents by depth and has the top priority. Every other column takes its priority
 * from a shared counter that falls by 10 per column. Transform-parameter cells are rendered by
 * FormatTransformationParameters, which lists a function block's input arguments and falls back to
 * each variable's initial value when an argument is missing.
 */
using System;
using System.Linq;
using System.Text;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using FilterHelper = RALROVO.ApplicationModel.View.Filtering.Helper;
using SortHelper = RALROVO.ApplicationModel.View.Sorting.Helper;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Solution.Resources;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HwEditor;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class DataGridRulesHwEditor
    {
        /// <summary>
        /// The order here is the order in which rules are produced, and so the order in which the
        /// non-name columns take falling priorities from m_PriorityCounter.
        /// </summary>
        private static PropertyDefinitionBase[] m_HwEditorProperties
            = {
                  ItemProperties.NameProperty,
                  ItemProperties.EnabledProperty,
                  DataPointProperties.CommValueTypeProperty,
                  DataPointProperties.TypeProperty,
                  DataPointProperties.ArrayTypeLength,
                  DataPointProperties.GroupProperty,
                    DataPointProperties.IntervalDataPointProperty,
                                  DataPointProperties.RoleProperty,
                                  DataPointProperties.TransformParametersProperty,
                                  ItemProperties.IdProperty,
                                  ItemProperties.NoteProperty
                              };

        /// <summary>
        /// Each time the generator asks for rules, every property is mapped to exactly one column
        /// rule. ToArray forces the lazy Select, so all rules and all counter decrements happen at
        /// once, in array order.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(HwEditor))]
        private static IDefinitionChunk m_HwEditorRules =
            new EnumeratedSimpleDataGridRulesGenerator
                {
                    Rules = target => m_HwEditorProperties.Select(
                        property =>
                            {
                                // Comparing BaseProperty rather than the property itself means any
                                // property whose base is the name property gets the name-column
                                // layout.
                                if ((property.BaseProperty).Equals(ItemProperties.NameProperty))
                                {
                                    return new ResourceColumnDataGridRules("HwEditor_Name") 

                                            {
                                                Filter = FilterHelper.GetFilterForType(property),
                                                Sort = SortHelper.GetSortForType(property),
                                                ComparisonKey = Tuple.Create(property.Name),
                                                HeaderGenerator = () => MetadataProperties.DisplayName.Get(property) ?? property.ShortName,
                                                CellViewGenerator = (rowmodel, rowview) => ValueView.Create(rowmodel, property),
                                                Priority = 1000,
                                                CellStringFormat = CellStringFormat.Create((HwEditorItemView view) =>
                                            {
                                                var name = view.Name;
                                                // Adds one tab per 15 units of depth, using integer
                                                // division: Depth 30 gives two tabs, and Depth 14
                                                // gives none.
                                                var levelTab = new string('\t', view.Depth / 15);
                                                return $"{levelTab}{name}";
                                            }, CellStringFormat.Create(ItemProperties.NameProperty, false))
                                            };
                                }
                                // Transform parameters need the custom formatter below, while
                                // every other property uses the standard formatter built from the
                                // property itself.
                                Func<object, string> cellStringFormatGen;
                                if (DataPointProperties.TransformParametersProperty.Equals(property))
                                {
                                    cellStringFormatGen = CellStringFormat.Create(DataPointProperties.TransformParametersProperty, FormatTransformationParameters, true);
                                }
                                else
                                {
                                    cellStringFormatGen = CellStringFormat.Create(property, true);
                                }
                                // Non-name columns show UndefinedValueView when the row does not
                                // define the property. Their priorities come from
                                // m_PriorityCounter: the first such column gets 790, the next 780,
                                // and so on.
                                return new ResourceColumnDataGridRules("HwEditor_Value")
                                           {
                                               Filter = FilterHelper.GetFilterForType(property),
                                               Sort = SortHelper.GetSortForType(property),
                                               ComparisonKey = Tuple.Create(property.Name),
                                               HeaderGenerator = () => MetadataProperties.DisplayName.Get(property) ?? property.ShortName,
                                               CellViewGenerator = (rowmodel, rowview) => property.IsDefinedFor(rowmodel) ? ValueView.Create(rowmodel, property) : UndefinedValueView.Instance,
                                               Priority = m_PriorityCounter -= 10,
                                               CellStringFormat = cellStringFormatGen
                                           };
                            }
                        ).ToArray()
                };

        /// <summary>
        /// One resolver is shared by every call to FormatTransformationParameters and supplies
        /// values for inputs that have no usable default argument.
        /// </summary>
        private static readonly RALROVO.SharkPLC.Compiler.STLib.InitialValueResolver m_InitialValueResolver
            = new RALROVO.SharkPLC.Compiler.STLib.InitialValueResolver();

        /// <summary>
        /// This is read only inside the rules lambda, after static initialization has finished, so
        /// the first decrement starts from 800.
        /// </summary>
        private static int m_PriorityCounter = 800;

        /// <summary>
        /// Produces the cell text for a transformation. It returns the plain ToString text, or,
        /// when default arguments exist and the transformation resolves to a function block, a
        /// quoted form such as "T (gain:= 2; mode:= Auto)", where T is that ToString text and the
        /// entries follow the block's variable order.
        /// </summary>
        private static String FormatTransformationParameters(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.TransformParameters transformation)
        {
            String baseResult = transformation.ToString();
            if (transformation.DefaultArguments != null)
            {
                // Anything that does not resolve to a function block keeps the plain ToString
                // text.
                if (transformation.Transformation.GetElementSafe() is FunctionBlockType funcblock)
                {
                    // Copied into a new array so that matched entries can be set to null without
                    // changing DefaultArguments.
                    var args = transformation.DefaultArguments.ToArray();
                    var argString = new StringBuilder();
                    foreach (var variable in funcblock.Variables)
                    {
                        // EN/ENO variables are never listed, and variables that are not inputs or
                        // in-outs are skipped by the kind check below.
                        if (variable.IsEnEno)
                            continue;
                        if (variable.VarKind == Variable.Kind.VarInput || variable.VarKind == Variable.Kind.VarInOut)
                        {
                            String traceResult = null;
                            // Only the first not-yet-used argument whose Name equals this
                            // variable's identifier matches; slots already set to null are passed
                            // over by the null check.
                            var argIdx = Array.FindIndex(args, a => (a != null) && a.Name.Equals(variable.NameIdentifier));
                            if (argIdx != -1)
                            {
                                var arg = args[argIdx];
                                args[argIdx] = null; // this elment should be excluded from the last cycle
                                traceResult = arg.Value;
                            }
                            // A missing argument and an argument with an empty value both fall
                            // back to the variable's resolved initial value.
                            if (String.IsNullOrEmpty(traceResult))
                            {
                                traceResult = (m_InitialValueResolver.GetInitialValue(variable)).ToString();                                
                            }
                            // Strips a leading enum type qualifier, ignoring case: with type Mode,
                            // "Mode#Auto" becomes "Auto", while "Mode#" is kept because nothing
                            // follows the '#'.
                            if (variable.Type is EnumeratedType enumType)
                            {
                                var enType = enumType.FullNameIdentifier.EscapedValue;
                                if (traceResult.StartsWith(enType, StringComparison.InvariantCultureIgnoreCase)
                                    && (traceResult.Length > enType.Length + 1) && (traceResult[enType.Length] == '#'))
                                {
                                    traceResult = traceResult.Substring(enType.Length + 1);
                                }
                            }
                            // Entries are separated by "; " and each is written as name:= value.
                            if (argString.Length > 0)
                                argString.Append("; ");
                            argString.AppendFormat("{0}:= {1}", variable.NameIdentifier.Value, traceResult);
                        }
                    }
                    // If no entry was written, the plain ToString text is returned unquoted.
                    if (argString.Length > 0)
                        baseResult = string.Format("\"{0} ({1})\"", ((object)transformation).ToString(), argString.ToString());
                }
            }
            return baseResult;
        }    
    }
}
