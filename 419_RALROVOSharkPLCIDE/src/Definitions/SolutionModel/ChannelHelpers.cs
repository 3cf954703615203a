/*
 * Turns a description of devices into items under a channel. Each generated device is built
 * through the factory together with its groups and data points, and all names are made unique. The
 * finished devices, along with any ready-made ones, are then handed to the channel's add-devices
 * command in a single call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public class GenerateChannelDevices
	{
		public Item Channel;
		public List<GeneratedDevice> Devices = new List<GeneratedDevice> ();
		public List<CompleteDevice> CompleteDevicesToAdd = new List<CompleteDevice> ();
	}

	public static class ChannelHelpers
	{
		/// <summary>
		/// Returns false only when no channel is given. With nothing to add it does no work and
		/// still returns true.
		/// </summary>
		public static async Task<bool> GenerateChannel (GenerateChannelDevices description)
		{
			if (description.Channel == null)
				return false;
			if (description.Devices.Count > 0 || description.CompleteDevicesToAdd.Count > 0)
			{
				var devicedict = new Dictionary<Item, GeneratedDevice> ();

				foreach (var device in description.Devices)
				{
					var created = (Item)m_Factory.Create ("device", device.Properties.ToArray ());
					if (created != null)
						devicedict.Add (created, device);
				}

				// Devices and names come from the same dictionary in the same order, so devices[i]
				// pairs with devicenames[i] and newdevicenames[i]. A generated device whose
				// factory call returned null drops out of both, together with its groups.
				var devices = devicedict.Keys.Concat (description.CompleteDevicesToAdd.Select (x => x.Device)).ToArray ();
				// Generated names are cleaned of invalid characters, but names of complete devices
				// are used unchanged.
				var devicenames = devicedict.Select (x => SolutionRules.InvalidCharacters.Replace (x.Value.Name, " ")).
					Concat (description.CompleteDevicesToAdd.Select (x => x.Name)).ToArray ();

				var newdevicenames = SolutionRules.DetermineNonCollidingNewNames (devices, description.Channel, devicenames);

				for (int i = 0; i < devices.Length; i++)
					ItemProperties.NameProperty.Set (devices[i], newdevicenames[i]);

				foreach (var device in devicedict)
				{
					var generateddevice = device.Value;
					var item = device.Key;

					foreach (var group in generateddevice.Groups)
					{
						var created = (Item)m_Factory.Create ("group", group.Properties.ToArray ());

						if (created != null)
						{
							var groupname = SolutionRules.InvalidCharacters.Replace (group.Name, " ");
							// Groups and data points are both added flat as children of the device
							// item, not nested. Each name is made unique against that device.
							ItemProperties.NameProperty.Set (created, SolutionRules.DetermineNonCollidingNewName (created, item, groupname));
							item.Children.Add (created);

							foreach (var dp in group.DataPoints)
							{
								var cdp = (Item)m_Factory.Create ("datapoint", dp.Properties.ToArray ());
								if (cdp != null)
								{
									var dpname = SolutionRules.InvalidCharacters.Replace (dp.Name, " ");
									ItemProperties.NameProperty.Set (cdp, SolutionRules.DetermineNonCollidingNewName (cdp, item, dpname));
									// The data point is tied to its group by the group's final,
									// possibly renamed, name rather than the name from the
									// description.
									DataPointProperties.GroupProperty.Set (cdp, created.GetName ());
									item.Children.Add (cdp);
								}
							}
						}
					}
				}
				await CommandContext.Current.AttachConfigureAwait ();
				await description.Channel.Invoke (SolutionItemCommands.AddDevices, devicedict.Keys.Concat (description.CompleteDevicesToAdd.Select (x => x.Device)).ToArray ());
				devicedict = null;
			}
			return true;
		}

		static Factory m_Factory = Factory.Current;
	}
}
