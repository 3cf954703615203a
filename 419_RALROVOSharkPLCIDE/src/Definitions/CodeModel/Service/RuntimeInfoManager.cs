/*
 * Keeps one ImageValues per controller reference in a static dictionary and forwards lookups to
 * it. Most accessors create a controller's ImageValues on first use through GetImageValues, while
 * TryGetExisting only reads. Closing a solution triggers Clear, which disposes every ImageValues
 * and starts from an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service
{
	internal static class RuntimeInfoManagerEvents
	{
		/// <summary>
		/// The field only holds the subscription; its handler clears the manager reached through
		/// Current whenever a solution closes.
		/// </summary>
		[EventSubscription]
		private static readonly System.IDisposable CodeUnitRemoved = SolutionEvents.SolutionClosedEvent.Subscribe((item) =>
		{
			RuntimeInfoManager.Current.Clear();
		});

	}

	[Export]
	public class RuntimeInfoManager
	{
		/// <summary>
		/// Current is the first RuntimeInfoManager exported by the composition container, resolved
		/// once during static initialization.
		/// </summary>
		private static RuntimeInfoManager[] m_DefinedManagers = GlobalContext.Container.GetExportedValues<RuntimeInfoManager>().ToArray();
		public static RuntimeInfoManager Current { get { return m_DefinedManagers[0]; } }

		/// <summary>
		/// Static, so every RuntimeInfoManager instance shares the same map.
		/// </summary>
		private static Dictionary<ItemReference, ImageValues> m_RuntimeInfos = new Dictionary<ItemReference, ImageValues>();

		public VariableRuntimeInfo Get(Item controller, VariableModel variableModel) => Get(controller.GetRef(), variableModel);
		public VariableRuntimeInfo Get(ItemReference controllerRef, VariableModel variableModel)
		{
			return GetImageValues(controllerRef).GetCreateRuntimeInfo(variableModel);
		}

		public bool TryGetExisting(VariableModel variableModel, Item controller, out VariableRuntimeInfo variableRuntimeInfo)
		{ return TryGetExisting(variableModel, controller.GetRef(), out variableRuntimeInfo); }
		/// <summary>
		/// Never creates an ImageValues: an unknown controller gives false and null.
		/// </summary>
		public bool TryGetExisting(VariableModel variableModel, ItemReference controllerRef, out VariableRuntimeInfo variableRuntimeInfo)
		{
			if (m_RuntimeInfos.TryGetValue(controllerRef, out var imageValues))
				return imageValues.TryGetRuntimeInfo(variableModel, out variableRuntimeInfo);

			variableRuntimeInfo = null;
			return false;
		}

		public ReadOnlySpan<VariableRuntimeInfo> GetCreateEnValues(VariableModel variableModel, Item controller) => GetCreateEnValues(variableModel, controller.GetRef());
		public ReadOnlySpan<VariableRuntimeInfo> GetCreateEnValues(VariableModel variableModel, ItemReference controllerRef) => GetImageValues(controllerRef).GetCreateEnValues(variableModel);

		public bool TryGetNode(VariableModel variableModel, Item controller, out VariableValueNode node) => TryGetNode(variableModel, controller.GetRef(), out node);
		/// <summary>
		/// Goes through GetImageValues, so asking about an unknown controller registers a new
		/// ImageValues for it.
		/// </summary>
		public bool TryGetNode(VariableModel variableModel, ItemReference controllerRef, out VariableValueNode node)
		{
			ImageValues nodes = GetImageValues(controllerRef);
			return nodes.TryGetRootNode(variableModel, out node);
		}

		public ImageValues GetImageValues(Item controller) => GetImageValues(controller.GetRef());
		public ImageValues GetImageValues(ItemReference controllerRef)
		{
			// The lambda builds the ImageValues bound to controllerRef when GetCreate needs a new
			// one.
			return m_RuntimeInfos.GetCreate(controllerRef, () => new ImageValues(controllerRef));
		}

		internal void Clear()
		{
			// The empty dictionary is installed before disposal, so lookups made meanwhile see an
			// empty map. Disposing detaches each ImageValues' subscriptions.
			var old = m_RuntimeInfos;
			if (old.Count > 0)
			{
				m_RuntimeInfos = new Dictionary<ItemReference, ImageValues>();
				foreach (var kvp in old)
					kvp.Value.Dispose();
			}
		}
	}


}
