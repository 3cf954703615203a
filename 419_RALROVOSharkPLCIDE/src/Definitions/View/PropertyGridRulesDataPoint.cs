/*
 * Supplies the property-grid behavior for data point items, through a generator object held in a
 * static field marked with composition attributes under the key "datapoint". For each property the
 * grid asks about, GenerateRulesFor compares it against the known DataPointProperties definitions
 * and returns rules that combine option lists, visibility and writability predicates,
 * getter/setter conversions and layered view wrappers. The Array length and Type rules subscribe
 * to changes of the communication value kind, so those rows are re-evaluated when that kind
 * changes. Any other property gets empty rules.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VariableType = RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRulesDataPoint
    {
        /// <summary>
        /// Single generator instance, reachable only through the attributes on this field.
        /// </summary>
        [ItemDefinition]
        [Definition(new string[]
        {
            "datapoint"
        })]
        private static SimplePropertyGridPart m_STTypeRules = new BasicRulesGenerator();

        public class BasicRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Checks the property against each known definition in turn and returns at the first
            /// match. The returned rules object is typed by the value the grid row edits, which may
            /// differ from T, as in the Type and mapping rows.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(DataPointProperties.CommValueTypeProperty))
                {
                    // The value kind list offers BuiltIn (an analog value) only, even though other kinds are tested
                    // below.
                    return new SimplePropertyGridRules<VariableType>
                    {
                        OptionGenerator = (WrappedItem) => Enumerable.Empty< VariableType>().Concat(VariableType.BuiltIn.Yield()),
                        View = new EnumeratedPropertyView<VariableType>(target, prop)
                    };
                }
                if (prop.Equals(DataPointProperties.ArrayTypeLength))
                {
                    // The array length row is visible only for Array values and re-evaluates when
                    // the value kind changes.
                    return new SimplePropertyGridRules<uint>
                    {
                        VisibilityPredicate = (x) 
                            => DataPointProperties.CommValueTypeProperty.Get(x) == VariableType.Array,
                        Sensitivity = (WrappedItem, action) => EventWeakBinding.Create(
                            (INotifyPropertyChanged)WrappedItem, (x) => action(), new[] { DataPointProperties.CommValueTypeProperty.Name })
                    };
                }
                // The Type row lists only data point types that the parent channel's protocol
                // supports. It is read-only while the value kind is Bit.
                if (prop.Equals(DataPointProperties.TypeProperty))
                {
                    return new SimplePropertyGridRules<LibraryElementViewBase>
                    {
                        WriteabilityPredicate = (x)
                            => DataPointProperties.CommValueTypeProperty.Get(x) != VariableType.Bit,
                        Sensitivity = (WrappedItem, action) => EventWeakBinding.Create(
                            (INotifyPropertyChanged)WrappedItem,
                            (x) =>
                            {
                                // When the value kind turns to Bit (a status) the type is forced to Bool
                                // before the grid refreshes, so the refreshed row already shows
                                // the fixed type; the predicate above then keeps it read-only.
                                if (DataPointProperties.CommValueTypeProperty.Get(x) == VariableType.Bit)
                                {
                                    x.Set(DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Bool));
                                }
                                // The refresh runs on every value kind change, not only a change
                                // to Bit, so writability is re-evaluated when the kind leaves Bit
                                // as well.
                                action();
                            }, 
                            new[] { DataPointProperties.CommValueTypeProperty.Name }),
                        Setter = (tt, value) => { if (value != null) tt.Set(DataPointProperties.TypeProperty, value.WrappedItem); },
                        Getter = (tt) => tt.Get(DataPointProperties.TypeProperty) == null ? null
                        : new LibraryElementViewBase(tt.Get(DataPointProperties.TypeProperty)),
                        OptionGenerator = (WrappedItem) =>
                        {
                            // A data point with no channel among its parents gets an empty option
                            // list, so no type can be picked from the list.
                            var channel = (WrappedItem as Item).ParentsFirstOrDefault("channel");
                            if (channel != null)
                            {
                                var prot = ChannelProperties.CommunicationProtocol.Get(channel);
                                // Options are the types that pass both
                                // SolutionRules.IsDataPointType and the protocol's
                                // IsSupportedDataType, wrapped as views and sorted by
                                // FullNamePlain.
                                return TypeManager.Current.Types
                                    .Where((Type t) => 
                                         SolutionRules.IsDataPointType(t) 
                                         && prot.IsSupportedDataType(t))
                                    .Select((t) => new LibraryElementViewBase(t.GetRef()))
                                    .OrderBy((tv) => tv.FullNamePlain);
                            }
                            else
                                return new LibraryElementViewBase[] { };
                        },
                        View = new EnumeratedPropertyViewWrapper<LibraryElementViewBase>(new SimplePropertyView<LibraryElementViewBase>(target, prop)),
                    };
                }
                // The first option is a parameterless TransformParameters, followed by one entry
                // per type that SolutionRules.IsTransform accepts. The setter stores Clone() of
                // the chosen value, or of a new parameterless instance when null is chosen. The
                // outer wrapper adds a custom editor built by TransformEditor.Create on the
                // unwrapped target.
                if (prop.Equals(DataPointProperties.TransformParametersProperty))
                {
                    return new SimplePropertyGridRules<TransformParameters>
                    {
                        OptionGenerator = (WrappedItem) => new[] {new TransformParameters() }
                            .Concat(TypeManager.Current.Types.Where(SolutionRules.IsTransform)
                                .Select((t) => new TransformParameters(t))).ToArray(),
                        Setter = (x, value) => ((PropertyDefinitionBase)DataPointProperties.TransformParametersProperty).Set(x, (value ?? new TransformParameters()).Clone()),
                        View = new CustomEditorPropertyViewWrapper<TransformParameters>(
                            new EnumeratedPropertyViewWrapper<TransformParameters>(
                                new SimplePropertyView<TransformParameters>(target, prop)),
                            (tt, val) => TransformEditor.Create(
                                SimplePropertyGrid.UnwrapTarget(tt)), true),
                    };
                }
                // Both mapping properties store a sequence of names, but the grid shows only one
                // element. The getter turns the first stored name into a view, for example ["A.B",
                // "C"] shows A.B. The setter writes a one-element array holding the selected
                // element's escaped full name, so setting replaces the whole stored list. Clearing
                // the row stores UnsetValue. The view suggests global variables, allows free
                // editing and offers a reset.
                if (prop.Equals(DataPointProperties.MappingDefinition) || prop.Equals(DataPointProperties.RevMappingDefinition))
                {
                    // The cast goes through object because a PropertyDefinitionBase<T> with an
                    // open T cannot be cast directly to the concrete IEnumerable<string>
                    // definition, even though the Equals checks above match only those properties.
                    var _prop = (PropertyDefinitionBase<IEnumerable<string>>)(object)prop;
                    return new SimplePropertyGridRules<LibraryElementView>
                    {
                        Getter = (tt)
                            => tt.Get(_prop).Select((x)
                                => new LibraryElementView(LibraryElementReference.Create(x))).FirstOrDefault(),
                        Setter = (tt, val) => _prop.Set(tt, val == null ? PropertyDefinitionBase.UnsetValue : new[] { val.WrappedItem.GetFullNameEscaped() }),
                        View = new ResetPropertyViewWrapper<LibraryElementView>(
                                new EditablePropertyViewWrapper<LibraryElementView>(
                                    new SuggestionsPropertyViewWrapper<LibraryElementView>(
                                        new SimplePropertyView<LibraryElementView>(target, prop), SelectorViewFactory.GlobalVariableViewSelector))),
                    };
                }
                // Properties without special handling fall back to the base class's default empty
                // rules.
                return EmptyRules<T>();
            }
        }
    }
}
