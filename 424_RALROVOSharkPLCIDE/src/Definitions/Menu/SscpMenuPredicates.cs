/*
 * Decides whether SSCP actions apply. A hardware editor must be present, and then either the
 * single context is an editor whose root device sits under an SSCP channel, or the selected data
 * points, groups or devices all do.
 */
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.HwEditor;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu {
	public static class SscpMenuPredicates {
		private static bool IsHwEditorWithSSCPDevice(object arg) {
			var hwNode = arg as HwEditor;
			
			if (hwNode == null) {
				return false;
			}

			var rootNode = hwNode.RootNode;

			// The root node must itself be a device before its channel is looked up.
			return rootNode.IsItem("device") && IsDescendantOfSscpChannel(rootNode);
		}

		static bool IsDescendantOfSscpChannel(object arg) {
			var item = arg as Item;

			if (item == null) {
				return false;
			}

			// Only the channel returned here is checked; if none is found, the item fails.
			var channel = item.ParentsFirstOrDefault("channel");

			if (channel == null) {
				return false;
			}

			return ChannelProperties.CommunicationProtocol.Get(channel) == SscpProtocol.Key;
		}

		/// <summary>
		/// Filtering with Where before All means contexts of other kinds are ignored, but at least
		/// one data point, group or device must remain.
		/// </summary>
		public static readonly MenuEnumerablePredicate HwEditorWithSscpDevice
			= HwEditorMenuPredicates.HwEditorPresent & 
				(
					(PredicateSources.Contexts.IsSingle() &
						PredicateSources.Contexts.All(IsHwEditorWithSSCPDevice)) |
					(PredicateSources.Contexts.Where(IsItem.DataPoint | IsItem.Group | IsItem.Device).NotEmpty() & 
						PredicateSources.Contexts.Where(IsItem.DataPoint | IsItem.Group | IsItem.Device).All(IsDescendantOfSscpChannel))
				);
	}
}
