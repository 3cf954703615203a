using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CanServerModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View;

/// <summary>
/// Property grid entries for variables: CAN server inclusion and assigned device per controller.
/// </summary>
public static class PropertyGridRulesCan
{
	// Properties when there is no setting to show.
	static readonly PropertyDefinitionBase[] m_EmptyProperties = Array.Empty<PropertyDefinitionBase>();

	// Properties CAN to be shown on a normal CAN variable
	static readonly PropertyDefinitionBase[] m_AllCanFixProperties = new PropertyDefinitionBase[]
		{
			PropertyGridRulesCanProperties.CanVariableOrder, 
			PropertyGridRulesCanProperties.CanVariableKind
		};

	// This properties will only be shown in this mode.
	[UsedImplicitly, ItemDefinition, DefinitionAttribute(typeof(VariableModel))]
	static readonly SimplePropertyGridPart m_CanEntries = SimplePropertyGridEntryGenerator.Create(
		(targetSource, target) =>
		{
			// Something like controller.a.b.c is selected
			if (!target.All(t => t is VariableModel))
			{
				// A mixed selection gets no CAN entries, not even the fixed ones.
				return m_EmptyProperties;
			}

			// In any other editing mode variables show no CAN entries.
			if (EditingModes.Default.IsCurrent())
			{
				// All controllers
				var controllers = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>();

				// Add Properties CAN server for each controller (including templates)
				var allControllers =
					controllers
						.Select(p => PropertyGridRulesCanProperties.GetCanServerInclusion(p.GetRef()))
						.ToArray();

				// Add Properties CAN server for the controller assigned to the channel.
				allControllers =
					allControllers.Concat(controllers.Select(p => PropertyGridRulesCanProperties.GetCanAssignedDevice(p.GetRef()))).
						ToArray();

				// Order in the grid: one inclusion entry per controller, then one device entry per
				// controller, then the fixed entries.
				return allControllers.Concat(m_AllCanFixProperties);
			}

			return m_EmptyProperties;
		});

	[UsedImplicitly, ItemDefinition, DefinitionAttribute(typeof(VariableModel))]
	static readonly SimplePropertyGridPart m_ValuePropertyRules = new ValuePropertyRulesPropertyGenerator();

	class ValuePropertyRulesPropertyGenerator : SimplePropertyGridRulesGenerator
	{
		// A list of mini-generator. To generate rules for entry.
		static List<Tuple<PropertyDefinitionBase,
			Func<PropertyDefinitionBase, Object, Object,
				SimplePropertyGridRules>>> m_RuleCreator =
			new(10);

		protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop,
			Object targetSource, Object target)
		{
			// Matches the per-controller device entries by name prefix; every other property gets
			// default rules.
			if (prop.Name.StartsWith("CanAssignedDevice.Temporary"))
			{
				return new SimplePropertyGridRules<ItemReference>
				{
					OptionGenerator = x =>
					{
						// The entry's metadata holds the reference to the controller it belongs
						// to.
						var i = (ItemReference)prop.Metadata;

						// The referenced controller must be in the solution.
						if (i.IsResolved)
						{
							// Take all CAN servers.
							var allCanServer =
								((Item)i.Element).Children.OfType<Item>().Where(
									y => y.TypeId == "hw.server.channel" && ChannelProperties.CommunicationProtocol.Get(y).GetType() == typeof(CanServerProtocol));

							// Take all devices.
							return allCanServer.SelectMany(y => y.Children).OfType<Item>().Where(y => y.TypeId == "hw.server.device").Select(y => y.GetRef());
						}
						else
							return Array.Empty<ItemReference>();
					},
					VisibilityPredicate = x =>
					{
						// The device choice shows only when the variable's controller is included,
						// so it must track the inclusion entry.
						var i = (ItemReference)prop.Metadata;

						// The referenced controller must be in the solution.
						if (i.IsResolved)
						{
							// Find metadata of the controller
							var controller = (x as VariableModel).GetRef().GetMetadata();

							// A variable without metadata cannot be included anywhere, so the
							// entry stays hidden.
							if (controller is null)
								return false;

							// Get all CAN servers belonging to controller.
							var includePlc = controller.Get(MetadataPropertiesCan.IncludePlcInCanServer);

							// Visible only when this controller is among the inclusion references;
							// an empty array gives -1 and hides it.
							var indexIncludePlc = Array.IndexOf(includePlc, i);

							if (indexIncludePlc > -1)
								return true;
							else
								return false;
						}
						else
							return false;
					},
					View = new EnumeratedPropertyView<ItemReference>(target, prop),
					Sensitivity = (x, action) =>
					{
						// Register for all CAN servers belonging to controller if changed.
						var i = (ItemReference)prop.Metadata;

						// Re-evaluates visibility when the inclusion for this controller changes;
						// the name must match that entry's property name.
						return ((INotifyPropertyChanged)x).AddPropertyChangedHandler(_ => action(),
							"IncludePlcInCanServer.Temporary" + i.ItemId);
					}
				};
			}

			return new SimplePropertyGridRules<T>();
		}
	}
}
