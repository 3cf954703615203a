/*
 * Supplies the grid layout for the ImportModbusTableTool: a default sort that orders rows by their
 * line number ascending, and a rules generator that returns one of two column sets depending on
 * whether the tool targets coils or registers. The register set adds a Simple Transform column and
 * offers only input and holding registers in the function filter. The coil set drops the transform
 * column and offers only discrete inputs and coils. Each call to the generator builds a fresh
 * column array, so nothing is shared between grids.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Modbus.TableImportExport;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using MetadataProperties = RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;



namespace RALROVO.SharkPLC.IDE.Views.Dialog.ImportModbusTable
{
	/// <summary>
	/// Defines the table presentation of the ImportModbusTableTool.
	/// </summary>
	internal static class ImportModbusTableToolDataGridRules
	{
		/// <summary>
		/// Defines the metadata to sort the table from the beginning.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_SortMetadata = MetadataDefinition.Create(typeof(ImportModbusTableTool),
			MetadataProperties.Sort,
			new SortBase[1]
			{
				new Sort<int>((object x) => (GetWeight(x), true)) { SortOrder = 1, SortDirection = System.ComponentModel.ListSortDirection.Ascending }
			}
		);

		/// <summary>
		/// Defines the rules of the ImportModbusTableTool grid of the 
		/// tool window.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(ImportModbusTableTool))]
		private static readonly IDefinitionChunk s_Rules = new EnumeratedSimpleDataGridRulesGenerator()
		{
			Rules = (object target) =>
			{
				// A target that is not an ImportModbusTableTool gets an empty column list instead
				// of an error, so the generator can be asked about any object.
				if (!(target is ImportModbusTableTool m))
				{
					return Enumerable.Empty<SimpleDataGridColumnRules>();
				}

				// The column set follows the tool's Target; changing Target only takes effect the
				// next time Rules is evaluated.
				switch (m.Target)
				{
					case TableTarget.Coils:
						return CreateCoilRules();
					case TableTarget.Registers:
						return CreateRegisterRules();
					default:
						// Any TableTarget value other than Coils or Registers throws, so adding a
						// new target value requires a matching case here.
						throw new ArgumentException(nameof(m.Target));
				}

			}
		};

		private static int GetWeight(object x) => !(x is ModbusPrototypeItemView item) ? 0 : item.Line;

		/// <summary>
		/// Register columns. Every sort and filter lambda here casts rows to
		/// ModbusRegisterItemView, so all rows must be of that type. The transform filter lists
		/// every ModbusDataPointSimpleTransform value via Enum.GetValues, while the function filter
		/// lists only InputRegister and HoldingRegister. Text columns use a contains filter, and
		/// Retain uses an equality filter with true and false as its options.
		/// </summary>
		private static IEnumerable<SimpleDataGridColumnRules> CreateRegisterRules() =>
		new SimpleDataGridColumnRules[]
		{
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Line")
				{
					// Priorities step down from 1000 to 900 across the columns. Variable and
					// VariableType both use 950, so these two columns tie on priority.
					Priority = 1000,
					ComparisonKey = Tuple.Create("@Line"),
					Sort = Sort.Create<ModbusRegisterItemView, int>((ModbusRegisterItemView item) => (item.Line, true))
				},
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Address")
				{
					Priority = 990,
					ComparisonKey = Tuple.Create("@Address"),
					HeaderGenerator = () => GT._("Starting Register")
				},
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Transform")
				{
					Priority = 980,
					ComparisonKey = Tuple.Create("@Transform"),
					HeaderGenerator = () => GT._("Simple Transform"),
					Sort = Sort.Create<ModbusRegisterItemView, int>((item) => ((int) item.SimpleTransform, true)), 
					Filter = new EnumEqualFilter<ModbusDataPointSimpleTransform>(
						(item) => (((ModbusRegisterItemView)item).SimpleTransform, true),
						new EnumeratedFilterValue<ModbusDataPointSimpleTransform>
						{
							 Options = Enum.GetValues(typeof(ModbusDataPointSimpleTransform))
								 .Cast<ModbusDataPointSimpleTransform>().ToArray()
						}
					)
				},
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Function")
				{
					Priority = 970,
					ComparisonKey = Tuple.Create("@Function"),
					HeaderGenerator = () => MetadataProperties.DisplayName.Get(
						ModbusDataPointParameters.ModbusFunctionProperty),
					Filter = new EnumEqualFilter<ModbusVariableType>(
						(x) => (((ModbusRegisterItemView)x).Function, true),
						new EnumeratedFilterValue<ModbusVariableType>()
						{
							 Options = new []{ ModbusVariableType.InputRegister, ModbusVariableType.HoldingRegister }
						}
					),
					Sort = Sort.Create<ModbusPrototypeItemView, int>((item) => ((int) item.Function, true))
				},
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Variable")
				{
					Priority = 950,
					ComparisonKey = Tuple.Create("@MappedVariable"),
					Sort = new NameStringSort((x) => (((ModbusRegisterItemView)x).Variable, true)),
					Filter = ContainFilter.Create<string>(
						(x) => (((ModbusRegisterItemView)x).Variable, true),
						 null
					),
				}, 
				new ResourceColumnDataGridRules("ModbusPrototypeItem_VariableType")
				{
					Priority = 950,
					ComparisonKey = Tuple.Create("@MappedVariableType"),
					Sort = new NameStringSort((x) => (((ModbusRegisterItemView)x).TypeString, true)),
					Filter = ContainFilter.Create<string>(
						(x) => (((ModbusRegisterItemView)x).TypeString, true),
						 null
					)
				},
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Retain")
				{
					Priority = 900,
					ComparisonKey = Tuple.Create("@Retain"),
					Sort = Sort.Create<bool>((x) => (((ModbusRegisterItemView)x).Retain, true)),
					Filter = EqualFilter.Create<bool>((x) => (((ModbusRegisterItemView)x).Retain, true),
						new EnumeratedFilterValue<bool>{ Options = new[]{ true, false} } ) 
				}
			};

		/// <summary>
		/// Coil columns mirror the register set without the transform column. Lambdas cast rows to
		/// ModbusPrototypeItemView rather than the register view, and the function filter offers
		/// only DiscreteInput and Coil. The address header still reads "Starting Register" here.
		/// </summary>
		private static IEnumerable<SimpleDataGridColumnRules> CreateCoilRules() =>
		new SimpleDataGridColumnRules[]
		{
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Line")
				{
					// The line column sorts on Line, the same key used by the default sort, so
					// sorting by this column ascending reproduces the initial order.
					Priority = 1000,
					ComparisonKey = Tuple.Create("@Line"),
					Sort = Sort.Create<ModbusPrototypeItemView, int>((ModbusPrototypeItemView item) => (item.Line, true))
				},
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Address")
				{
					Priority = 990,
					ComparisonKey = Tuple.Create("@Address"),
					HeaderGenerator = () => GT._("Starting Register")
				},
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Function")
				{
					Priority = 970,
					ComparisonKey = Tuple.Create("@Function"),
					HeaderGenerator = () => MetadataProperties.DisplayName.Get(
						ModbusDataPointParameters.ModbusFunctionProperty),
					Filter = new EnumEqualFilter<ModbusVariableType>(
						(x) => (((ModbusPrototypeItemView)x).Function, true),
						new EnumeratedFilterValue<ModbusVariableType>
						{
							
							Options = new[]{ ModbusVariableType.DiscreteInput, ModbusVariableType.Coil }
						}
					),
					Sort = Sort.Create<ModbusPrototypeItemView, int>((item) =>(
						(int) item.Function,true))
				},
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Variable")
				{
					Priority = 950,
					ComparisonKey = Tuple.Create("@MappedVariable"),
					Sort = new NameStringSort((x) => (((ModbusPrototypeItemView)x).Variable, true)),
					Filter = ContainFilter.Create<string>(
						(x) => (((ModbusPrototypeItemView)x).Variable, true),
						 null
					), 
				}, 
				new ResourceColumnDataGridRules("ModbusPrototypeItem_VariableType")
				{
					Priority = 950,
					ComparisonKey = Tuple.Create("@MappedVariableType"),
					Sort = new NameStringSort((x) => (((ModbusPrototypeItemView)x).TypeString, true)),
					Filter = ContainFilter.Create<string>(
						(x) => (((ModbusPrototypeItemView)x).TypeString, true),
						 null
					)
				},
				new ResourceColumnDataGridRules("ModbusPrototypeItem_Retain")
				{
					Priority = 900,
					ComparisonKey = Tuple.Create("@Retain"),
					Sort = Sort.Create<bool>((x) => (((ModbusPrototypeItemView)x).Retain, true)),
					Filter = EqualFilter.Create<bool>((x) => (((ModbusPrototypeItemView)x).Retain, true),
						new EnumeratedFilterValue<bool>{ Options = new[]{ true, false} } )
				}
		};
	}
}
