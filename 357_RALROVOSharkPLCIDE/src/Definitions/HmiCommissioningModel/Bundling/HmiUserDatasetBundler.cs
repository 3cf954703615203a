/*
 * Bundles and unbundles HMI user dataset items for dependency exchange. Bundle makes sure the item
 * carries its copy-paste document content before adding it to the bundle. Unbundle takes that
 * content back, writes it under the HMI resources root directory and then attaches the item there.
 * The prerequisite check is shared with the graphic template bundler. The content buffer comes
 * from the shared ArrayPool and is returned in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.Core.Utility;

using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;

using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.HmiCommissioningModel.Bundling;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling
{
    [DependencyBundlerExport("hmi_resources_user_dataset")]
    public sealed class HmiUserDatasetBundler : IDependencyBundler
    {
        public void Bundle(DependencyBundle bundle, RALROVO.ApplicationModel.Infrastructure.Document.Item item)
        {
            //use POCO as single source of truth for graphic documents to exchange IO specifics
            BundlingManager.Instance.EnsureCopyPasteDocumentContentSet(item);
            bundle.TryAdd(item);
        }

        public Task CheckPrerequisites(UnbundleContext context) => HmiGraphicTemplateBundler.CheckPrerequires(context);

        public void Unbundle(DependencyItem dependency, UnbundleContext context)
        {
            // Items already in the solution are left as they are, so repeated unbundling adds
            // nothing.
            if (BundlingManager.Instance.ExistsInSolution(dependency))
                return;
            var project = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                .WhereIsItem("hmi_resources_root_directory")
                .FirstOrDefault() as Item;
            int contentSize;

            // Only the first contentSize bytes are valid, because a pooled array can be longer
            // than the content.
            var contentBuffer = SolutionRules.GetCopyPasteDocumentContent(dependency.Item, System.Buffers.ArrayPool<byte>.Shared, out contentSize);
            try
            {
                if (contentBuffer != null)
                {
                    var baseDirectory = new DirectoryInfo(project.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty)).FullName;
                    var targetFile = new FileInfo(
                        System.IO.Path.Combine(baseDirectory, dependency.Item.Get(ItemProperties.DocumentStreamPathProperty))
                            );
                    // The stored relative path, combined and normalized by FileInfo, must stay
                    // under the base directory. Otherwise the method returns without writing or
                    // adding the item, and the finally block still returns the buffer.
                    if (!IsInsideDirectory(baseDirectory, targetFile.FullName))
                        return;
                    // FileMode.Create overwrites an existing file at that path.
                    FileAccessLock.PerformActionSafe(
                       targetFile,
                       (s) => s.Write(contentBuffer, 0, contentSize),
                        FileMode.Create);
                }
            }
            finally
            {
                if (contentBuffer != null)
                    System.Buffers.ArrayPool<byte>.Shared.Return(contentBuffer);
            }

            // Also reached when no content was obtained; the item is then added without a file
            // being written.
            project.Children.Add(dependency.Item);
        }

        /// <summary>
        /// Appends a separator before the prefix test so that a sibling sharing the prefix fails.
        /// With a backslash separator and base C:\Data, C:\Data\x.xml starts with C:\Data\ and
        /// passes, while C:\DataX\x.xml does not. Case is ignored.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string path)
        {
            var root = directory.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())
                ? directory
                : directory + System.IO.Path.DirectorySeparatorChar;
            return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private bool TryFindItem(string key, out Item project)
        {
            project = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                .WhereIsItem(key)
                .FirstOrDefault() as Item;

            return project != null;
        }
    }
}
