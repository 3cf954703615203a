/*
 * Supplies property-grid rules for controller configuration views: a registered generator answers
 * GenerateRulesFor with the rules for one property. The Channels list gets a dialog editor with a
 * reset action. The web switch and the channel id, user and password fields are shown only when
 * the controller's loaded capabilities report cloud access. Every other property gets empty rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;

namespace RALROVO.SharkPLC.IDE.CloudAccess.Definitions.View
{
	public static class PropertyGridRulesRuntimePartParameters
	{
		/// <summary>
		/// Registered for ControllerConfigurationItemView through the composition attributes; the
		/// field holds the generator whose override below decides the rules.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(ControllerConfigurationItemView))]
		private static SimplePropertyGridPart m_ControllerPropertyGridRules =
			new ControllerPropertyGridRulesGenerator();

		public class ControllerPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(
				ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(CloudAccessNetworkingParameters.Channels))
				{
					// The views are nested. A plain property view is wrapped so that it opens
					// CloudAccessChannelsDialog seeded with the current value and writes the
					// dialog result back through the setter. That is wrapped again with a reset
					// that stores UnsetValue into Channels.
					return new SimplePropertyGridRules<IEnumerable<CloudAccessChannelParameters>>
					{
						View = new ApplicationModel.View.SimplePropertyGrid.ResetPropertyViewWrapper<
							IEnumerable<CloudAccessChannelParameters>>(
							new OpenDialogPropertyViewWrapper<IEnumerable<CloudAccessChannelParameters>>(
								new SimplePropertyView<IEnumerable<CloudAccessChannelParameters>>(target, prop),
								(wrappedItem, rules) => CloudAccessChannelsDialog.Create(
									rules.Getter(wrappedItem)),
								(wrappedItem, rules, result) =>
								{
									rules.Setter(wrappedItem, result);
								},
								(dialog, wrappedItem) =>
								{
								},
								GT._("Cloud Access Channels")),
							obj =>
							{
								((ApplicationModel.Infrastructure.Document.PropertyDefinitionBase)CloudAccessNetworkingParameters.Channels).Set(obj, ApplicationModel.Infrastructure.Document.PropertyDefinitionBase.UnsetValue);
							}),
					};
				}

				if (prop.Equals(CloudAccessWebParameters.CloudAccessWebEnabled))
				{
					return 
						new SimplePropertyGridRules<bool>
						{
							VisibilityPredicate = obj =>
							{
								// Shown only if a controller exists, its hardware capabilities are
								// loaded and the cloud-access entry equals 1; in every other case
								// the field is hidden.
								var controller = (targetSource as ControllerConfigurationItemView).Controller;

								if (controller != null)
								{
									var capabilities = ControllerProperties.HwCapabilities.Get(controller);

									if (capabilities is { Loaded: true })
									{
										return capabilities.TryGetValue("capabilities.communication.remote.cloudaccess.available", 1) == 1;
									}
								}

								return false;
							}
						};
				}

				// Same visibility test as the web switch, shared by all three fields.
				if (prop.Equals(CloudAccessWebParameters.ChannelId) ||
				    prop.Equals(CloudAccessWebParameters.Password) ||
				    prop.Equals(CloudAccessWebParameters.User))
				{
					return
						new SimplePropertyGridRules<string>
						{
							VisibilityPredicate = obj =>
							{
								var controller = (targetSource as ControllerConfigurationItemView).Controller;

								if (controller != null)
								{
									var capabilities = ControllerProperties.HwCapabilities.Get(controller);

									if (capabilities is { Loaded: true })
									{
										return capabilities.TryGetValue("capabilities.communication.remote.cloudaccess.available", 1) == 1;
									}
								}

								return false;
							}
						};
				}

				// Unmatched properties are logged, only in builds that define DEBUG, and get empty
				// rules rather than null.
				Debug.WriteLine("> prop: {0}, targetSource: {1}, target: {2}", prop.Name, targetSource, target);
				return new SimplePropertyGridRules<T>
				{
				};
			}
		}
	}
}
