/*
 * Supplies the column rules and default sort for the coils view of the Modbus server editor,
 * registered through the definition attributes on its static fields. The grid gets four columns:
 * register, Modbus function, mapped variable and note. Each cell view comes from the row view's
 * sub-view container under that column's property key. Most filters and sorts reach the Modbus
 * parameters through DpParametersProxy, whose flag tells whether a row had any. Rows sort by
 * register, ascending, by default.
 */
using System;
using System.ComponentModel;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Controls.Converters;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using FilterHelper = RALROVO.ApplicationModel.View.Filtering.Helper;
using SortHelper = RALROVO.ApplicationModel.View.Sorting.Helper;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor;

public static class CoilsViewDataGridRules
{
	/// <summary>
	/// One static converter serves the mapped-variable filter and sort for every row, turning the
	/// variable reference into its text.
	/// </summary>
	private static VariableModelReferenceConverter m_VariableModelReferenceConverter = new VariableModelReferenceConverter();

	[ItemDefinition]
	[Definition(new Type[] { typeof(CoilsView) })]
	private static IDefinitionChunk m_rules = new EnumeratedSimpleDataGridRulesGenerator
	{
		Rules = delegate(object target)
		{
			// Array slots set column order; Priority also falls from 1000 to 700 across the four
			// columns.
			SimpleDataGridColumnRules[] columns = new SimpleDataGridColumnRules[4];
			// Filter and sort add 1 to the stored register, so register 0 filters and sorts as 1.
			ResourceColumnDataGridRules registerColumn = new ResourceColumnDataGridRules("ModbusServer_Value")
			{
				Priority = 1000,
				HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusDataPointParameters.RegisterProperty),
				ComparisonKey = "RegistersView_Register",
				CellViewGenerator = (object rowmodel, IViewModel rowview) => RegisterSubView(rowview, ModbusDataPointParameters.RegisterProperty, (object model) => new ElementAddressValueView((Item)model)),
				Filter = RangeFilter.Create((object x) => DpParametersProxy(x, (ModbusDataPointParameters modbusDataPointParameters) => (ushort)(ModbusDataPointParameters.RegisterProperty.Get(modbusDataPointParameters) + 1)), new RangeFilterValue<ushort>(new FilterValue<ushort>(), new FilterValue<ushort>())),
				Sort = Sort.Create((object x) => DpParametersProxy(x, (ModbusDataPointParameters modbusDataPointParameters) => (ushort)(ModbusDataPointParameters.RegisterProperty.Get(modbusDataPointParameters) + 1)))
			};
			columns[0] = registerColumn;
			ResourceColumnDataGridRules functionColumn = new ResourceColumnDataGridRules("ModbusServer_Value")
			{
				Priority = 900,
				HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusDataPointParameters.ModbusFunctionProperty),
				ComparisonKey = "RegistersView_ModbusVariableType",
				CellViewGenerator = (object rowmodel, IViewModel rowview) => RegisterSubView(rowview, ModbusDataPointParameters.ModbusFunctionProperty, (object model) => NestedValueView.Create(model, ModbusDataPointParameters.ModbusFunctionProperty))
			};
			// Yields (function, true) for rows with Modbus parameters and (default, false) for any
			// other row.
			Func<object, (ModbusVariableType, bool)> getter = (object x) => DpParametersProxy(x, (ModbusDataPointParameters modbusDataPointParameters) => ModbusDataPointParameters.ModbusFunctionProperty.Get(modbusDataPointParameters));
			EnumeratedFilterValue<ModbusVariableType> enumeratedFilterValue = new EnumeratedFilterValue<ModbusVariableType>();
			// The filter offers only these two choices.
			enumeratedFilterValue.Options = new ModbusVariableType[2]
			{
				ModbusVariableType.Coil,
				ModbusVariableType.DiscreteInput
			};
			functionColumn.Filter = new EnumEqualFilter<ModbusVariableType>(getter, enumeratedFilterValue);
			// Sorting goes by the enum's integer value, not by its name.
			functionColumn.Sort = Sort.Create((object x) => DpParametersProxy(x, (ModbusDataPointParameters modbusDataPointParameters) => (int)ModbusDataPointParameters.ModbusFunctionProperty.Get(modbusDataPointParameters)));
			columns[1] = functionColumn;
			// The converted text drives a contain filter and the sort; Convert gets null target
			// type, parameter and culture, and any non-string result becomes null through the as
			// cast.
			columns[2] = new ResourceColumnDataGridRules("ModbusServer_Value")
			{
				Priority = 800,
				HeaderGenerator = () => MetadataProperties.DisplayName.Get(ModbusDataPointParameters.MappedVariableProperty),
				ComparisonKey = "RegistersView_MappedVariable",
				CellViewGenerator = (object rowmodel, IViewModel rowview) => RegisterSubView(rowview, ModbusDataPointParameters.MappedVariableProperty, (object model) => NestedValueView.Create(model, ModbusDataPointParameters.MappedVariableProperty)),
				Filter = new ContainFilter<string>((object x) => DpParametersProxy(x, (ModbusDataPointParameters modbusDataPointParameters) => m_VariableModelReferenceConverter.Convert(ModbusDataPointParameters.MappedVariableProperty.Get(modbusDataPointParameters), null, null, null) as string), new FilterValue<string>()),
				Sort = Sort.Create((object x) => DpParametersProxy(x, (ModbusDataPointParameters modbusDataPointParameters) => m_VariableModelReferenceConverter.Convert(ModbusDataPointParameters.MappedVariableProperty.Get(modbusDataPointParameters), null, null, null) as string))
			};
			columns[3] = new ResourceColumnDataGridRules("ModbusServer_Value")
			{
				Priority = 700,
				HeaderGenerator = () => MetadataProperties.DisplayName.Get(ItemProperties.NoteProperty),
				ComparisonKey = "RegistersView_Note",
				CellViewGenerator = delegate(object rowmodel, IViewModel rowview)
				{
					// Rows without a defined Name share the UndefinedValueView instance instead of
					// an editable note cell.
					if (!ItemProperties.NameProperty.IsDefinedFor(rowmodel))
					{
						IViewModel instance = UndefinedValueView.Instance;
						return instance;
					}
					// The note column's filter and sort come from the generic helpers for the Note
					// property, not from DpParametersProxy.
					return RegisterSubView(rowview, ItemProperties.NoteProperty, (object model) => ValueView.Create(model, ItemProperties.NoteProperty));
				},
				Filter = FilterHelper.GetFilterForType(ItemProperties.NoteProperty),
				Sort = SortHelper.GetSortForType(ItemProperties.NoteProperty)
			};
			return columns;
		}
	};

	/// <summary>
	/// Attached as Sort metadata on the CoilsView type: one sort by register id, ascending.
	/// </summary>
	[ItemDefinition]
	[Definition(new Type[] { typeof(Type) })]
	private static readonly MetadataDefinition m_CoilsViewSortMetadata = MetadataDefinition.Create(typeof(CoilsView), MetadataProperties.Sort, new SortBase[1]
	{
		new Sort<int>((object x) => (GetRegisterId(x), true))
		{
			// SortOrder 1 makes this the first sort key.
			SortOrder = 1,
			SortDirection = ListSortDirection.Ascending
		}
	});

	/// <summary>
	/// The explicit cast throws InvalidCastException if the row view does not implement
	/// ISubViewContainer.
	/// </summary>
	private static IViewModel RegisterSubView(IViewModel rowview, object key, Func<object, IViewModel> subViewFactory)
	{
		return ((ISubViewContainer)(object)rowview).GetCreateSubView(key, subViewFactory);
	}

	/// <summary>
	/// Gives 0 for anything that is not an item view or has no data point parameters, so such rows
	/// sort as register 0.
	/// </summary>
	private static int GetRegisterId(object x)
	{
		ModbusServerEditorItemView modbusServerEditorItemView = x as ModbusServerEditorItemView;
		if ((object)modbusServerEditorItemView == null)
		{
			return 0;
		}
		DataPointParameters dataPointParameters = DataPointProperties.DataPointParameters.Get(modbusServerEditorItemView.WrappedItem);
		if ((object)dataPointParameters == null)
		{
			return 0;
		}
		modbusServerEditorItemView.WrappedItem.Parent.Children.IndexOf(modbusServerEditorItemView.WrappedItem);
		return ModbusDataPointParameters.RegisterProperty.Get(dataPointParameters);
	}

	/// <summary>
	/// Returns the wrapped item's position among its parent's children, or 0 when x is not an item
	/// view or the item has no parent.
	/// </summary>
	private static int GetIndexInParent(object x)
	{
		ModbusServerEditorItemView modbusServerEditorItemView = x as ModbusServerEditorItemView;
		if ((object)modbusServerEditorItemView == null)
		{
			return 0;
		}
		TreeModel treeModel = modbusServerEditorItemView.WrappedItem.Parent;
		if ((object)treeModel == null)
		{
			return 0;
		}
		return treeModel.Children.IndexOf(modbusServerEditorItemView.WrappedItem);
	}

	/// <summary>
	/// Wraps a getter so filters and sorts work on any row object, Modbus or not.
	/// </summary>
	public static (T, bool) DpParametersProxy<T>(object x, Func<ModbusDataPointParameters, T> getter)
	{
		if (x is ModbusServerEditorItemView)
		{
			// The getter runs only when the parameters are ModbusDataPointParameters; otherwise
			// the result is (default(T), false), for example (0, false) when T is ushort.
			if (DataPointProperties.DataPointParameters.Get(((ModbusServerEditorItemView)x).WrappedItem) is ModbusDataPointParameters arg)
			{
				return (getter(arg), true);
			}
		}
		return (default(T), false);
	}
}
