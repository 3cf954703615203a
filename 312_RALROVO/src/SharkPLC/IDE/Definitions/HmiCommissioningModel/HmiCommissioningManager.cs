/*
 * Maps deploy platform keys to commissioning providers and caches one value store per device and
 * platform pair, creating each store through the matching provider on first request. The Get
 * overloads narrow an item or dataset link down to an instance model, then ask the cached store
 * for that model's value segment. TryResolveInstanceModel walks a dotted dataset path through the
 * instance tree. The cache is emptied, with each store cleared first, when the solution closes or
 * the editor leaves HMI commissioning mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiLink;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public sealed partial class HmiCommissioningManager
	{
		/// <summary>
		/// Resolved from the global composition container on first use; the Shared creation policy
		/// makes this the container's single instance.
		/// </summary>
		public static HmiCommissioningManager Instance => s_InstanceLazy.Value;
		private static readonly Lazy<HmiCommissioningManager> s_InstanceLazy =
			new(() => GlobalContext.Container.GetExportedValue<HmiCommissioningManager>());

		/// <summary>
		/// Keyed by device reference and ordinal platform key; filled through GetValueStore and
		/// emptied by the two event handlers in the constructor.
		/// </summary>
		private readonly Dictionary<StoreKey, ICommissioningValueStore> m_ValueStores = new();
		/// <summary>
		/// Platform key to provider; each key may belong to only one provider.
		/// </summary>
		private readonly Dictionary<string, ICommissioningContextProvider> m_Providers;
		private readonly IDisposable m_Subscriptions;

		[ImportingConstructor]
		public HmiCommissioningManager([ImportMany] IEnumerable<Lazy<ICommissioningContextProvider, ICommissioningContextProviderMetadata>> providers)
		{
			m_Providers = new();

			foreach (var provider in providers)
			{
				// Reading provider.Value instantiates the lazy export; a key claimed twice aborts
				// composition with an exception naming both provider types.
				foreach (var key in provider.Metadata.Keys)
				{
					if (m_Providers.ContainsKey(key))
					{
						var storedProvider = m_Providers[key];
						throw new ApplicationException(
							$"Failed registering provider '{provider.Value.GetType().Name}' " +
							$"for key '{key}', already populated by '{storedProvider.GetType().Name}'");
					}

					m_Providers[key] = provider.Value;
				}
			}

			// Both subscriptions are held together in a single disposable.
			m_Subscriptions = CompoundDisposable.Create(
				ApplicationEvents.EditingModeChangedEvent.Subscribe(_ =>
				{
					// A switch into HMI commissioning mode keeps the cache; a change to any other
					// mode clears it.
					if (EditingModes.HmiCommissioning.IsCurrent()) return;
					// A copy of the values is iterated, so the loop is unaffected if a store's
					// Clear changes m_ValueStores.
					foreach (var store in m_ValueStores.Values.ToArray())
					{
						store.Clear();
					}

					m_ValueStores.Clear();
				}),
				SolutionEvents.SolutionClosedEvent.Subscribe(_ =>
				{
					foreach (var store in m_ValueStores.Values.ToArray())
					{
						store.Clear();
					}

					m_ValueStores.Clear();
				})
			);
		}

		public ICommissioningValueSegment Get(Item target, DeployPlatform platform, DatasetInstanceLink link)
		{
			return Get(target.GetRef(), platform, link);
		}
		
		public ICommissioningValueSegment Get(ItemReference targetRef, DeployPlatform platform, DatasetInstanceLink link)
		{
			// A link that is not a dataset instance link, or whose path does not resolve, yields
			// null rather than an exception.
			if (!TryResolveInstanceModel(link, out var model)) return null;

			return Get(targetRef, platform, model);
		}
		
		public ICommissioningValueSegment Get(Item target, DeployPlatform platform, InstanceModel model)
		{
			return Get(target?.GetRef(), platform, model);
		}

		public ICommissioningValueSegment Get(ItemReference targetRef, DeployPlatform platform, InstanceModel model)
		{
			// Null arguments give null; otherwise the store for the pair is fetched or created and
			// asked for the model's segment.
			if (targetRef is null || platform is null || model is null) return null;

			var commissioningValueStore = GetValueStore(targetRef, platform);
			return commissioningValueStore.GetCreateValueSegment(model);
		}

		public ICommissioningValueStore GetValueStore(Item target, DeployPlatform platform)
		{
			return GetValueStore(target.GetRef(), platform);
		}
		public ICommissioningValueStore GetValueStore(ItemReference target, DeployPlatform platform)
		{
			var key = new StoreKey(target, platform);

			// The local factory is handed to GetCreate for this key; it throws ArgumentException
			// when no provider registered the platform's key.
			return m_ValueStores.GetCreate(key, CreateProviderStore);

			ICommissioningValueStore CreateProviderStore()
			{
				if (!m_Providers.TryGetValue(platform.Key, out var provider))
				{
					throw new ArgumentException($"Unsupported deploy platform: {platform.Name}");
				}

				return provider.CreateStore(target, platform);
			}
		}

		public ICommissioningDriver CreateDriver(DeployPlatform platform)
		{
			// Unlike stores, the driver returned here is not cached by the manager.
			if (!m_Providers.TryGetValue(platform.Key, out var provider))
			{
				throw new ArgumentException($"Unsupported deploy platform: {platform.Name}");
			}

			return provider.CreateDriver();
		}
		
		/// <summary>
		/// Succeeds only for a DatasetInstanceLink whose dataset reference resolves to an
		/// HmiUserDataset document.
		/// </summary>
		public static bool TryResolveInstanceModel(IHmiLinkBase link, out InstanceModel model)
		{
			model = null;
			if (link is not DatasetInstanceLink datasetLink ||
				datasetLink.DatasetReference?.Element?.GetDocument() is not HmiUserDataset dataset) return false;
			
			// Each dot-separated name is matched, in order, against the children of the previous
			// match, starting from the dataset's top-level instance nodes.
			var fullPath = datasetLink.FullPathPreview;

			var modelList = dataset.InstanceNodes;
			var startSearchIndex = 0;
			
			while (true)
			{
				var periodIndex = fullPath.IndexOf('.', startSearchIndex);
				// Example: for "Motor.Speed" the first pass finds the period at 5 and matches
				// "Motor"; the second starts at 6, finds no period and matches "Speed" with length
				// 5. An empty path or a trailing dot matches only a child with an empty name.
				var nextNameLength = (periodIndex < 0 ? fullPath.Length : periodIndex) - startSearchIndex;

				InstanceModel childModel = null;
				foreach (var child in modelList)
				{
					var childName = child.Name;
					// A length check followed by an ordinal compare against the path slice avoids
					// allocating substrings; the first child with that name wins.
					if (childName.Length != nextNameLength ||
						String.CompareOrdinal(childName, 0,
											  fullPath,
											  startSearchIndex, nextNameLength) != 0) continue;

					childModel = child;
					break;
				}

				// Any unmatched name fails the whole lookup and leaves model null.
				if (childModel is null) return false;
				
				if (periodIndex < 0)
				{
					model = childModel;
					return true;
				}

				modelList = childModel.Children;
				startSearchIndex = periodIndex + 1;
			}
		}

		private readonly partial struct StoreKey : IEquatable<StoreKey>
		{
			public ItemReference DeviceReference { get; }
			public string PlatformKey { get; }

			// The key's constructor (its other part never came): a device and its deploy platform's key
			public StoreKey(ItemReference deviceReference, DeployPlatform platform)
			{
				DeviceReference = deviceReference;
				PlatformKey = platform.Key;
			}

			public bool Equals(StoreKey other)
			{
				// Device references compare with their own Equals and platform keys ordinally,
				// matching the ordinal hash below.
				return (DeviceReference?.Equals(other.DeviceReference) ?? false) &&
					   String.Equals(PlatformKey, other.PlatformKey, StringComparison.Ordinal);
			}

			public override bool Equals(object obj)
			{
				return obj is StoreKey key && Equals(key);
			}

			public override int GetHashCode()
			{
				return HashCode.Combine(DeviceReference.GetHashCode(), StringComparer.Ordinal.GetHashCode(PlatformKey));
			}
		}
	}
}
