using System;
using System.Linq;
using System.IO;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Represents information of a file related to a graphic.
    /// </summary>
    public class RelatedFileInfo
    {
        /// <summary>
        /// Gets the definition of the property to which this result was assigned.
        /// </summary>
        public PropertyDefinitionBase Property { get; private set; }

        /// <summary>
        /// Gets the referenced file.
        /// </summary>
        public FileInfo File { get; private set; }

        /// <summary>
        /// Gets the content type of the referenced file.
        /// </summary>
        public FileContentType Type { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelatedFileInfo"/> class.
        /// </summary>
        /// <param name="file">The referenced file.</param>
        /// <param name="contentType">The content type of the file.</param>
        /// <param name="property">The <see cref="PropertyDefinitionBase"/> to which this result was assigned.</param>
        public RelatedFileInfo(FileInfo file, FileContentType contentType, PropertyDefinitionBase property)
        {
            this.File = file;
            this.Type = contentType;
            this.Property = property;
        }

        /// <summary>
        /// Creates information about an image resource layer.
        /// </summary>
        /// <param name="item">The referenced <see cref="Item"/>.</param>
        /// <param name="property">The <see cref="PropertyDefinitionBase"/> to which this result was assigned.</param>
        /// <returns>The <see cref="RelatedFileInfo"/> instance or <see langword="null"/> when the value of the specified <paramref name="item"/> can not be resolved, or when the <paramref name="item"/> is not a resource with a valid file URI.</returns>
        public static RelatedFileInfo Create(Item item, PropertyDefinitionBase property)
        {
            // validate parameters
            if (item == null)
            {
                // A null item is treated like any other unresolvable item, so callers get null
                // rather than an exception.
                return null;
            }

            // check item type
            if (item.TypeId == "hmi_resources_default_image" || item.TypeId == "hmi_resources_image")
            {
                // Only the two image resource item types are considered; any other TypeId falls
                // through to the null result.
                Uri src = HmiResourceItemProperties.SourceProperty.Get(item);
                // Only absolute file URIs map to a file on disk; relative or non-file URIs give
                // null.
                if (src != null && src.IsAbsoluteUri && src.IsFile)
                {
                    // LocalPath can still hold percent-escapes such as %20, so they are decoded
                    // before building the FileInfo; otherwise the path would not match the file
                    // name on disk.
                    FileInfo file = new FileInfo(System.Uri.UnescapeDataString(src.LocalPath));
                    return new RelatedFileInfo(file, FileContentType.Image, property);
                }
            }

            // no image
            return null;
        }

        /// <summary>
        /// Creates information about an image resource layer.
        /// </summary>
        /// <param name="itemRef">The referenced <see cref="ItemReference"/>.</param>
        /// <param name="property">The <see cref="PropertyDefinitionBase"/> to which this result was assigned.</param>
        /// <returns>The <see cref="RelatedFileInfo"/> instance or <see langword="null"/> when the value of the specified <paramref name="itemRef"/> can not be resolved, or when the <paramref name="itemRef"/> does not resolve to a resource with a valid file URI.</returns>
        public static RelatedFileInfo Create(ItemReference itemRef, PropertyDefinitionBase property)
        {
            // valdate parameters
            if (itemRef?.IsResolved != true)
            {
                // Covers both a null reference and one that is not resolved, so Element is only
                // read when it can be used.
                return null;
            }

            // reuse create function
            return Create(itemRef.Element, property);
        }

        /// <summary>
        /// Creates information about a <see cref="HmiImageResource"/> instance.
        /// </summary>
        /// <param name="resource">The <see cref="HmiImageResource"/>.</param>
        /// <param name="property">The <see cref="PropertyDefinitionBase"/> to which this result was assigned.</param>
        /// <returns>The <see cref="RelatedFileInfo"/> instance or <see langword="null"/> when the specified <paramref name="resource"/> has no valid file URI.</returns>
        public static RelatedFileInfo Create(HmiImageResource resource, PropertyDefinitionBase property)
        {
            // valdate parameters
            if (resource == null)
            {
                return null;
            }

            // try to get file URL from resource
            Uri src = resource.Source;
            // Same rule as for items: only an absolute file URI yields a file, so an internal
            // resource gives null.
            if (src != null && src.IsAbsoluteUri && src.IsFile)
            {
                // Decodes percent-escapes the same way as the item overload, so both paths produce
                // the same FileInfo for the same source.
                FileInfo file = new FileInfo(System.Uri.UnescapeDataString(src.LocalPath));
                return new RelatedFileInfo(file, FileContentType.Image, property);
            }

            // no image (e.g. internal resource)
            return null;
        }
    }
}
