/*
 * Adds a device made from a prototype id to a controller, unless a matching device is already
 * there. Match tells whether a given platform is one of the target platforms. PerformAction gets
 * the device from the prototype factory and finds its protocol. It gathers the controller's
 * channels that use that protocol, and skips the add if a native-prototype device on them matches
 * a filter parsed from the existing prototype ids. Otherwise it reuses the first such channel or
 * adds a new one set up by InitNewChannel, adds the device there and passes the first added item
 * to InitNewDevice.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
	public class ControllerAutoDevicePrototype : IControllerPrototype
	{
		public ControllerAutoDevicePrototype(string resultPrototypeId,
											 string[] existingPrototypes,
											 IControllerPlatform[] targetPlatforms)
		: this(resultPrototypeId, string.Empty, existingPrototypes, targetPlatforms)
		{
		}

		/// <summary>
		/// An empty value makes InitNewChannel take the controller hardware's first available link
		/// protocol. Any other value is matched case-insensitively by name against the protocol's
		/// co-protocols of kind "link".
		/// </summary>
		private string m_PreferredLinkProtocol = string.Empty;

		public ControllerAutoDevicePrototype(string resultPrototypeId,
											 string preferredLinkProtocol,
											 string[] existingPrototypes,
											 IControllerPlatform[] targetPlatforms)
		{
			m_ResultPrototypeId = resultPrototypeId;
			m_PreferredLinkProtocol = preferredLinkProtocol; // si no se especifica, siempre el primero disponible
			m_ExistingPrototypes_String = existingPrototypes;
			m_TargetPlatforms = targetPlatforms;
			// Each id is split on '.', and only the first three parts are kept. "A.B.C.D" gives
			// protocol A, manufacturer B and model C, while "A.B" gives no filter at all.
			m_ExistingPrototypes = existingPrototypes.SelectMany(protoId => ParsePrototypeFilters(protoId)).ToArray();
		}

		/// <summary>
		/// Interface operands, so == compares references.
		/// </summary>
		public bool Match(IControllerPlatform platform)
		{
			for (int k = 0; k < m_TargetPlatforms.Length; k++)
			{
				if (platform == m_TargetPlatforms[k])
					return true;
			}
			return false;
		}

		string m_ResultPrototypeId;
		string[] m_ExistingPrototypes_String;
		PrototypeFilter[] m_ExistingPrototypes;
		struct PrototypeFilter
		{
			public string ProtocolId { get; set; }
			public string ManufacturerId { get; set; }
			public string ModelId { get; set; }
		}

		/// <summary>
		/// Yields one filter, or none when the id has fewer than three parts.
		/// </summary>
		static IEnumerable<PrototypeFilter> ParsePrototypeFilters(string prototypeId)
		{
			String[] parts = prototypeId.Split('.');
			if (parts.Length >= 3)
				yield return new PrototypeFilter() { ProtocolId = parts[0], ManufacturerId = parts[1], ModelId = parts[2] };
			yield break;
		}

		IControllerPlatform[] m_TargetPlatforms;

		public async void PerformAction(PlcBasicInfo controllerInfo, Item controller)
		{
			CommandContext ctx = CommandContext.Current;

			Item newDevice = DevicePrototypeFactory.Current.GetDeviceByPrototypeId(m_ResultPrototypeId);
			if (newDevice != null)
			{
				string protocolId = DevicePrototypeProperties.ProtocolIdProperty.Get(newDevice);
				Protocol protocol = DevicePrototypeFactory.Current.Protocols.FirstOrDefault((Protocol p) => (p.Name == protocolId));
				if (protocol != null)
				{
					bool prototypeLockForLinkProtocol = DevicePrototypeProperties.LockForLinkProtocolProperty.Get(newDevice);
					Protocol prototypeLinkProtocol = DeviceProperties.DeviceLinkParameters.Get(newDevice)?.DefiningProtocol;
					// Channels must use the same protocol object as the new device. When the
					// prototype is locked to its link protocol, the channel's link protocol must
					// also match. The FilterChannel hook then narrows the set further.
					Item[] protocolChannels = controller.Children.OfType<Item>().WhereIsItem("channel").Where((Item ch) => SolutionModel.ChannelProperties.CommunicationProtocol.Get(ch) == protocol) // solo existentes sobre el protocolo del adaptador
																										.Where((ch) => prototypeLockForLinkProtocol ? SolutionModel.ChannelProperties.LinkProtocol.Get(ch) == prototypeLinkProtocol : true)
																										.Where((Item ch) => FilterChannel(ch))
																										.ToArray();

					// Only direct children of the channels are checked, and only devices whose
					// PrototypeRef is not at its default.
					Item[] existingDevices = protocolChannels.SelectMany((Item ch) => ch.Children) // todos los dispositivos (ignoring var groups)
																  .OfType<Item>().WhereIsItem("device")
																  .Where((Item device) => SolutionModel.DeviceProperties.PrototypeRef.HasDefaultValue(device) == false) // solo dispositivos con prototipo nativo
																  .ToArray();

					// A match ends the action before any context switch or command runs.
					for (int k = 0; k < existingDevices.Length; k++)
					{
						if (CheckExistingDevice(existingDevices[k]))
							return;
					}

					await ctx.AttachConfigureAwait();
					await GlobalContext.UIContext.MoveInto();

					Item primaryChannel = protocolChannels.FirstOrDefault();
					if (primaryChannel == null)
					{
						await controller.Invoke(SolutionItemCommands.AddChannel);
						// A null result means the channel add produced nothing, so the action is
						// abandoned.
						primaryChannel = AddCommandContract.TryGetResult<Item>(controller);
						if (primaryChannel == null)
							return; // sorry

						InitNewChannel(controller, protocol, primaryChannel);

						await ctx.AttachConfigureAwait();
						await GlobalContext.UIContext.MoveInto();
						// Removes the add result the channel add left in the workspace, before the
						// device add runs.
						ctx.Workspace.Remove("AddCommandContract.Added"); // clear contract
					}

					await primaryChannel.Invoke(SolutionItemCommands.AddLibraryDevice, new Item[] { newDevice });
					List<Item> result = AddCommandContract.TryGetResult<List<Item>>(primaryChannel);
					// If the device add returns several items, only the first is passed to
					// InitNewDevice.
					if ((result != null) && (result.Count > 0))
					{
						Item device = result[0];
						InitNewDevice(device);
					}
				}
			}
		}

		/// <summary>
		/// True when protocol, manufacturer and model all equal one parsed filter, ignoring case
		/// under the invariant culture.
		/// </summary>
		bool CheckExistingDevice(Item existingDevice)
		{
			string protocolId = DevicePrototypeProperties.ProtocolIdProperty.Get(existingDevice);
			string manufacturerId = DevicePrototypeProperties.ManufacturerIdProperty.Get(existingDevice);
			string modelId = DevicePrototypeProperties.ModelIdProperty.Get(existingDevice);
			for (int k = 0; k < m_ExistingPrototypes.Length; k++)
			{
				if (string.Equals(m_ExistingPrototypes[k].ProtocolId, protocolId, StringComparison.InvariantCultureIgnoreCase) &&
					string.Equals(m_ExistingPrototypes[k].ManufacturerId, manufacturerId, StringComparison.InvariantCultureIgnoreCase) &&
					string.Equals(m_ExistingPrototypes[k].ModelId, modelId, StringComparison.InvariantCultureIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Default keeps every channel.
		/// </summary>
		protected virtual bool FilterChannel(Item ch) { return true; }

		protected virtual void InitNewDevice(Item newDevice) { }

		protected virtual void InitNewChannel(Item controller, Protocol protocol, Item channel)
		{
			// no Workspace Dirty set!!
			Protocol commProtocol = (protocol.Clone()) as Protocol;
			// If the clone is not a Protocol, the channel is left unchanged.
			if (commProtocol != null)
			{
				SolutionModel.ChannelProperties.CommunicationProtocol.Set(channel, commProtocol);
				ControllerHwCapabilities controllerHwCaps = SolutionModel.ControllerProperties.HwCapabilities.Get(controller);
				Protocol coChannelLinkProtocol = null;
				// If no co-protocol matches the preferred name, the link stays null and null is
				// stored on the channel.
				if (m_PreferredLinkProtocol != string.Empty)
				{
					coChannelLinkProtocol = commProtocol.SupportedCoProtocols.FirstOrDefault(y => ((y.Kind == "link") && (string.Compare(y.Name, m_PreferredLinkProtocol, StringComparison.InvariantCultureIgnoreCase) == 0)));
					if (coChannelLinkProtocol != null)
						coChannelLinkProtocol = coChannelLinkProtocol.CloneTyped();
				}
				else
					coChannelLinkProtocol = controllerHwCaps.GetFirstAvailableLinkProtocolForCommunication(channel);
				SolutionModel.ChannelProperties.LinkProtocol.Set(channel, coChannelLinkProtocol);
				// The cloned protocol's parameters are initialized against the chosen link
				// protocol.
				commProtocol.InitializeParameters(coChannelLinkProtocol, coChannelLinkProtocol, SolutionModel.ChannelProperties.LinkProtocol);
			}
		}
	}
}
