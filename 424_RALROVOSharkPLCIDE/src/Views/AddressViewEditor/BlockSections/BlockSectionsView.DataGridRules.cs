/*
 * Declares, through definition attributes, the data grid columns and the default row order for a
 * block sections view. GenerateRules builds the column rules, with priorities from 1000 down to
 * 400, only when the target is a BlockSectionsView. The value, hexadecimal and binary cells each
 * ask the row's sub view container for a view under their own column key. Sorts and filters read
 * section fields by casting rows to BlockSectionView, and ToValueTuple marks rows of other types
 * as invalid rather than throwing.
 */
namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.BlockSections
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using ApplicationModel;
    using ApplicationModel.Definitions.CompositionAttributes;
    using ApplicationModel.Infrastructure;
    using ApplicationModel.Infrastructure.Document;
    using ApplicationModel.View;
    using ApplicationModel.View.Filtering;
    using ApplicationModel.View.Sorting;

    using Compiler.STLib;

    using Core;
    using Core.Extensions;
    using Core.Gettext;

    using Definitions;
    using Definitions.Hw;
    using Definitions.ModelAddressView;
    using Definitions.ModelAddressView.DataModel;
    using Definitions.SolutionModel;

    using Microsoft.Practices.Composite.Presentation.Events;

    using EnumeratedFilterValue = ApplicationModel.View.Filtering.EnumeratedFilterValue<string>;

    using EnumeratedEnumFilterValue = ApplicationModel.View.Filtering.EnumeratedFilterValue<Definitions.Hw.ModbusFunctionCodeEnum>;

    internal static class BlockSectionViewDataGridRules
    {
        /// <summary>
        /// The generator holds GenerateRules as its rule source, and that method receives the
        /// grid's target as a plain object.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(BlockSectionsView))]
        private static readonly IDefinitionChunk rules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = GenerateRules,
        };

        /// <summary>
        /// Default ordering for BlockSectionsView rows is ascending by DefaultOrderIndex, with
        /// every key marked valid; the cast throws if a row is not a BlockSectionView.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        private static readonly MetadataDefinition m_BlockSectionsViewMetadata = MetadataDefinition.Create(
            typeof(BlockSectionsView),
            new object[] {
                MetadataProperties.Sort,
                new SortBase[] {
                    new Sort<int>(x => (((BlockSectionView)x).DefaultOrderIndex, true))
                        {
                            // This is the first and only key of the default sort.
                            SortOrder = 1,
                            SortDirection = ListSortDirection.Ascending,
                        },
                },
            });

        private static IEnumerable<SimpleDataGridColumnRules> GenerateRules(object target)
        {
            // A null target or one of any other type falls through to the empty rule set at the
            // end.
            BlockSectionsView sectionsView = target as BlockSectionsView;
            if (sectionsView != null)
            {
                // Function and Type carry sort and filter rules but have VisibilityPredicate
                // false, so they stay hidden; the Type filter offers the type names of
                // DataBlock.AllSupportedTypes, and LastComm has only a priority and key.
                return new SimpleDataGridColumnRules[]
                {
                    new ResourceColumnDataGridRules("BlockSectionsView_CommTarget")
                    {
                        // The target column is read-only because WriteabilityPredicate always
                        // returns false.
                        Priority = 1000,
                        ComparisonKey = "BlockSectionsView_CommTarget",
                        HeaderGenerator = () =>
                        {
                            // The header depends on the channel's current link protocol, read each
                            // time the header is generated.
                            var linkProtocol = sectionsView.Channel.Get(ChannelProperties.LinkProtocol);
                            switch (linkProtocol)
                            {
                                // Serial lines address a device by its Modbus device address, so
                                // the header reuses that property's display name.
                                case SerialLineLinkProtocol _:
                                    return MetadataProperties.DisplayName.Get(ModbusDeviceParameters.DeviceAddressProperty);

                                case TcpLinkProtocol _:
                                    return GT._("Device");
                            }

                            // Any other protocol, or none, leaves the header blank.
                            return String.Empty;
                        },
                        Sensitivity = action =>
                        {
                            // The header callback is rerun whenever the channel's LinkProtocol
                            // property changes, so switching between serial and TCP relabels the
                            // column.
                            return sectionsView.Channel.AddPropertyChangedHandler(
                                _ => action(),
                                new []
                                {
                                    ChannelProperties.LinkProtocol.Name,
                                });
                        },
                        WriteabilityPredicate = () => false,
                    },

                    new ResourceColumnDataGridRules("BlockSectionsView_StartingElement")
                    {
                        Priority = 900,
                        ComparisonKey = "BlockSectionsView_StartingElement",
                        HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusGroupParameters.StartingRegisterProperty),
                        Sort = Sort.Create<BlockSectionView, uint>(x => ((uint)x.StartingElement, true)),
                        Filter = new RangeFilter<uint>(
                            x =>
                            {
                                // Rows that are not a BlockSectionView come back as (0, false) so
                                // the range filter can tell them apart; a starting element of 40
                                // gives (40, true).
                                var element = ToValueTuple<ushort>(x, view => view.StartingElement);
                                // The ushort is widened to uint to match the RangeFilter<uint> and
                                // the uint sort key; both filter bounds start with empty
                                // FilterValue instances.
                                return ((uint)element.field, element.valid);
                            },
                            new RangeFilterValue<uint>(new FilterValue<uint>(), new FilterValue<uint>())),
                    },

                    new ResourceColumnDataGridRules("BlockSectionsView_Function")
                    {
                        Priority = 800,
                        ComparisonKey = "BlockSectionsView_Function",
                        HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusGroupParameters.ModbusFunctionProperty),
                        Sort = Sort.Create<string>(x => ((x as BlockSectionView).Function.ToString(), true)),
                        Filter = new EnumEqualFilter<ModbusFunctionCodeEnum>(
                            view => (view as BlockSectionView) is var bsview && bsview != null ? (bsview.Function, true) : default,
                            new EnumeratedEnumFilterValue()),
                        VisibilityPredicate = () => false,
                    },

                    new ResourceColumnDataGridRules("BlockSectionsView_Type")
                    {
                        Priority = 700,
                        ComparisonKey = "BlockSectionsView_Type",
                        HeaderGenerator = () => MetadataProperties.DisplayName.Get(DataPointProperties.TypeProperty),
                        Sort = Sort.Create<string>(x => ((x as BlockSectionView).Type.ToString(), true)),
                        Filter = new EqualFilter<string>(
                            view => (view as BlockSectionView) is var bsview && bsview != null
                                ? (ElementaryType.GetTypename(bsview.Type.Type).Value, true)
                                : default,
                            new EnumeratedFilterValue
                                {
                                    Options = DataBlock.AllSupportedTypes.Select(t => ElementaryType.GetTypename(t.Type).Value),
                                }),
                        VisibilityPredicate = () => false,
                    },

                    new ResourceColumnDataGridRules("BlockSectionsView_LastComm")
                    {
                        Priority = 650,
                        ComparisonKey = "BlockSectionsView_LastComm",
                    },

                    new ResourceColumnDataGridRules("BlockSectionsView_Value")
                    {
                        Priority = 600,
                        ComparisonKey = "BlockSectionsView_Value",
                        CellViewGenerator = (rowmodel, rowview) => RegisterSubView(
                            rowview,
                            "BlockSectionsView_Value",
                            _ => BlockSectionValueView.Create((BlockSectionView)rowview, ByteFormat.Custom)),
                    },

                    new ResourceColumnDataGridRules("BlockSectionsView_HexadecimalValue")
                    {
                        Priority = 500,
                        ComparisonKey = "BlockSectionsView_HexadecimalValue",
                        CellViewGenerator = (rowmodel, rowview) =>
                        {
                            // Coil rows get the shared placeholder instead of a hexadecimal value
                            // view, so only byte-array rows show a hex value.
                            if (rowview is CoilSectionView)
                            {
                                return PlaceholderView.Instance;
                            }

                            // The column key keeps this hexadecimal view apart from the Value and
                            // Binary views of the same row.
                            return RegisterSubView(
                                rowview,
                                "BlockSectionsView_HexadecimalValue",
                                _ => BlockSectionValueView.Create((BlockSectionView)rowview, ByteFormat.Hexadecimal));
                        },
                    },

                    new ResourceColumnDataGridRules("BlockSectionsView_BinaryValue")
                    {
                        Priority = 400,
                        ComparisonKey = "BlockSectionsView_BinaryValue",
                        CellViewGenerator = (rowmodel, rowview) =>
                        {
                            // Coil rows get the placeholder here too, as in the hexadecimal
                            // column.
                            if (rowview is CoilSectionView)
                            {
                                return PlaceholderView.Instance;
                            }

                            // The factory closes over the row view and ignores its own argument.
                            return RegisterSubView(
                                rowview,
                                "BlockSectionsView_BinaryValue",
                                _ => BlockSectionValueView.Create((BlockSectionView)rowview, ByteFormat.Binary));
                        },
                    },
                };
            }

            // Non-section targets get no columns at all rather than a partial set.
            return Enumerable.Empty<SimpleDataGridColumnRules>();
        }

        private static IViewModel RegisterSubView(IViewModel rowView, object key, Func<object, IViewModel> factory)
        {
            // The cast throws InvalidCastException when the row view does not implement
            // ModbusServerEditor.ISubViewContainer.
            return ((ModbusServerEditor.ISubViewContainer)rowView).GetCreateSubView(key, factory);
        }

        /// <summary>
        /// Adapts an event definition to the Func&lt;Action, IDisposable&gt; shape: each publish
        /// runs the action and ignores the payload, and the disposable returned is whatever
        /// Subscribe returns.
        /// </summary>
        private static Func<Action, IDisposable> BuildEventSubscription<T>(EventDefinition<T> @event)
        {
            return action => @event.Subscribe(oo => action());
        }

        /// <summary>
        /// Reads a field as (value, valid). A BlockSectionView yields the getter's result with
        /// true; anything else, including null, yields default(T) with false and the getter is
        /// never called.
        /// </summary>
        private static (T field, bool valid) ToValueTuple<T>(object t, Func<BlockSectionView, T> getter)
        {
            if (t is BlockSectionView asd)
            {
                return (getter(asd), true);
            }

            return (default, false);
        }
    }
}
