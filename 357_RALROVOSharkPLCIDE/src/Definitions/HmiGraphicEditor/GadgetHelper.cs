/*
 * Supports copying HMI gadgets through the clipboard by serializing them together with the image
 * resources and templates they depend on. HmiResourceInfo records an image resource's id, name,
 * source path and whether it is a default image, and writes these as attributes. It can also turn
 * a file into a base64 string of its gzip-compressed bytes. After a paste, RecreateResources
 * passes each info to HmiResourcesManager to rebuild the resource under a folder, and returns a
 * map from old ids to the new resources. GadgetCopyPasteHelper bundles the gadgets, resource
 * infos, template infos and source reference, and on reading applies serializer fixes before the
 * gadgets are read.
 */
#nullable enable
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Resources;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// This class is used to encapsulate hmi resource info
    /// to allow resource recreation after deserialization of copy
    /// </summary>
    [SerializationGuid("599AE6CB-5507-49D6-86D5-82773C9D5E83")]
    public class HmiResourceInfo : IRalrovoSerializable
    {
        #region CONSTRUCTORS

        /// <summary>
        /// A parameterless constructor, so the serializer can create an empty instance and then
        /// fill it through ReadFrom.
        /// </summary>
        public HmiResourceInfo()
        {
        }

        #endregion

        #region PUBLIC FIELDS

        /// <summary>
        /// Copied from the item's IdProperty; RecreateResources uses it as the key that maps the
        /// old resource to its recreated one.
        /// </summary>
        public Guid ResourceGuid;

        /// <summary>
        /// For default images this holds OriginalSource, and for any other resource it holds the
        /// current source.
        /// </summary>
        public Uri? ResourcePath;

        public string? ResourceName;

        /// <summary>
        /// Set only when the item's TypeId is "hmi_resources_default_image".
        /// </summary>
        public bool IsDefaultResource;

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Returns false with info set to null when there is no item; otherwise it always succeeds.
        /// </summary>
        public static bool TryCreate(Item? resource, out HmiResourceInfo? info)
        {
            info = null;

            if (resource == null)
            {
                return false;
            }

            info = new HmiResourceInfo();
            info.ResourceGuid = ItemProperties.IdProperty.Get(resource);
            info.ResourceName = ItemProperties.NameProperty.Get(resource);

            // Default images keep their original source rather than the current one, and are
            // flagged so they can be told apart when recreated.
            if (resource.TypeId == "hmi_resources_default_image")
            {
                info.ResourcePath = HmiResourceItemProperties.OriginalSourceProperty.Get(resource);
                info.IsDefaultResource = true;
            }
            else
            {
                info.ResourcePath = HmiResourceItemProperties.SourceProperty.Get(resource);
            }

            return true;
        }

        /// <summary>
        /// Same as the Item overload, but the item is reached through the wrapper, and a
        /// non-default path comes from the wrapper's Source property instead of the item property.
        /// </summary>
        public static bool TryCreate(HmiImageResource? resource, out HmiResourceInfo? info)
        {
            info = null;

            // A wrapper with no Item also fails, because the id, name and type are all read from
            // the item.
            if (resource == null || resource.Item == null)
            {
                return false;
            }

            info = new HmiResourceInfo();
            info.ResourceGuid = ItemProperties.IdProperty.Get(resource.Item);
            info.ResourceName = ItemProperties.NameProperty.Get(resource.Item);

            if (resource.Item.TypeId == "hmi_resources_default_image")
            {
                info.ResourcePath = HmiResourceItemProperties.OriginalSourceProperty.Get(resource.Item);
                info.IsDefaultResource = true;
            }
            else
            {
                info.ResourcePath = resource.Source;
            }

            return true;
        }

        /// <summary>
        /// Accepts only absolute file URIs, and returns null for null, relative or non-file URIs.
        /// </summary>
        public static string? CreateResourceSnapshot(Uri? filePath)
        {
            if (filePath != null && filePath.IsFile && filePath.IsAbsoluteUri)
            { 
                // AbsolutePath keeps percent escapes, so "%20" must become a space before it is
                // usable as a file system path.
                return CreateResourceSnapshot(Uri.UnescapeDataString(filePath.AbsolutePath));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the file does not exist, or when the action gets no stream; otherwise
        /// it returns the gzip-compressed file contents as base64.
        /// </summary>
        public static string? CreateResourceSnapshot(string filePath)
        {
            string? encodedString = null;

            FileInfo fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists)
            {
                fileInfo.PerformActionSafe(fs =>
                    {
                        if (fs == null) return;
                        // The output buffer is sized from the file length so that the whole
                        // compressed result fits in one rented array.
                        int compressBufferSize = GZipHelpers.GetMaxCompressedSize((int) fs.Length);
                        var srcBuffer = ArrayPool<byte>.Shared.Rent(65536);
                        var destBuffer = ArrayPool<byte>.Shared.Rent(compressBufferSize);

                        try
                        {
                            // The MemoryStream wraps the rented array directly, so the number of
                            // compressed bytes is given by Position and not by the buffer length,
                            // since pooled arrays can be larger than requested.
                            using (MemoryStream receiver = new MemoryStream(destBuffer, true))
                            {
                                using (var compressingStream =
                                       new GZipStream(receiver, CompressionMode.Compress, true))
                                {
                                    int ptr = 0;
                                    int readedCount;
                                    // ptr stays 0, so each read refills the rented buffer from its
                                    // start, and only readedCount bytes of it are passed to the
                                    // compressor.
                                    while ((readedCount = fs.Read(srcBuffer, ptr, srcBuffer.Length)) > 0)
                                    {
                                        compressingStream.Write(srcBuffer, 0, readedCount);
                                    }

                                    // Closing flushes the last compressed block and the gzip
                                    // footer into receiver; Position would be too small if it were
                                    // read before this.
                                    compressingStream.Close();
                                }

                                encodedString =
                                    Convert.ToBase64String(destBuffer, 0, (int) receiver.Position);
                            }
                        }
                        finally
                        {
                            // Both rented arrays go back to the shared pool even if compression
                            // throws.
                            ArrayPool<byte>.Shared.Return(srcBuffer);
                            ArrayPool<byte>.Shared.Return(destBuffer);
                        }
                    },
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read
                );
            }

            return encodedString;
        }

        #endregion

        #region IRalrovoSerializable IMPLEMENTATION

        public string DefaultName => GetType().Name;

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());


        /// <summary>
        /// The defaults used here (empty Guid, null, false) match the values that WriteTo leaves
        /// out, so an omitted attribute reads back as the value it had.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            ResourceGuid = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "ResourceGuid", Guid.Empty);
            ResourceName = reader.ReadValueAsAttribute<string?>("http://dev.vendor.example/shark-ide-2", "ResourceName", null);
            ResourcePath = reader.ReadValueAsAttribute<Uri?>("http://dev.vendor.example/shark-ide-2", "ResourcePath", null);
            IsDefaultResource = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "IsDefaultResource", false);
        }

        public void WriteTo(IWriter writer)
        {
            // The id is always written, while the other fields are written only when they are
            // non-null or true.
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "ResourceGuid", ResourceGuid);

            if (ResourceName != null)
            {
                writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "ResourceName", ResourceName);
            }

            if (ResourcePath != null)
            {
                writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "ResourcePath", ResourcePath);
            }

            if (IsDefaultResource)
            {
                writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "IsDefaultResource", IsDefaultResource);
            }
        }

        #endregion

        #region STATIC PUBLIC METHODS

        /// <summary>
        /// Returns null when the input is null or empty, or when no resource had to be created.
        /// Resources that the manager finds already present are left out of the map. Two infos with
        /// the same ResourceGuid that both create a new resource would make Add throw.
        /// </summary>
        public static Dictionary<Guid, ItemReference>? RecreateResources(IEnumerable<HmiResourceInfo>? resourceInfos, Item resourcesFolder)
        {
            if (resourceInfos != null && resourceInfos.Any())
            {
                Dictionary<Guid, ItemReference> recreatedResources = new Dictionary<Guid, ItemReference>();

                foreach (var resourceInfo in resourceInfos)
                {
                    var resource = HmiResourcesManager.Current.GetRecreateImageResourceSource(resourceInfo,
                        resourcesFolder, out bool isNewResource);

                    if (isNewResource)
                    {
                        recreatedResources.Add(resourceInfo.ResourceGuid, resource.GetRefSafe());
                    }
                }

                return recreatedResources.Count > 0 ? recreatedResources : null;
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// This is a helper class that wraps gadget serializer
    /// to allow serialization of gadgets in clipboard
    /// </summary>
    [SerializationGuid("06F3CC31-9980-4A41-9191-2FA992D7AE12")]
    public class GadgetCopyPasteHelper : IRalrovoSerializable
    {
        #region PUBLIC PROPERTIES

        public IEnumerable<GadgetBase>? Gadgets { get; set; }

        public IEnumerable<HmiResourceInfo>? ResourceInfo { get; set; }

        public IDeferredReference? AssociatedSourceReference { get; set; }

        /// <summary>
        /// Neither ReadFrom nor WriteTo includes this value, so it is not kept when the helper is
        /// serialized.
        /// </summary>
        public Guid SourcePageId { get; set; }

        /// <summary>
        /// This information is optional and is used to create missing
        /// templates when copying gadgets
        /// </summary>
        public IEnumerable<HmiTemplateInfo>? TemplateInformations { get; set; }

        #endregion

        #region VIRTUAL PROPERTIES

        /// <summary>
        /// A fixed name, unlike HmiResourceInfo, which uses its type name.
        /// </summary>
        public string DefaultName => "hmiGraphicGadgetCopyPasteHelper";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        #endregion

        #region IRalrovoSerializable IMPLEMENTATION

        public void ReadFrom(IReader reader)
        {
            // The resource and template infos are read before the gadgets, so they are available
            // to recreate what the gadgets refer to.
            ResourceInfo = reader.ReadListOfObjects<HmiResourceInfo>("http://dev.vendor.example/shark-ide-2", "ResourceInfo");
            TemplateInformations =
                reader.ReadListOfObjects<HmiTemplateInfo>("http://dev.vendor.example/shark-ide-2", "TemplateInformations");
            AssociatedSourceReference = reader.ReadAbstractObject("http://dev.vendor.example/shark-ide-2", "AssociatedSourceReference", null) as IDeferredReference;

            if (reader is RalrovoXmlSerializer xmlSerializer)
            {
                //This is necessary because old gadget clipboard copy contains legacy hmi template type
                Module.GraphicHmiLinkUpdateFix.FixGadgetSerializer(xmlSerializer, HmiTemplateType.Interface);
                // The fixes are installed on the serializer before Gadgets is read, so that they
                // apply to the gadget elements in this copy.
                Module.BoolStretchToGadgetStretchFix.FixGadgetSerializer(xmlSerializer);
            }

            Gadgets = reader.ReadListOfObjects<GadgetBase>("http://dev.vendor.example/shark-ide-2", "Gadgets");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects("http://dev.vendor.example/shark-ide-2", "Gadgets", Gadgets);
            writer.WriteListOfObjects("http://dev.vendor.example/shark-ide-2", "ResourceInfo", ResourceInfo);

            // The reference is written only when it can serialize itself; otherwise ReadFrom gets
            // null through its as-cast.
            if(AssociatedSourceReference is IRalrovoSerializable ar)
                writer.WriteAbstractObject("http://dev.vendor.example/shark-ide-2", "AssociatedSourceReference", ar);

            // Template infos are optional and are left out when there are none.
            if (TemplateInformations != null && TemplateInformations.Any())
            {
                writer.WriteListOfObjects("http://dev.vendor.example/shark-ide-2", "TemplateInformations",
                    TemplateInformations);
            }
        }

        #endregion
    }
}
