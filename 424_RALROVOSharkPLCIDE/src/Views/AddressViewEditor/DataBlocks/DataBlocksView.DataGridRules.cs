/*
 * Declares the column rules and default row order for the data-blocks grid. The static `rules`
 * chunk pairs GenerateRules with a sensitivity hook on the channel's LinkProtocol property, so the
 * grid can rebuild its columns when the protocol changes. GenerateRules yields one rule per
 * column, with priorities falling from 1000 to 300 in the order they are yielded. Editable columns
 * are writable only while the default editing mode is current, and they subscribe to editing-mode
 * changes so that writability is checked again. The helpers at the end build sub-views, event
 * subscriptions and value-validity tuples.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.ModbusServerEditor;

namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.DataBlocks
{
    internal static class DataBlocksViewDataGridRules
    {
        /// <summary>
        /// The sensitivity casts the target to DataBlocksView and returns the handle from
        /// AddPropertyChangedHandler, which fires the supplied action whenever LinkProtocol changes
        /// on the channel.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (DataBlocksView))]
        static IDefinitionChunk rules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = GenerateRules,
            Sensitivity = (x, action) => ((DataBlocksView) x).Channel.AddPropertyChangedHandler(_ => action(), ChannelProperties.LinkProtocol.Name)
        };

        /// <summary>
        /// Gives rows a default ascending sort by IndexInParent with SortOrder 1, so blocks first
        /// appear in their parent's order. The `as` cast means any row that is not a DataBlockView
        /// is not handled here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_DataBlocksViewMetadata =
            MetadataDefinition.Create(typeof(DataBlocksView), MetadataProperties.Sort, new SortBase[] { new Sort<int>(x => ((x as DataBlockView).IndexInParent, true)) { SortDirection = ListSortDirection.Ascending, SortOrder = 1 } });

        /// <summary>
        /// Yields nothing unless the target is a DataBlocksView. The iterator is lazy, so each
        /// enumeration builds fresh rule objects.
        /// </summary>
        private static IEnumerable<SimpleDataGridColumnRules> GenerateRules(object target)
        {
            var blocksView = target as DataBlocksView;
            if (blocksView != null)
            {
                // The header and the sort are chosen from the link protocol read when this rule is
                // built. A serial line shows the device-address display name and sorts by
                // SerialCommTarget. TCP shows a localized "Device" header with no sort. Any other
                // protocol gives an empty header. Sensitivity joins the editing-mode and protocol
                // subscriptions into one disposable.
                yield return new ResourceColumnDataGridRules("DataBlocksView_CommTarget")
                {
                    Priority = 1000,
                    ComparisonKey = "DataBlocksView_CommTarget",
                    WriteabilityPredicate = () => EditingModes.Default.IsCurrent(),
                    CellViewGenerator = (model, view) =>
                                        {
                                            var dbv = view as DataBlockView;
                                            // The sub-view is registered on the row under the key
                                            // "CommTargetView", so the factory runs through the
                                            // row's container. Rows that are not DataBlockView get
                                            // the shared placeholder instead.
                                            return dbv != null ? RegisterSubView(view, "CommTargetView", _ => new CommTargetView(dbv)) : PlaceholderView.Instance;
                                        },
                    HeaderGenerator = () => blocksView.Channel.Get(ChannelProperties.LinkProtocol) is SerialLineLinkProtocol ? MetadataProperties.DisplayName.Get(ModbusDeviceParameters.DeviceAddressProperty) : blocksView.Channel.Get(ChannelProperties.LinkProtocol) is TcpLinkProtocol ? GT._("Device") : String.Empty,
                    Sort = blocksView.Channel.Get(ChannelProperties.LinkProtocol) is SerialLineLinkProtocol ? Sort.Create((DataBlockView v) => (v.CommTarget as SerialCommTarget, true)) : null,
                    Sensitivity = action => CompoundDisposable.Create(ApplicationEvents.EditingModeChangedEvent.Subscribe(_ => action()), blocksView.Channel.AddPropertyChangedHandler(_ => action(), ChannelProperties.LinkProtocol.Name))
                };
                // StartingElement is a ushort, widened to uint for sorting and for the range
                // filter. For example, a value of 40 becomes (40u, true). The range filter starts
                // with two empty bounds.
                yield return new ResourceColumnDataGridRules("DataBlocksView_StartingElement")
                {
                    Priority = 900,
                    ComparisonKey = "DataBlocksView_StartingElement",
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusGroupParameters.StartingRegisterProperty),
                    Sort = Sort.Create((DataBlockView x) => ((uint) x.StartingElement, true)),
                    Filter = new RangeFilter<uint>(x => ToValueTuple<ushort>(x, view => view.StartingElement).Apply((k, b) => ((uint) k, b)), new RangeFilterValue<uint>(new FilterValue<uint>(), new FilterValue<uint>())),
                    WriteabilityPredicate = () => EditingModes.Default.IsCurrent(),
                    Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent)
                };
                // Handled the same way as the starting-element column: ElementCount is widened
                // from ushort to uint for the sort and the open range filter.
                yield return new ResourceColumnDataGridRules("DataBlocksView_ElementCount")
                {
                    Priority = 800,
                    ComparisonKey = "DataBlocksView_ElementCount",
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusGroupParameters.ElementQuantityProperty),
                    Sort = Sort.Create((DataBlockView view) => ((uint) view.ElementCount, true)),
                    Filter = new RangeFilter<uint>(x => ToValueTuple<ushort>(x, view => view.ElementCount).Apply((k, b) => ((uint) k, b)), new RangeFilterValue<uint>(new FilterValue<uint>(), new FilterValue<uint>())),
                    WriteabilityPredicate = () => EditingModes.Default.IsCurrent(),
                    Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent)
                };
                // The sort compares the enum's string name, so rows are ordered alphabetically by
                // name and not by numeric code. The filter marks non-DataBlockView rows invalid
                // with (default, false).
                yield return new ResourceColumnDataGridRules("DataBlocksView_Function")
                {
                    Priority = 700,
                    ComparisonKey = "DataBlocksView_Function",
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusGroupParameters.ModbusFunctionProperty),
                    Sort = Sort.Create(x => ((x as DataBlockView).Function.ToString(), true)),
                    Filter = new EnumEqualFilter<ModbusFunctionCodeEnum>(view => view is DataBlockView dbv ? (dbv.Function, true) : (default(ModbusFunctionCodeEnum), false), new EnumeratedFilterValue<ModbusFunctionCodeEnum>()),
                    WriteabilityPredicate = () => EditingModes.Default.IsCurrent(),
                    Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent)
                };
                // Filtering compares type-name strings. The offered options come from
                // DataBlock.AllSupportedTypes through a lazy Select, evaluated when the options
                // are enumerated.
                yield return new ResourceColumnDataGridRules("DataBlocksView_Type")
                {
                    Priority = 600,
                    ComparisonKey = "DataBlocksView_Type",
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(DataPointProperties.TypeProperty),
                    Sort = Sort.Create(x => ((x as DataBlockView).Type.ToString(), true)),
                    Filter = new EqualFilter<string>(view => view is DataBlockView dbv ? (ElementaryType.GetTypename(dbv.Type.Type).Value, true) : (null, false), new EnumeratedFilterValue<string>
                    {
                        Options = DataBlock.AllSupportedTypes.Select(t => ElementaryType.GetTypename(t.Type).Value)
                    }),
                    WriteabilityPredicate = () => EditingModes.Default.IsCurrent(),
                    Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent)
                };
                // Has a header and edit rules but no sort or filter.
                yield return new ResourceColumnDataGridRules("DataBlocksView_ByteOrder")
                {
                    Priority = 500,
                    ComparisonKey = "DataBlockView_ByteOrder",
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusDataPointParameters.ByteOrderProperty),
                    WriteabilityPredicate = () => EditingModes.Default.IsCurrent(),
                    Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent)
                };
                // Offers a filter on CommEnabled with both true and false as options. No
                // writability predicate or sensitivity is set for this column.
                yield return new ResourceColumnDataGridRules("DataBlocksView_Communication")
                {
                    Priority = 450,
                    ComparisonKey = "DataBlocksView_Communication",
                    Filter = EqualFilter.Create<bool>(x => x is DataBlockView v ? (v.CommEnabled, true) : (false, false), new EnumeratedFilterValue<bool> { Options = new [] { true, false } })
                };
                // This column and the two count columns below set only a priority and a comparison
                // key: no header generator, sort, filter or writability predicate.
                yield return new ResourceColumnDataGridRules("DataBlocksView_BlockStatus")
                {
                    Priority = 425,
                    ComparisonKey = "DataBlocksView_BlockStatus"
                };
                yield return new ResourceColumnDataGridRules("DataBlocksView_OkCount")
                {
                    Priority = 400,
                    ComparisonKey = "DataBlock_OkCount"
                };
                yield return new ResourceColumnDataGridRules("DataBlocksView_ErrorCount")
                {
                    Priority = 300,
                    ComparisonKey = "DataBlock_ErrorCount"
                };
            }
        }

        /// <summary>
        /// Casts the row to ISubViewContainer, which throws InvalidCastException if the row does
        /// not implement it, then passes the key and factory to GetCreateSubView.
        /// </summary>
        private static IViewModel RegisterSubView(IViewModel rowView, object key, Func<object, IViewModel> factory) => ((ISubViewContainer) rowView).GetCreateSubView(key, factory);
        /// <summary>
        /// The returned function subscribes to the event, ignores its payload and runs the action.
        /// It hands back the subscription so the caller can dispose of it.
        /// </summary>
        private static Func<Action, IDisposable> BuildEventSubscription<T>(EventDefinition<T> @event) => action => @event.Subscribe(oo => action());
        /// <summary>
        /// Returns the getter's value with IsValid true for a DataBlockView, and otherwise returns
        /// the default value with IsValid false, so filters can skip rows of other kinds.
        /// </summary>
        private static (T Value, bool IsValid) ToValueTuple<T>(object t, Func<DataBlockView, T> getter) => t is DataBlockView dbv ? (getter(dbv), true) : (default, false);
    }
}
