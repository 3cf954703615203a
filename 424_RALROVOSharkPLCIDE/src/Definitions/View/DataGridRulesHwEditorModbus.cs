/*
 * Adds Modbus-specific columns to the hardware editor's data grid, but only when the channel of
 * the edited root node uses the Modbus protocol. GenerateModbusRules builds one column rule for
 * each listed data-point property, common group property and write-only group property, each with
 * its own filter, sort, header, cell view and cell string formatter. Data-point columns go through
 * ParametersHelpers with the Data role. Group columns read their values from the row's group item
 * through GroupParameters. The composition attributes register m_HwEditorRules for HwEditor,
 * pairing this generator with the sensitivity from CreateOnProtocolChangedSensitivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HwEditor;

using static RALROVO.SharkPLC.IDE.Definitions.View.DataGridRulesHwEditorGeneric;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	/// <summary>
	/// Defines rules for both Modbus protocol
	/// </summary>
	static class DataGridRulesHwEditorModbus
	{
		#region Rules for both protocol group properties
		/// <summary>
		/// The order of each array sets the order of its columns, because priorities are given out
		/// in sequence while the columns are built.
		/// </summary>
		private static readonly IEnumerable<PropertyDefinitionBase> m_DataPointProperties = new PropertyDefinitionBase[]
		{
			ModbusDataPointParameters.WriteOffsetGapProperty,
			ModbusDataPointParameters.DataOffsetProperty,
			ModbusDataPointParameters.BitOffsetProperty,
			ModbusDataPointParameters.ByteCountProperty,
			ModbusDataPointParameters.ByteOrderProperty
		};

		private static readonly IEnumerable<PropertyDefinitionBase> m_CommonGroupProperties = new PropertyDefinitionBase[]
		{
			ModbusGroupParameters.StartingRegisterProperty,
			ModbusGroupParameters.ModbusFunctionProperty,
			ModbusGroupParameters.ElementQuantityProperty
		};

		/// <summary>
		/// These columns show a value only for groups whose type is WriteOnly; for any other group
		/// the cell formatter returns null.
		/// </summary>
		private static readonly IEnumerable<PropertyDefinitionBase> m_WriteOnlyGroupProperties = new PropertyDefinitionBase[]
		{
			GroupParameters.ChangesOnlyProperty,
			GroupParameters.DoLogicalOrOverlapped
		};

		private static IEnumerable<SimpleDataGridColumnRules> GenerateModbusRules(object target)
		{
			if (target is HwEditor editor && editor.RootNode != null)
			{
				// Takes the nearest ancestor named "channel", or the root node itself, so the
				// protocol can be checked wherever in the tree the editor is rooted.
				var channel = editor.RootNode.ParentsAndSelfFirstOrDefault("channel");
				if(channel != null && ChannelProperties.CommunicationProtocol.Get(channel) == ModbusProtocol.Key)
				{
					// Each column lambda decrements this captured counter by 10. The data-point
					// columns get 490 to 450, the common group columns 440 to 420, and the
					// write-only columns 410 and 400, so earlier lists rank higher.
					int priorityCounter = 500;
					var dataPointProperties = m_DataPointProperties.Select(property => new ResourceColumnDataGridRules("HwEditor_Value")
					{
						Filter = ParametersHelpers.CreateFilter(property, DataPointRole.Data),
						Sort = ParametersHelpers.CreateSort(property, DataPointRole.Data),
						ComparisonKey = Tuple.Create(property.Name),
						HeaderGenerator = () => MetadataProperties.DisplayName.Get(property)
								?? property.ShortName,
						CellViewGenerator = (rowmodel, rowview) => ParametersHelpers.CreateValueView(rowmodel, property, DataPointRole.Data),
						Priority = priorityCounter -= 10,
						CellStringFormat = ParametersHelpers.CreateCellStringFormatter(property, DataPointRole.Data)
					});

					var commonGroupProperties = m_CommonGroupProperties.Select(property => new ResourceColumnDataGridRules("HwEditor_Value")
					{
						Filter = ParametersHelpers.CreateFilter(property, DataPointRole.Data),
						Sort = ParametersHelpers.CreateSort(property, DataPointRole.Data),
						ComparisonKey = Tuple.Create(property.Name),
						HeaderGenerator = () => MetadataProperties.DisplayName.Get(property)
								?? property.ShortName,
						CellViewGenerator = (rowmodel, rowview) => CreateGroupPropertyValueView(rowmodel, property),
						Priority = priorityCounter -= 10,
						CellStringFormat = CreateGroupCellStringFormatter(property)
					});

					var writeOnlyGroupProperties = m_WriteOnlyGroupProperties.Select(property => new ResourceColumnDataGridRules("HwEditor_Value")
					{
						Filter = ParametersHelpers.CreateFilter(property, DataPointRole.Data),
						Sort = ParametersHelpers.CreateSort(property, DataPointRole.Data),
						ComparisonKey = Tuple.Create(property.Name),
						HeaderGenerator = () => MetadataProperties.DisplayName.Get(property)
									?? property.ShortName,
						CellViewGenerator = (rowmodel, rowview) => CreateGroupPropertyValueView(rowmodel, property, true),
						Priority = priorityCounter -= 10,
						CellStringFormat = CreateGroupCellStringFormatter(property, true)
					});

					// ToArray runs the lazy Select lambdas exactly once in concatenation order.
					// Enumerating the sequences again would keep lowering the shared counter and
					// give different priorities.
					return dataPointProperties.Concat(commonGroupProperties).Concat(writeOnlyGroupProperties).ToArray();
				}
			}

			// A target that is not an HwEditor, has no root node, has no channel or uses another
			// protocol gets no extra columns.
			return Enumerable.Empty<SimpleDataGridColumnRules>();
		}

		/// <summary>
		/// Create a Group property view.
		/// </summary>
		/// <param name="rowmodel">Model</param>
		/// <param name="property">Group property</param>
		/// <param name="IsWriteOnlyProperty">IsWriteOnlyProperty</param>
		static IViewModel CreateGroupPropertyValueView(object rowmodel, PropertyDefinitionBase property, Boolean IsWriteOnlyProperty = false)
		{
			// The "as" cast yields null when the row model is not an Item, and that null is passed
			// on to GroupPropertyValueView.Create.
			Item group = rowmodel as Item;
			return GroupPropertyValueView.Create(group, property, IsWriteOnlyProperty);
		}

		/// <summary>
		/// Create a group property CellStringFormatter
		/// </summary>
		/// <param name="property">Group property</param>
		static Func<object, string> CreateGroupCellStringFormatter(PropertyDefinitionBase property, Boolean IsWriteOnlyProperty = false)
		{
			return target =>
			{
				// A missing group, missing GroupParameters or a null property value all produce a
				// null cell string.
				Item group = GetGroup(target);
				if (group != null)
				{
					GroupParameters groupParameters = DataPointProperties.GroupParameters.Get(group);
					if (groupParameters != null)
					{
						// Write-only columns stay blank for groups of any type other than
						// WriteOnly.
						if (IsWriteOnlyProperty == true &&
							DataPointProperties.GroupTypeProperty.Get(group) != GroupTypeEnum.WriteOnly)
						{
							//For a ReadOnly type group we shouldn't display WriteOnly properties!
							return null;
						}

						// The value is read from the group's parameter object rather than from the
						// row itself, then converted to display text with GetLocalized.
						object cellData = property.Get(groupParameters);
						if (cellData != null)
							return cellData.GetLocalized();
					}
				}
				return null;
			};
		}

		/// <summary>
		/// Actual compositional rules generator for Modbus
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(HwEditor))]
		static IDefinitionChunk m_HwEditorRules = new EnumeratedSimpleDataGridRulesGenerator()
		{
			Rules = GenerateModbusRules,
			Sensitivity = CreateOnProtocolChangedSensitivity
		};
		#endregion
	}
}
