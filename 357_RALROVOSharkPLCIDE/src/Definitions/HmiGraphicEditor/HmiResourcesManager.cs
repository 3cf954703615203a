using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Windows.Media.Imaging;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// A built-in image (<see cref="ImageResources"/>): its file name, the pack URI it is read from
    /// and the fixed id its resource item gets in every HMI project.
    /// </summary>
    public class HmiDefaultImageResource
    {
        public HmiDefaultImageResource(string name, Uri source, Guid id)
        {
            Name = name;
            Source = source;
            Id = id;
        }

        public string Name { get; }

        public Uri Source { get; }

        public Guid Id { get; }
    }

    /// <summary>
    /// An image resource item of an HMI project ("hmi_resources_image", or
    /// "hmi_resources_default_image" for a built-in one) as the gadgets use it: its file and the
    /// picture read from it (<see cref="Content"/>, whose size the image stretch computes with).
    /// </summary>
    public class HmiImageResource : PropertyChangedNotifierBase
    {
        private IHmiImageResourceContent m_Content;
        private bool m_Loaded;

        public HmiImageResource(Item item)
        {
            Item = item;
        }

        public Item Item { get; }

        /// <summary>The image file (for a built-in image, the pack URI it was created from).</summary>
        public Uri Source => Item.TypeId == "hmi_resources_default_image"
            ? HmiResourceItemProperties.OriginalSourceProperty.Get(Item) ?? HmiResourceItemProperties.SourceProperty.Get(Item)
            : HmiResourceItemProperties.SourceProperty.Get(Item);

        /// <summary>An item taken out of the project's tree has no parent any more.</summary>
        public bool IsDeleted => Item.Parent == null;

        /// <summary>
        /// The picture and its size, read from <see cref="Source"/> on first use: an
        /// <see cref="SvgHmiResource"/> for an SVG file, else a <see cref="BitmapHmiResource"/>;
        /// null when there is no file.
        /// </summary>
        public IHmiImageResourceContent Content
        {
            get
            {
                if (!m_Loaded)
                {
                    m_Loaded = true;
                    var source = Source;
                    if (source != null)
                        m_Content = SvgHmiResource.IsSvg(source) ? new SvgHmiResource(source) : (IHmiImageResourceContent)new BitmapHmiResource(source);
                }
                return m_Content;
            }
        }

        /// <summary>The picture of <see cref="Content"/> (an <see cref="ImageSource"/>), or null.</summary>
        public object Image => Content?.Image;
    }

    /// <summary>
    /// The HMI projects' image resources: the built-in images and their items, the resources the
    /// gadgets' image properties point at (<see cref="GetImageResource"/>), and the resource list
    /// a saved or copied page carries (<see cref="ExtractResourceInfo"/>). Written from its
    /// callers (the class never came); the members not written are listed in the README.
    /// </summary>
    public class HmiResourcesManager
    {
        private static HmiResourcesManager m_Current;
        private ConditionalWeakTable<Item, HmiImageResource> m_Resources = new ConditionalWeakTable<Item, HmiImageResource>();

        /// <summary>The gadget properties that hold an image resource.</summary>
        private static readonly PropertyDefinitionBase<ItemReference>[] ImageProperties =
        {
            GadgetProperties.SourceProperty,
            GadgetProperties.IncreaseButtonSourceProperty,
            GadgetProperties.DecreaseButtonSourceProperty,
            GadgetProperties.StaticImageSourceProperty,
            GadgetProperties.AnimatedImageSourceProperty,
        };

        public static bool IsCreated => m_Current != null;

        public static HmiResourcesManager Current => m_Current ?? (m_Current = new HmiResourcesManager());

        /// <summary>The built-in images (the <see cref="ImageResources"/> the module exports).</summary>
        public IEnumerable<HmiDefaultImageResource> DefaultImages =>
            typeof(ImageResources).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => f.GetValue(null)).OfType<HmiDefaultImageResource>();

        /// <summary>The resource an image property points at; null when it points nowhere.</summary>
        public HmiImageResource GetImageResource(ItemReference reference)
        {
            if (reference == null || !reference.IsResolved || reference.Element == null)
                return null;
            return m_Resources.GetValue(reference.Element, item => new HmiImageResource(item));
        }

        /// <summary>
        /// The item of a built-in image in the project's default images folder (the folder given,
        /// or its "hmi_resources_default_directory" child), created there when missing.
        /// </summary>
        public ItemReference GetCreateDefaultImageItem(HmiDefaultImageResource image, Item resourcesFolder)
        {
            var folder = resourcesFolder.Children.WhereIsItem("hmi_resources_default_directory").OfType<Item>().FirstOrDefault() ?? resourcesFolder;
            var item = folder.Children.WhereIsItem("hmi_resources_default_image").OfType<Item>()
                .FirstOrDefault(child => ItemProperties.IdProperty.Get(child) == image.Id);
            if (item == null)
            {
                item = (Item)Factory.Current.Create("hmi_resources_default_image", new object[]
                {
                    ItemProperties.NameProperty, image.Name,
                    ItemProperties.IdProperty, image.Id,
                    HmiResourceItemProperties.OriginalSourceProperty, image.Source,
                });
                folder.Children.Add(item);
            }
            return item.GetRef();
        }

        /// <summary>The image resources the gadgets' image properties point at, each once.</summary>
        public IEnumerable<HmiResourceInfo> ExtractResourceInfo(IEnumerable<GadgetBase> gadgets)
        {
            var seen = new HashSet<Guid>();
            foreach (var gadget in gadgets)
            {
                foreach (var property in ImageProperties)
                {
                    var reference = property.Get(gadget);
                    if (reference == null || !reference.IsResolved)
                        continue;
                    if (HmiResourceInfo.TryCreate(reference.Element, out var info) && seen.Add(info.ResourceGuid))
                        yield return info;
                }
            }
        }

        /// <summary>
        /// The resource item a saved or copied page lists (<see cref="HmiResourceInfo"/>) in the
        /// project whose resources folder is given: the item of that id where the project has it,
        /// else a new one made from the listed file under the listed name (a built-in image as its
        /// default item); <paramref name="isNewResource"/> tells which. Null for a built-in image
        /// the module doesn't know or with no folder.
        /// </summary>
        public Item GetRecreateImageResourceSource(HmiResourceInfo resourceInfo, Item resourcesFolder, out bool isNewResource)
        {
            isNewResource = false;
            if (resourceInfo == null || resourcesFolder == null)
                return null;

            var existing = new[] { resourcesFolder }.FlattenTree(item => item.Children.OfType<Item>())
                .FirstOrDefault(item => item.IsAnyItemOf("hmi_resources_image", "hmi_resources_default_image")
                    && ItemProperties.IdProperty.Get(item) == resourceInfo.ResourceGuid);
            if (existing != null)
                return existing;

            if (resourceInfo.IsDefaultResource)
            {
                var image = DefaultImages.FirstOrDefault(i => i.Id == resourceInfo.ResourceGuid || i.Source == resourceInfo.ResourcePath);
                if (image == null)
                    return null;
                isNewResource = image.Id != resourceInfo.ResourceGuid;
                return GetCreateDefaultImageItem(image, resourcesFolder).Element;
            }

            var name = DetermineNonCollidingNewName(resourcesFolder, resourceInfo.ResourceName ?? resourceInfo.ResourcePath?.Segments.LastOrDefault() ?? "image");
            var resource = (Item)Factory.Current.Create("hmi_resources_image", new object[]
            {
                ItemProperties.NameProperty, name,
                HmiResourceItemProperties.SourceProperty, resourceInfo.ResourcePath,
            });
            resourcesFolder.Children.Add(resource);
            isNewResource = true;
            return resource;
        }

        /// <summary>
        /// Points the gadgets' image properties that name a resource id of the map at the item the
        /// map gives for it (the resources <see cref="GetRecreateImageResourceSource"/> made anew).
        /// </summary>
        public void UpdateGadgetImages(IDictionary<Guid, ItemReference> recreatedResources, IEnumerable<GadgetBase> gadgets)
        {
            if (recreatedResources == null || gadgets == null)
                return;
            foreach (var gadget in gadgets)
            {
                foreach (var property in ImageProperties)
                {
                    if (property.IsDefinedFor(gadget) && property.Get(gadget) is ItemReference reference
                        && recreatedResources.TryGetValue(reference.ItemId, out var recreated))
                        property.Set(gadget, recreated);
                }
            }
        }

        /// <summary>The name given, or the first free "name_n" where the folder has a child of that name.</summary>
        public string DetermineNonCollidingNewName(Item folder, string name)
        {
            return SolutionRules.DetermineNonCollidingNewName(name, folder.Children.OfType<Item>().Select(child => ItemProperties.NameProperty.Get(child)));
        }

        /// <summary>
        /// The folder the project's image files are kept in: "HmiResources" under the definition directory given
        /// (the resources' relative sources are relative to it), created when missing.
        /// </summary>
        public System.IO.DirectoryInfo GetCreateResourcesDirectory(string definitionStreamDirectory)
        {
            return System.IO.Directory.CreateDirectory(System.IO.Path.Combine(definitionStreamDirectory, "HmiResources"));
        }

        /// <summary>
        /// The recreated-resources table of a resources folder, for one bundler at a time: the folder is held
        /// until the returned transaction is disposed, so two templates needing the same image recreate it once.
        /// </summary>
        public IDisposable ResourceRecreationTransaction(Item resourcesFolder, out Dictionary<Guid, ItemReference> recreatedResources)
        {
            System.Threading.Monitor.Enter(resourcesFolder);
            recreatedResources = HmiResourceItemProperties.RecreatedResourcesProperty.Get(resourcesFolder);
            return new ActionDisposable(() => System.Threading.Monitor.Exit(resourcesFolder));
        }

        /// <summary>A pasted resource's source was rewritten: its picture is read again from the new file.</summary>
        public void RegisterPastedImageResource(Item item) => m_Resources.Remove(item);

        // The solution's events and its save (HmiResourcesManagerSubscriptions): a resource added, removed or saved
        // is read again on next use, and a closed solution's resources are forgotten.
        internal void OnResourceItemAdded(Item item) => m_Resources.Remove(item);

        internal void OnResourceItemRemoved(Item item) => m_Resources.Remove(item);

        internal void OnSolutionClosed() => m_Resources = new ConditionalWeakTable<Item, HmiImageResource>();

        internal void OnItemsSaved(Item[] items)
        {
            foreach (var item in items ?? Array.Empty<Item>())
                m_Resources.Remove(item);
        }
    }
    /// <summary>
    /// The image-resource folders the property grid's image pickers offer: a gadget's (or a style
    /// preview's) own HMI project's resources folder, and those of every HMI project in the solution.
    /// </summary>
    public static class HmiResourcesFolderExtensions
    {
        public static Item GetProjectResources(this GadgetBase gadget) => GetProjectResources(gadget?.ParentItem);

        public static Item GetProjectResources(this GadgetStylePreviewView view) => GetProjectResources(view?.WrappedItem.ParentStyles?.ParentItem);

        public static IEnumerable<Item> GetSolutionResources(this GadgetBase gadget) => GetSolutionResources(gadget?.ParentItem);

        public static IEnumerable<Item> GetSolutionResources(this GadgetStylePreviewView view) => GetSolutionResources(view?.WrappedItem.ParentStyles?.ParentItem);

        private static Item GetProjectResources(Item item) =>
            item?.ParentsFirstOrDefault("hmi_project")?.Children.OfType<Item>().FirstOrDefault(child => child.IsItem("hmi_resources_root_directory"));

        private static IEnumerable<Item> GetSolutionResources(Item item)
        {
            var root = item?.ParentsAndSelf().OfType<Item>().LastOrDefault();
            return root == null
                ? Enumerable.Empty<Item>()
                : root.Descendants().OfType<Item>().Where(child => child.IsItem("hmi_resources_root_directory")).ToList();
        }
    }
}
