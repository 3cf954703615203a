/*
 * Keeps the solution model consistent as items are added, removed and edited. Static fields
 * subscribe to the solution's item-added and item-removed events when the class is initialized.
 * Most handlers attach per-item property or collection handlers and keep the returned IDisposable
 * in an item property, so adding the same item again does not attach a second handler. Channels
 * and devices get their link parameters rebuilt when the link protocol changes, groups create and
 * remove attribute data points named after them, and data points are tied to their group through
 * MatchItems. Controllers get connection parameters that match their connection type, and their
 * stored watch entries are restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Definitions.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
	internal static class SolutionModelRules
	{

		/// <summary>
		/// Replaces the stored ConnectionParameters with a new instance for the group's current
		/// connection type when none is stored or the stored TypeId differs; a matching instance is
		/// kept. Runs when a controller is added and again on each ConnectionType change.
		/// </summary>
		static void ValidateUpdateConnectionParametersDefinition(ConnectionParametersGroup cpg)
		{
			ConnectionParameters pars = ConnectionParametersGroup.ConnectionParametersDefinition.Get(cpg);
			if (pars == null || (pars.TypeId != ConnectionParametersGroup.ConnectionTypeProperty.Get(cpg)))
			{
				ConnectionParametersGroup.ConnectionParametersDefinition.Set(cpg, new ConnectionParameters(ConnectionParametersGroup.ConnectionTypeProperty.Get(cpg)));
			}
		}

		/// <summary>
		/// Links a data point to the group named by its Group property within the same device. If a
		/// matching group exists, MatchItems with Set points the data point's overrides at it. If
		/// the name matches no group, the previously linked group, if any, is released with Reset.
		/// An empty name, or an undo/redo in progress, changes nothing.
		/// </summary>
		static void OnDataPointAdd(Item device, Item datapoint)
		{
			if (device.GetContext().IsPerformingUndoRedo())
				return;

			var groupid = DataPointProperties.GroupProperty.Get(datapoint);

			if (!String.IsNullOrEmpty(groupid))
			{
				// Only group children are searched, and the first one with that name wins.
				var group = device.Children.OfType<Item>().WhereIsItem("group").FirstOrDefault(x => ItemProperties.NameProperty.Get(x) == groupid);

				if (group == null)
				{
					var previousGroup = DataPointProperties.GroupReferenceProperty.Get(datapoint).Target;
					if (previousGroup != null)
						MatchItems(datapoint, previousGroup, null, MatchType.Reset);
				}
				else
				{
					MatchItems(datapoint, group, null, MatchType.Set);
				}
			}
		}

		/// <summary>
		/// Per-channel LinkProtocol change subscription; a non-null value means it is already
		/// attached.
		/// </summary>
		[ItemDefinition]
		[Definition("channel")]
		[Definition("hw.server.channel")]
		static readonly PropertyDefinitionBase<IDisposable> ChannelPropertyChangedSubscriptionProperty;

		[EventSubscription]
		static readonly IDisposable ChannelAdded = SolutionEvents.ItemAddedEvent.Subscribe(
			filter: x => (x.IsItem("channel") || x.IsItem("hw.server.channel")) && !x.GetContext().IsPerformingUndoRedo(),
			action: x =>
			{
				// On a LinkProtocol change, each device under the channel has its link parameters
				// checked against the new protocol.
				if (ChannelPropertyChangedSubscriptionProperty.Get(x) == null)
				{
					ChannelPropertyChangedSubscriptionProperty.Set(x, x.AddPropertyChangedHandler(channel =>
					{
						foreach (var device in channel.Children)
						{
							CheckLinkParameters(channel, (Item)device);
						}
					}, ChannelProperties.LinkProtocol.Name));
				}

				// A child already in the Attribute device role means the attributes device exists,
				// so it is not created a second time.
				if (x.Children.Any(child => DeviceProperties.DeviceRoleProperty.Get(child) == DeviceRole.Attribute))
					return;

				// The Attributes device with commerror, timestamp and priorityrefresh points is
				// built only when IsItem("channel") is true.
				if (x.IsItem("channel"))
				{

					var attributeDevice = (Item)m_Factory.Create("device",
						ItemProperties.NameProperty, "Attributes",
						DeviceProperties.DeviceRoleProperty, DeviceRole.Attribute,
						m_Factory.Create("datapoint",
							ItemProperties.NameProperty, "commerror",
							DataPointProperties.RoleProperty, DataPointRole.Attribute,
							DataPointProperties.AttributeRoleProperty, DataPointAttributeRole.Error,
							DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Bool),
							DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn),
						m_Factory.Create("datapoint",
							ItemProperties.NameProperty, "timestamp",
							DataPointProperties.RoleProperty, DataPointRole.Attribute,
							DataPointProperties.AttributeRoleProperty, DataPointAttributeRole.Timestamp,
							DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Dt),
							DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.DateAndTime),
						m_Factory.Create("datapoint",
							ItemProperties.NameProperty, "priorityrefresh",
							DataPointProperties.RoleProperty, DataPointRole.Attribute,
							DataPointProperties.AttributeRoleProperty, DataPointAttributeRole.PriorityRefresh,
							DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Bool),
							DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn)
					);

					x.Children.Add(attributeDevice);
				}

			});

		[ItemDefinition]
		[Definition("terminalChannel")]
		static readonly PropertyDefinitionBase<IDisposable> TerminalChannelPropertyChangedSubscriptionProperty;

		[EventSubscription]
		static readonly IDisposable TerminalChannelAdded = SolutionEvents.ItemAddedEvent.Subscribe(
			filter: x => x.IsItem("terminalChannel") && !x.GetContext().IsPerformingUndoRedo(),
			action: x =>
			{
				// Same pattern as for channels, but the parameters live in the terminal-assigned
				// device property and are checked inline.
				if (TerminalChannelPropertyChangedSubscriptionProperty.Get(x) == null)
				{
					TerminalChannelPropertyChangedSubscriptionProperty.Set(x, x.AddPropertyChangedHandler(channel =>
					{
						var prot = TerminalChannelProperties.CommunicationProtocol.Get(channel);
						var linkProtocol = TerminalChannelProperties.LinkProtocol.Get(channel);

						foreach (Item device in channel.Children)
						{
							var pars = TerminalAssignedDeviceProperties.LinkProtocolParameters.Get(device);
							if (pars == null || pars.DefiningProtocol != linkProtocol)
							{
								// A new parameter object for the link protocol is stored first,
								// then initialized by the communication protocol together with the
								// property that holds it.
								pars = DevicePrototypeFactory.Current.GetNewDeviceParams(linkProtocol);
								TerminalAssignedDeviceProperties.LinkProtocolParameters.Set(device, pars);
								prot.InitializeParameters(linkProtocol, pars, TerminalAssignedDeviceProperties.LinkProtocolParameters);
							}
						}

					}, TerminalChannelProperties.LinkProtocol.Name));
				}
			}
			);

		[ItemDefinition]
		[Definition("controller")]
		static readonly PropertyDefinitionBase<IDisposable> ConnectionTypeChangedHandlerSubscriptionProperty;

		[EventSubscription]
		static readonly IDisposable PlcAdded =
			SolutionEvents.ItemAddedEvent.Subscribe(
				filter: x => x.IsItem("controller"),
				action: x =>
				{
					// The group is brought in line with its connection type at once, and again
					// whenever that type changes.
					ConnectionParametersGroup cpg = ControllerProperties.ConnectionParamsGroup.Get(x);
					ValidateUpdateConnectionParametersDefinition(cpg);
					// The subscription is stored on the connection parameters group rather than on
					// the controller, and it is set on every controller add without a null check.
					ConnectionTypeChangedHandlerSubscriptionProperty.Set(
						cpg,
						cpg.AddPropertyChangedHandler(ValidateUpdateConnectionParametersDefinition,
						ConnectionParametersGroup.ConnectionTypeProperty.Name));
				});

		[EventSubscription]
		static readonly IDisposable PlcRemoved =
		SolutionEvents.ItemRemovedEvent.Subscribe(
			filter: x => x.IsItem("controller"),
			action: x => { ReferencesManager.Update(); });

		[EventSubscription]
		static readonly IDisposable LoadedWatchesAdded =
			SolutionEvents.ItemAddedEvent.Subscribe(
				filter: x => x.IsItem("controller"),
				action: async x =>
				{
					// The added item is itself a controller, so this resolves to the item unless
					// no controller is found.
					var controller = x.ParentsAndSelfFirstOrDefault("controller");

					if (controller == null)
						return;

					var watchTool = GlobalContext.LookupManager.GlobalLookup["Watch_Tool_Window"].FirstOrDefault() as Watch;

					if (watchTool == null)
						return;

					var persistentWatches = ControllerProperties_Watches.PersistentWatchesProperty.Get(controller);

					if (persistentWatches == null)
						return;

					// During the Open command the handler attaches to the command context and
					// waits for the references manager to report an update. It then moves back
					// into the UI context before the watch window's children are changed.
					if (CommandContext.Current != null && CommandContext.Current.Command == BaseCommands.Open)
					{
						await CommandContext.Current.AttachConfigureAwait();

						await ApplicationEvents.ReferencesManagerUpdatedEvent.WaitOneAsync().ConfigureAwait().NoContext();

						await GlobalContext.UIContext.MoveInto();
					}

					// A reference whose Element is null is skipped and still stays in the
					// persistent list.
					foreach (var varRef in persistentWatches)
					{
						var variableModel = varRef.Element;

						if (variableModel != null)
						{
							WatchVariableView wVarView = new WatchVariableView(variableModel, controller);
							watchTool.Children.Add(wVarView);
						}
					}
				});

		[ItemDefinition]
		[Definition("device")]
		[Definition("hw.server.device")]
		static readonly PropertyDefinitionBase<IDisposable> DeviceChildrenAddedRemovedSubscriptionProperty;

		[EventSubscription]
		static readonly IDisposable DeviceAdded = SolutionEvents.ItemAddedEvent.Subscribe(
			filter: x => (x.IsItem("device") || x.IsItem("hw.server.device")) && !x.GetContext().IsPerformingUndoRedo(),
			action: x =>
			{
				// The collection handlers reach the device through wx.Target instead of capturing
				// x.
				var wx = DefferedExtensions.AsWeakKey(x);
				if (DeviceChildrenAddedRemovedSubscriptionProperty.Get(x) == null)
				{
					// Added data points go through OnDataPointAdd, and added or removed groups go
					// through OnGroupAddRemove with rename false; removed data points are not
					// handled here.
					DeviceChildrenAddedRemovedSubscriptionProperty.Set(x, x.Children.AddCollectionChangedHandler(
					   added =>
					   {
						   if (added.IsItem("datapoint"))
							   OnDataPointAdd(wx.Target, (Item)added);
						   else if (added.IsItem("group"))
							   OnGroupAddRemove(wx.Target, (Item)added, false, true);
					   },
					   removed =>
					   {
						   if (removed.IsItem("group"))
							   OnGroupAddRemove(wx.Target, (Item)removed, false, false);
					   }));
				}

				// Compares the exact TypeId, unlike the IsItem filter. First needs a channel or
				// hw.server.channel ancestor and throws if there is none.
				if (x.TypeId == "device" || x.TypeId == "hw.server.device")
				{
					CheckLinkParameters((Item)x.Parents().First(parent => parent.IsItem("channel") || parent.IsItem("hw.server.channel")), x);
				}

				// Data points the device already holds are linked to their groups at once.
				foreach (Item datapoint in x.Children.WhereIsItem("datapoint"))
				{
					OnDataPointAdd(x, datapoint);
				}

				if (ParentPropertyChangedHandlerSubscriptionProperty.Get(x) == null)
				{
					// On a PrototypeRef change, IsGeneric is refreshed on the device and on each
					// child.
					ParentPropertyChangedHandlerSubscriptionProperty.Set(x, x.AddPropertyChangedHandler(device =>
												 {
													 DeviceProperties.IsGeneric.Refresh(device);

													 foreach (var datapoint in device.Children)
													 {
														 DeviceProperties.IsGeneric.Refresh(datapoint);
													 }
												 }, DeviceProperties.PrototypeRef.Name));
				}
			}
			);

		[ItemDefinition]
		[Definition("group")]
		[Definition("datapoint")]
		static readonly PropertyDefinitionBase<IDisposable> GroupNameChangedHandlerSubscriptionProperty;

		[EventSubscription]
		static readonly IDisposable GroupAdded =
			SolutionEvents.ItemAddedEvent.Subscribe(
			   filter: x => (x.IsItem("group") || x.IsItem("datapoint")) && !x.GetContext().IsPerformingUndoRedo(),
			   action: x =>
			   {
				   // A group listens for name changes and a data point for Group property changes;
				   // both kinds share one subscription property.
				   if (GroupNameChangedHandlerSubscriptionProperty.Get(x) == null)
				   {
					   if (x.IsItem("group"))
					   {
						   GroupNameChangedHandlerSubscriptionProperty.Set(x, x.AddPropertyChangedHandler(
							   group =>
							   {
								   if (group.Parent is Item)
								   {
									   // A rename runs as a removal pass and then an add pass. The
									   // removal pass finds data points by their group reference,
									   // posts removal of the old attribute points and writes the
									   // new name into their Group property. The add pass then
									   // finds them by that new name and posts new attribute
									   // points. With rename true, MatchItems is not called, so
									   // existing group references stay.
									   OnGroupAddRemove((Item)group.Parent, group, true, false);
									   OnGroupAddRemove((Item)group.Parent, group, true, true);
								   }
							   },
								ItemProperties.NameProperty.Name));
					   }
					   else
						   GroupNameChangedHandlerSubscriptionProperty.Set(x, x.AddPropertyChangedHandler(
							   dp =>
							   {
								   if (dp.Parent is Item)
								   {
									   OnDataPointAdd((Item)dp.Parent, dp);
								   }
							   },
								DataPointProperties.GroupProperty.Name));
				   }
			   });

		[ItemDefinition]
		[Definition("datapoint")]
		static readonly PropertyDefinitionBase<IDisposable> TransformTypeChangedHandlerSubscriptionProperty;

		/// <summary>
		/// Per-device PrototypeRef change subscription read and set in DeviceAdded.
		/// </summary>
		[ItemDefinition]
		[Definition("device")]
		static readonly PropertyDefinitionBase<IDisposable> ParentPropertyChangedHandlerSubscriptionProperty;

		/// <summary>
		/// Factory that builds the attribute devices and data points.
		/// </summary>
		static Factory m_Factory;

		/// <summary>
		/// All non-internal, writable property definitions, gathered once on first use.
		/// </summary>
		static Lazy<IEnumerable<PropertyDefinitionBase>> m_PropgridProperties = new Lazy<IEnumerable<PropertyDefinitionBase>>(
			() => DefinitionManager.Current.Properties.Where(x => !x.IsInternalCategory && !x.IsReadonly).ToArray());

		/// <summary>
		/// Definitions whose values on the overriding item are read as GroupParameters in
		/// MatchItems.
		/// </summary>
		static Lazy<IEnumerable<PropertyDefinitionBase>> m_PropgridGroupsParametersProperties;

		/// <summary>
		/// Definitions whose values on the overridden item are read as Parameters in MatchItems.
		/// </summary>
		static Lazy<IEnumerable<PropertyDefinitionBase>> m_PropgridParametersProperties;

		/// <summary>
		/// Subset flagged Overridable; MatchItems redirects these to the overriding item.
		/// </summary>
		static Lazy<IEnumerable<PropertyDefinitionBase>> m_PropgridOverridableProperties = new Lazy<IEnumerable<PropertyDefinitionBase>>(
			() => m_PropgridProperties.Value.Where(p => p.Flags.HasFlag(PropertyFlags.Overridable)).ToArray());

		/// <summary>
		/// Makes the device's link parameters match the channel's link protocol. Parameters are
		/// rebuilt only when they are missing or were built for another protocol. Skipped during
		/// undo/redo.
		/// </summary>
		static void CheckLinkParameters(Item channel, Item device)
		{
			if (device.GetContext().IsPerformingUndoRedo())
				return;

			Protocol prot = ChannelProperties.CommunicationProtocol.Get(channel);
			Protocol linkProtocol = ChannelProperties.LinkProtocol.Get(channel);
			var pars = DeviceProperties.DeviceLinkParameters.Get(device);
			if (pars == null || pars.DefiningProtocol != linkProtocol)
			{
				/*Remove property and recreate it, opening of project sends Changed notification synchronously this is a workaround*/
				DeviceProperties.DeviceLinkParameters.Set(device, PropertyDefinitionBase.UnsetValue);
				// After the unset, the property is read again. A new object is built only if that
				// value still does not match the link protocol.
				pars = DeviceProperties.DeviceLinkParameters.Get(device);

				if (pars == null || pars.DefiningProtocol != linkProtocol)
				{
					pars = DevicePrototypeFactory.Current.GetNewDeviceParams(linkProtocol);
					DeviceProperties.DeviceLinkParameters.Set(device, pars);
					prot.InitializeParameters(linkProtocol, pars, DeviceProperties.DeviceLinkParameters);
				}
			}
		}

		/// <summary>
		/// Keeps a group's attribute data points and its member links in step with the group. An
		/// add creates the attribute points and links members. A removal deletes non-Data points
		/// that reference the group and releases the members. Rename passes only update the Group
		/// property of the members.
		/// </summary>
		static void OnGroupAddRemove(Item device, Item group, bool rename, bool added)
		{
			if (group.GetContext().IsPerformingUndoRedo())
				return;

			var groupid = group.GetName();

			// Nothing happens if the group has no name or another child of the device has the same
			// name.
			if (!device.Children.Any(c => c != group && ((Item)c).GetName() == groupid) && !String.IsNullOrEmpty(groupid))
			{
				// The query stays lazy. For an add it selects data points whose Group property
				// names the group, and for a removal those whose GroupReference equals the group.
				// It runs again at each enumeration below.
				var targetdps = added ? 
					( from x in device.Children.OfType<Item>().WhereIsItem("datapoint") where DataPointProperties.GroupProperty.Get(x) == groupid select x )
					:
					( from x in device.Children.OfType<Item>().WhereIsItem("datapoint") where DataPointProperties.GroupReferenceProperty.Get(x).Equals(@group) select x );

				if (added)
				{
					// The attribute points are added later on the UI context. For group "G1" they
					// are G1_commerror, G1_timestamp, G1_commblock and G1_forcecomm, each tagged
					// with Group "G1".
					GlobalContext.UIContext.PostInContext((object state) =>
					{
						device.Children.AddRange
						(
							(Item)m_Factory.Create("datapoint",
							ItemProperties.NameProperty, groupid + "_commerror",
							DataPointProperties.RoleProperty, DataPointRole.Attribute,
							DataPointProperties.AttributeRoleProperty, DataPointAttributeRole.Error,
							DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Bool),
							DataPointProperties.GroupProperty, groupid,
							DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn),
							(Item)m_Factory.Create("datapoint",
							ItemProperties.NameProperty, groupid + "_timestamp",
							DataPointProperties.RoleProperty, DataPointRole.Attribute,
							DataPointProperties.AttributeRoleProperty, DataPointAttributeRole.Timestamp,
							DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Dt),
							DataPointProperties.GroupProperty, groupid,
							DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.DateAndTime),
							(Item)m_Factory.Create("datapoint",
							ItemProperties.NameProperty, groupid + "_commblock",
							DataPointProperties.RoleProperty, DataPointRole.Attribute,
							DataPointProperties.AttributeRoleProperty, DataPointAttributeRole.CommunicationBlock,
							DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Bool),
							DataPointProperties.GroupProperty, groupid,
							DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn),
							(Item)m_Factory.Create("datapoint",
							ItemProperties.NameProperty, groupid + "_forcecomm",
							DataPointProperties.RoleProperty, DataPointRole.Attribute,
							DataPointProperties.AttributeRoleProperty, DataPointAttributeRole.ForceComm,
							DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Bool),
							DataPointProperties.GroupProperty, groupid,
							DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn)
						);

						// Driver-specific attributes are added only when the device sits under a
						// channel that has a communication protocol.
						Item channel = device.ParentsFirstOrDefault("channel");
						if (channel != null)
						{
							Protocol prot = ChannelProperties.CommunicationProtocol.Get(channel);
							if (prot != null)
							{
								// The protocol may supply more attribute points with the same
								// "G1_"-style prefix. Each is forced to the Attribute role and
								// tagged with the group before it is added.
								Item[] attribs = prot.CreateDriverSpecificAttributes(m_Factory, group, groupid + "_");

								for (int i = 0; i < attribs.Length; ++i)
								{
									DataPointProperties.RoleProperty.Set(attribs[i], DataPointRole.Attribute);
									DataPointProperties.GroupProperty.Set(attribs[i], groupid);
								}

								device.Children.AddRange(attribs);
							}				
						}
					}, null);
				}
				else
				{
					// The query is materialized before the removal is posted. The deferred removal
					// then works on a fixed list rather than re-reading the changing child
					// collection. Data points whose role is Data are user points and stay in
					// place.
					IEnumerable<Item> toremove = targetdps.ToArray().Where(x => DataPointProperties.RoleProperty.Get(x) != DataPointRole.Data);

					GlobalContext.UIContext.PostInContext((object state) =>
					{
						using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
						{
							device.Children.RemoveRange(toremove);
						}
					}, null);
				}

				if (rename)
				{
					foreach (Item datapoint in targetdps)
					{
						DataPointProperties.GroupProperty.Set(datapoint, groupid);
					}
				}
				else
				{
					// state starts as null, so the first MatchItems call gathers the group's
					// parameter values and later calls reuse them.
					MatchItemState state = null;

					foreach (var datapoint in targetdps)
					{
						state = MatchItems(datapoint, group, state, added ? MatchType.Set : MatchType.Reset);
					}
				}
			}
		}

		/// <summary>
		/// Carries the top-level overriding item's GroupParameters through one MatchItems chain, so
		/// they are collected only once.
		/// </summary>
		class MatchItemState
		{
			public IEnumerable<GroupParameters> Parameters;
		}

		private enum MatchType
		{
			Set,
			Reset
		}

		/// <summary>
		/// Ties overriden to overriding. It stores a reference to overriding as the group
		/// reference, then sets the source override of every overridable property that both define.
		/// Set points these at overriding, and Reset writes UnsetValue instead. It then recurses
		/// into nested parameter objects and returns the state so callers can chain it. A null
		/// overriden returns state unchanged.
		/// </summary>
		private static MatchItemState MatchItems(object overriden, object overriding, MatchItemState state = null, MatchType matchtype = MatchType.Set)
		{
			if (overriden == null)
				return state;

			var overrides = m_PropgridOverridableProperties.Value.Where(x => x.IsDefinedFor(overriden)).ToArray();

			// For example, Reset on a data point makes each shared overridable property's source
			// override UnsetValue instead of the group.
			Object MatchTypeValue = matchtype == MatchType.Reset ? PropertyDefinitionBase.UnsetValue : overriding;

			if (state == null)
			{
				// Built only on the first call of a chain, from the item passed as overriding at
				// that point, which is the group in the callers shown.
				state = new MatchItemState()
				{
					Parameters =
						m_PropgridGroupsParametersProperties.Value
						.Where(i => i.IsDefinedFor(overriding))
						.Select(i => (GroupParameters)i.Get(overriding)).ToArray()
				};
			}

			DataPointProperties.GroupReferenceProperty.Set(overriden, DefferedExtensions.AsWeakKey(overriding));

			foreach (var i in overrides)
			{
				if (i.IsDefinedFor(overriding))
					AttributePropertyDefinition.SourceOverrideAttribute.Set(i, overriden, MatchTypeValue);
			}

			// Each non-null parameter value on overriden is paired with every GroupParameters in
			// state whose MatchParameterType equals the value's runtime type. A parameter value
			// with no matching group parameter is skipped.
			foreach (var g in m_PropgridParametersProperties.Value.Where(i => i.IsDefinedFor(overriden)).Select(i => new { i, overriden = i.Get(overriden) }).Where(a => a.overriden != null)
				.Join(state.Parameters, a => a.overriden.GetType(), groupParam => groupParam.MatchParameterType, (a, groupParam) => new { grp = groupParam, param = (Parameters)a.overriden }))
			{
				// The recursion matches a nested parameter object against its group counterpart
				// with the same state and match type, so Set and Reset reach all levels.
				MatchItems(g.param, g.grp, state, matchtype);
			}

			return state;
		}
	}
}
