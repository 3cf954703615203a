using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;


namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.HmiCommissioningModel.Bundling
{
    /// <summary>
    /// Bundles an HMI graphic template together with its nested templates and their resources for
    /// copy and paste between projects.
    /// </summary>
    [DependencyBundlerExport("hmi_graphic_template")]
    public sealed class HmiGraphicTemplateBundler : IDependencyBundler
    {
        #region Public Methods

        public void Bundle(DependencyBundle bundle, Item item)
        {
            if (item.GetDocument() is HmiGraphicTemplate template)
            {
                // The root template is added first, then each template extracted from it is
                // processed the same way.
                ProcessTemplate(bundle, item);

                foreach (IHmiTemplate childTemplate in HmiTemplateManager.Current.ExtractTemplates(template))
                {
                    if (childTemplate is HmiGraphicTemplate gt)
                        ProcessTemplate(bundle, gt.ParentItem);
                }
            }
        }

        private void ProcessTemplate(DependencyBundle bundle, Item item)
        {
            // This call ensures the item actually has its inner document content set, since it being set is not guaranteed when
            // editors don't close properly and lazy initialization is taking place.
            // Later on around here the bundle is being processed - ensuring the inner item document content is what we require it to
            // be for the bundling operation is crucial.

            BundlingManager.Instance.EnsureCopyPasteDocumentContentSet(item);

            // TryAdd lets the same item be reached through more than one nesting path without
            // being added twice.
            bundle.TryAdd(item);

            // ADD RESOURCES

            AppendResources(bundle, item);
        }
        //--------------------------------------------------------------------------------------------------

        private void AppendResources(DependencyBundle bundle, Item item)
        {
            // @(SHP 2516) - Look up template page resources, and retrieve a de-duplicated list of them
            if (!(item.GetDocument() is HmiGraphicTemplate template))
                return;

            IObservableList<GraphicEditorPageBase> pages = template.EditorPages;

            IEnumerable<HmiResourceInfo> resourceIds = HmiResourcesManager.Current.ExtractResourceInfo(pages
                .OfType<GraphicEditorPage>()
                .SelectMany(p => p.Gadgets));

            // Keyed by resource guid, so an image used by several widgets or pages is bundled only
            // once; the first entry found wins.
            var existing = new Dictionary<Guid, HmiResourceInfo>();

            foreach (var res in resourceIds)
            {
                if (!existing.ContainsKey(res.ResourceGuid))
                    existing.Add(res.ResourceGuid, res);
            }

            foreach (var page in pages.OfType<GraphicEditorPage>())
            {
                // (SHP-3215) - The background image is stored in this property, and extracting from gadgets will not fetch
                // if the image is set as the background. We need to account for this image as well.

                var backgroundImageSource = GraphicEditorPageProperties.BackgroundImageSourceProperty.Get(page);

                if (backgroundImageSource != null)
                {
                    // A background image is added only when its reference resolves to an Item, it
                    // is not already collected and resource info can be created for it.
                    if (backgroundImageSource.Element is Item bkgItem
                        && !existing.ContainsKey(backgroundImageSource.ItemId)
                        && HmiResourceInfo.TryCreate(bkgItem, out HmiResourceInfo bkgInfo))
                        existing.Add(bkgInfo.ResourceGuid, bkgInfo);
                }
            }

            // Reused through the ref argument for each resource item below.
            IDependencyBundler bundler = null;

            foreach (KeyValuePair<Guid, HmiResourceInfo> kvp in existing)
            {
                Item resourceItem = ItemReference.Create(kvp.Key)?.Element;

                // Resources whose reference no longer resolves, or whose type has no bundler, are
                // skipped.
                if (resourceItem != null && BundlingManager.Instance.TryGetBundler(resourceItem.TypeId, out bundler))
                    bundler.Bundle(bundle, resourceItem);
            }
        }

        /// <summary>
        /// Checks prerequisites of whether we need to require deserialized projects (if not already)
        /// </summary>
        public Task CheckPrerequisites(UnbundleContext context) => CheckPrerequires(context);

        /// <summary>
        /// Pasting needs an HMI project in the solution. If none exists and none is planned yet,
        /// the user is asked to create one. Cancelling blocks the whole paste.
        /// </summary>
        public static async Task CheckPrerequires(UnbundleContext context)
        {
            if(context.ProjectCreationInfo == null && !TryFindItem("hmi_project", out Item item))
            {
                string dlgText = GT._($"Pasting the current item(s) requires creating an HMI project in the solution");

                var createResult = await NewHmiProjectDialog.Create(dlgText, context.Solution).ShowAsync(dlgText);

                if (createResult.HasValue)
                {
                    context.IsOperationAllowed = true;
                    context.ProjectCreationInfo = createResult.Value;
                }
                else
                {
                    context.IsOperationAllowed = false;
                }
            }
        }

        public void Unbundle(DependencyItem dependency, UnbundleContext context)
        {
            // Items already in the solution are left as they are; nothing is written and no child
            // is added.
            if (BundlingManager.Instance.ExistsInSolution(dependency))
            {
                return;
            }
            /*
             * Unbundling of templates starts with setting a property on the item that holds the directory to which the item should be stored.
             * This directory is relative to where the solution is saved. Therefore there must be a project present, where this property is defined.
             * The reason the project can be null, even though it's a required property is due to the fact that internalize is run as a separate operation.
             * Since ItemFactory will first call InitialItemGeneration and later internalize, this process is also managed here.
             */

            Item project = ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["solution_items"]).WhereIsItem("hmi_project").FirstOrDefault() as Item;

            int contentSize;
            // The buffer is rented from the shared pool and can be longer than contentSize, so
            // only contentSize bytes are written. It must go back to the pool even when the write
            // fails.
            byte[] contentBuffer = SolutionRules.GetCopyPasteDocumentContent(dependency.Item, ArrayPool<byte>.Shared,
                                        out contentSize);

            if (contentBuffer != null)
            {
                try
                {
                    FileAccessLock.PerformActionSafe(
                        new FileInfo(GetPathInsideDirectory(
                            ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(project),
                            ItemProperties.DocumentStreamPathProperty.Get(dependency.Item))),
                        s => s.Write(contentBuffer, 0, contentSize),
                        FileMode.Create, FileAccess.Write, FileShare.None, null, null);
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(contentBuffer);
                }
            }
            ((TreeModel)project).Children.Add(dependency.Item);
        }


        /// <summary>
        /// Resolves relativePath under baseDirectory. Throws InvalidDataException if the result
        /// leaves that directory, for example through "..". A trailing separator is added before
        /// the prefix test, so a sibling folder that merely shares the prefix is rejected.
        /// </summary>
        private static string GetPathInsideDirectory(string baseDirectory, string relativePath)
        {
            string basePath = new DirectoryInfo(baseDirectory).FullName;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            string basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;

            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("The document stream path points outside of the definition stream directory.");

            return fullPath;
        }

        private static bool TryFindItem(string key, out Item project)
        {
            project = ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["solution_items"]).WhereIsItem(key).FirstOrDefault() as Item;
            return project != null;
        }
        #endregion
    }
}
