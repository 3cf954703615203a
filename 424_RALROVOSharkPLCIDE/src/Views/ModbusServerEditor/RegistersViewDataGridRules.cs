/*
 * Builds the registers grid of the Modbus server editor: its column rules and its default row
 * order, both registered through definition attributes rather than called directly. Each column
 * supplies a header, a cell view cached on the row view through RegisterSubView, and a filter and
 * sort. Their values are read through DpParametersProxy, which extracts the row's
 * ModbusDataPointParameters or reports that none exist. The default sort orders rows by register
 * number via GetWeight, and the two converter fields turn a mapped variable reference into the
 * text that two of the columns filter and sort on.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Controls.Converters;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
    /// <summary>
    /// Holds only static definitions. The converter fields are used only inside lambdas, which run
    /// later during filtering or sorting, not while the rules are being built.
    /// </summary>
    public static class RegistersViewDataGridRules
    {
        /// <summary>
        /// Turns a mapped variable reference into the text the mapped-variable column filters and
        /// sorts on. Convert is called with null target type, parameter and culture, and a
        /// non-string result becomes null through the as cast.
        /// </summary>
        private static VariableModelReferenceConverter m_VariableModelReferenceConverter = new VariableModelReferenceConverter();
        /// <summary>
        /// Same pattern as the field above, but yields the mapped variable's type text for the
        /// "!Type" column.
        /// </summary>
        private static VariableModelReferenceTypeConverter m_VariableModelReferenceTypeConverter = new VariableModelReferenceTypeConverter();

        /// <summary>
        /// The Rules lambda ignores its target and returns the same six columns each time. All of
        /// them share the resource key "ModbusServer_Value", so only ComparisonKey tells them
        /// apart. Each cell view is cached on the row view under a key: the property itself, or,
        /// for the type column, the mapped variable property's name plus "_!Type". That suffix
        /// keeps it from colliding with the mapped-variable cell.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(RegistersView))]
        private static IDefinitionChunk m_rules = new EnumeratedSimpleDataGridRulesGenerator()
        {
            Rules = target => new SimpleDataGridColumnRules[]
            {
                new ResourceColumnDataGridRules("ModbusServer_Value")
                {
                    // Priorities fall from 1000 to 500 in listing order. The register column
                    // filters and sorts on the stored register plus one, so stored 0 appears as 1;
                    // in an unchecked context, stored 65535 would wrap to 0 after the ushort cast.
                    // The function filter offers only HoldingRegister and InputRegister. The note
                    // cell appears only when the row model defines NameProperty; otherwise the
                    // shared UndefinedValueView is shown.
                    Priority = 1000,
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusDataPointParameters.RegisterProperty),
                    ComparisonKey = "RegistersView_Register",
                    CellViewGenerator = (rowmodel, rowview) => RegisterSubView(
                        rowview, ModbusDataPointParameters.RegisterProperty, model => new ElementAddressValueView((Item)model)),
                    Filter = RangeFilter.Create(x => DpParametersProxy(x, modbusDataPointParameters =>
                            (ushort)(ModbusDataPointParameters.RegisterProperty.Get(modbusDataPointParameters) + 1)),
                        new RangeFilterValue<ushort>(new FilterValue<ushort>(), new FilterValue<ushort>())),
                    Sort = Sort.Create(x => DpParametersProxy(x, modbusDataPointParameters =>
                        (ushort)(ModbusDataPointParameters.RegisterProperty.Get(modbusDataPointParameters) + 1))),
                },
                new ResourceColumnDataGridRules("ModbusServer_Value")
                {
                    Priority = 900,
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusDataPointParameters.SimpleTransformProperty),
                    ComparisonKey ="RegistersView_SimpleTransform",
                    CellViewGenerator = (rowmodel, rowview) => RegisterSubView(
                        rowview, ModbusDataPointParameters.SimpleTransformProperty, model => NestedValueView.Create((Item)model, ModbusDataPointParameters.SimpleTransformProperty)),
                    Filter = new EnumEqualFilter<ModbusDataPointSimpleTransform>(x => DpParametersProxy(x, modbusDataPointParameters =>
                        ModbusDataPointParameters.SimpleTransformProperty.Get(modbusDataPointParameters)), new EnumeratedFilterValue<ModbusDataPointSimpleTransform>()),
                    Sort = Sort.Create(x => DpParametersProxy(x, modbusDataPointParameters =>
                        (int)ModbusDataPointParameters.SimpleTransformProperty.Get(modbusDataPointParameters))),
                },
                new ResourceColumnDataGridRules("ModbusServer_Value")
                {
                    Priority = 800,
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusDataPointParameters.ModbusFunctionProperty),
                    ComparisonKey ="RegistersView_ModbusVariableType",
                    CellViewGenerator = (rowmodel, rowview) => RegisterSubView(
                        rowview, ModbusDataPointParameters.ModbusFunctionProperty, model => NestedValueView.Create((Item)model, ModbusDataPointParameters.ModbusFunctionProperty)),
                    Filter = new EnumEqualFilter<ModbusVariableType>(x => DpParametersProxy(x, modbusDataPointParameters =>
                        ModbusDataPointParameters.ModbusFunctionProperty.Get(modbusDataPointParameters)), new EnumeratedFilterValue<ModbusVariableType>(){Options = new []{ModbusVariableType.HoldingRegister, ModbusVariableType.InputRegister}}),
                    Sort = Sort.Create(x => DpParametersProxy(x, modbusDataPointParameters =>
                        (int)ModbusDataPointParameters.ModbusFunctionProperty.Get(modbusDataPointParameters))),
                },
                new ResourceColumnDataGridRules("ModbusServer_Value")
                {
                    Priority = 700,
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusDataPointParameters.MappedVariableProperty),
                    ComparisonKey = "RegistersView_MappedVariable",
                    CellViewGenerator = (rowmodel, rowview) => RegisterSubView(
                        rowview, ModbusDataPointParameters.MappedVariableProperty, model => NestedValueView.Create((Item)model, ModbusDataPointParameters.MappedVariableProperty)),
                    Filter = new ContainFilter<string>(x => DpParametersProxy(x, modbusDataPointParameters =>
                        m_VariableModelReferenceConverter.Convert(ModbusDataPointParameters.MappedVariableProperty.Get(modbusDataPointParameters), null, null, null) as string),
                        new FilterValue<string>()),
                    Sort = Sort.Create(x => DpParametersProxy(x, modbusDataPointParameters =>
                        m_VariableModelReferenceConverter.Convert(ModbusDataPointParameters.MappedVariableProperty.Get(modbusDataPointParameters), null, null, null) as string))
                },
                new ResourceColumnDataGridRules("ModbusServer_Value")
                {
                    Priority = 600,
                    HeaderGenerator = () => "!Type",
                    ComparisonKey = "RegistersView_MappedVariableType",
                    CellViewGenerator = (rowmodel, rowview) => RegisterSubView(
                        rowview, ModbusDataPointParameters.MappedVariableProperty.Name + "_!Type", model => new MappedVarTypeView((Item)model)),
                    Filter = new ContainFilter<string>(x => DpParametersProxy(x, modbusDataPointParameters =>
                        m_VariableModelReferenceTypeConverter.Convert(ModbusDataPointParameters.MappedVariableProperty.Get(modbusDataPointParameters), null, null, null) as string),
                        new FilterValue<string>()),
                    Sort = Sort.Create(x => DpParametersProxy(x, modbusDataPointParameters =>
                        m_VariableModelReferenceTypeConverter.Convert(ModbusDataPointParameters.MappedVariableProperty.Get(modbusDataPointParameters), null, null, null) as string))
                }, new ResourceColumnDataGridRules("ModbusServer_Value")
                {
                    Priority = 500,
                    HeaderGenerator = () => MetadataProperties.DisplayName.Get(ItemProperties.NoteProperty),
                    ComparisonKey = "RegistersView_Note",
                    CellViewGenerator =
                        (rowmodel, rowview) => ItemProperties.NameProperty.IsDefinedFor(rowmodel)
                            ? RegisterSubView(rowview, ItemProperties.NoteProperty,
                                model => ValueView.Create(model, ItemProperties.NoteProperty))
                            : UndefinedValueView.Instance,
                    Filter = RALROVO.ApplicationModel.View.Filtering.Helper.GetFilterForType(ItemProperties.NoteProperty),
                    Sort = RALROVO.ApplicationModel.View.Sorting.Helper.GetSortForType(ItemProperties.NoteProperty)
                }
            }
        };

        /// <summary>
        /// Default order for RegistersView: one ascending sort key taken from GetWeight. The
        /// tuple's true marks every value as present, so rows without parameters get weight 0 and
        /// sort together with register 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_RegistersViewSortMetadata = MetadataDefinition.Create(typeof(RegistersView), MetadataProperties.Sort, new SortBase[]{new Sort<int>(x => (GetWeight(x), true)){SortOrder = 1, SortDirection = System.ComponentModel.ListSortDirection.Ascending}});

        /// <summary>
        /// Gives each column its own sub view on a row, keyed by the object passed in, so one row
        /// view can hold a separate cell view per column.
        /// </summary>
        private static IViewModel RegisterSubView(IViewModel rowview, object key,
            Func<object, IViewModel> subViewFactory)
        {
            // A direct cast, so a row view that does not implement ISubViewContainer throws an
            // InvalidCastException instead of returning null.
            return ((ISubViewContainer) rowview).GetCreateSubView(key, subViewFactory);
        }


        /// <summary>
        /// Sort weight for the default order: the row's stored register number, or 0 when no
        /// register can be found.
        /// </summary>
        private static int GetWeight(object x)
        {
            // Anything other than an editor row view weighs 0.
            if (!(x is ModbusServerEditorItemView modbusServerEditorItemView))
                return 0;

            // Rows that wrap no item also weigh 0.
            if (modbusServerEditorItemView.WrappedItem == null)
                return 0;

            // The parameters are read from the wrapped item; whatever object is stored there is
            // handed on.
            var dataPointParameters = DataPointProperties.DataPointParameters.Get(modbusServerEditorItemView.WrappedItem);

            // Items without data point parameters weigh 0, so they sort alongside register 0.
            if (dataPointParameters == null)
                return 0;

            // Here the raw register is returned, without the +1 that the register column's own
            // filter and sort apply.
            return ModbusDataPointParameters.RegisterProperty.Get(dataPointParameters);
        }

        /// <summary>
        /// Shared by every filter and sort lambda above. It returns the getter's result with true
        /// when the row is an editor row view whose item carries ModbusDataPointParameters, and
        /// default(T) with false otherwise; the false tells the caller no value exists. Example: a
        /// row of another view type with T as ushort yields (0, false), and the getter is never
        /// invoked.
        /// </summary>
        public static (T, bool) DpParametersProxy<T>(object x, Func<ModbusDataPointParameters, T> getter)
        {
            // The type pattern also rejects parameters of any other type, so the getter only ever
            // receives Modbus parameters.
            if (x is ModbusServerEditorItemView modbusServerEditorItemView
                && DataPointProperties.DataPointParameters.Get(modbusServerEditorItemView.WrappedItem) is ModbusDataPointParameters
                    modbusDataPointParameters)
                return (getter(modbusDataPointParameters), true);
            else
                return (default(T), false);
        }
    }
}
