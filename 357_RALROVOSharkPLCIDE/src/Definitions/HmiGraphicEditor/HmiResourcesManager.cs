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
        private ImageSource m_Content;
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

        /// <summary>The picture, read from <see cref="Source"/> on first use; null when it can't be read.</summary>
        public ImageSource Content
        {
            get
            {
                if (!m_Loaded)
                {
                    m_Loaded = true;
                    m_Content = Load(Source);
                }
                return m_Content;
            }
        }

        public ImageSource Image => Content;

        /// <summary>A bitmap file read whole; null for none, or for a file WPF can't decode (SVG).</summary>
        private static ImageSource Load(Uri source)
        {
            if (source == null)
                return null;
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = source;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }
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
        private readonly ConditionalWeakTable<Item, HmiImageResource> m_Resources = new ConditionalWeakTable<Item, HmiImageResource>();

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
    }
}
