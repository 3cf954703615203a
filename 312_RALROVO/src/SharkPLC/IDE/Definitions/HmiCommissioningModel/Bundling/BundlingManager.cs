/*
 * Routes bundling work to the IDependencyBundler registered for an item's TypeId. MEF creates one
 * shared instance, and the static Instance property resolves it lazily from the global container
 * on first use. Bundle and Unbundle do nothing when there is no target, no type or no matching
 * bundler, so callers need no checks of their own.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class BundlingManager
    {
        private readonly Dictionary<string, IDependencyBundler> m_Bundlers;
        public static BundlingManager Instance => s_InstanceLazy.Value;

        [ImportingConstructor]
        private BundlingManager([ImportMany] IEnumerable<Lazy<IDependencyBundler, IDependencyBundlerMetadata>> bundlers)
        {
            m_Bundlers = new Dictionary<string, IDependencyBundler>();

            foreach (var bundlerLazy in bundlers)
            {
                foreach (var key in bundlerLazy.Metadata.SupportedItemKeys)
                {
                    if (m_Bundlers.ContainsKey(key)) throw new Exception($"Bundler for {key} is already defined.");

                    m_Bundlers[key] = bundlerLazy.Value;
                }
            }
        }

        private static readonly Lazy<BundlingManager> s_InstanceLazy = new Lazy<BundlingManager>(() => GlobalContext.Container.GetExportedValue<BundlingManager>());

        public bool TryGetBundler(string type, out IDependencyBundler bundler) => m_Bundlers.TryGetValue(type, out bundler);

        public void Unbundle(DependencyItem dependency, UnbundleContext context)
        {
            var type = dependency?.Item?.TypeId;
            if (string.IsNullOrEmpty(type))
                return;

            if (!TryGetBundler(type, out var bundler))
                return;

            bundler.Unbundle(dependency, context);
        }

        public void Bundle(DependencyBundle bundle, Item target)
        {
            if (target is null || !TryGetBundler(target.TypeId, out var bundler))
                return;

            bundler.Bundle(bundle, target);
        }

        /// <summary>
        /// Scans every object in the global solution_items lookup on each call and matches on Id.
        /// </summary>
        public bool ExistsInSolution(DependencyItem dependency) =>
            GlobalContext.LookupManager.GlobalLookup["solution_items"]
                .OfType<Item>()
                .Any(i => ItemProperties.IdProperty.Get(i) == dependency.Id);

        /// <summary>
        /// Does nothing unless the item supports automatic document content copy and has the
        /// copy-paste property defined. Otherwise it stores the item's document in that property as
        /// a compressed Base64 string. The document must implement IPersistentDocument, or the cast
        /// throws.
        /// </summary>
        public void EnsureCopyPasteDocumentContentSet(Item item)
        {
            if (!ItemProperties.SupportsAutoDocumentContentCopyProperty.Get(item) ||
                !ItemProperties.CopyPasteDocumentContentProperty.IsDefinedFor(item))
                return;

            var document = (IPersistentDocument)item.GetDocument();
            item.Set(ItemProperties.CopyPasteDocumentContentProperty, document.SaveToCompressedBase64String());
        }
    }
}
