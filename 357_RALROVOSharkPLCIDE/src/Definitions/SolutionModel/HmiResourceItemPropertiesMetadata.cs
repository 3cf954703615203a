/*
 * Registers the metadata for the item kinds in the HMI resources tree of a solution. Each
 * MetadataDefinition.Create call takes a string key and then property/value pairs: display name,
 * property-grid group, weight, icon, allowed child keys and document file extension. The
 * ValidChildKeys sets tie the definitions into a tree by key, so renaming a key means updating
 * every set that lists it.
 */
using RALROVO.Core.Gettext;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    internal static class HmiResourceItemPropertiesMetadata
    {
        /// <summary>
        /// The root is the only definition here whose child set includes
        /// "hmi_resources_default_directory". Because of that, the default images folder can sit
        /// directly under the root but not inside an ordinary resource directory. The root and the
        /// default directory both set WeightProperty to int.MaxValue.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        private static readonly MetadataDefinition m_HmiResourcesRootDirectoryMetadata = MetadataDefinition.Create("hmi_resources_root_directory", MetadataProperties.DisplayName, "Resources".LC(), 
                                                                                                                  MetadataProperties.PropertyGridGroupName, "Resources".LC(),
                                                                                                                  MetadataProperties.WeightProperty, int.MaxValue, MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/folder_16_enabled.png",
                                                                                                                  MetadataProperties.ValidChildKeys, new HashSet<string> { "hmi_resources_default_directory", "hmi_resources_directory", "hmi_resources_image","hmi_graphic_gadget_styles","hmi_resources_user_dataset" });

        /// <summary>
        /// An ordinary directory lists itself among its allowed children, so resource directories
        /// can nest to any depth. Images, gadget style files and user datasets are also allowed
        /// inside it.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        private static readonly MetadataDefinition m_HmiResourcesDirectoryMetadata = MetadataDefinition.Create("hmi_resources_directory",
                                                                                     MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/folder_16_enabled.png",
                                                                                     MetadataProperties.ValidChildKeys, new HashSet<string> { "hmi_resources_directory", "hmi_resources_image","hmi_graphic_gadget_styles","hmi_resources_user_dataset" });

        /// <summary>
        /// An image item has no ValidChildKeys entry, unlike the three folder definitions in this
        /// class.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        private static readonly MetadataDefinition m_HmiResourcesImageMetadata = MetadataDefinition.Create("hmi_resources_image",
                                                                                 MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/image_16_enabled.png");

        /// <summary>
        /// The default directory accepts only "hmi_resources_default_image" children, which keeps
        /// default images apart from user images and subfolders.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        private static readonly MetadataDefinition m_HmiDefaultImagesDirectoryMetadata = MetadataDefinition.Create("hmi_resources_default_directory",
                                                                                         MetadataProperties.WeightProperty, int.MaxValue, MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/folder_16_enabled.png",
                                                                                         MetadataProperties.ValidChildKeys, new HashSet<string> { "hmi_resources_default_image" });

        /// <summary>
        /// A default image has its own key, separate from "hmi_resources_image", so the default
        /// directory's child set can admit it while rejecting ordinary images. It uses the same
        /// icon as an ordinary image.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        private static readonly MetadataDefinition m_HmiResourcesDefaultImageMetadata = MetadataDefinition.Create("hmi_resources_default_image",
                                                                                        MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/image_16_enabled.png");

        /// <summary>
        /// Gadget styles are the only item here that sets DocumentFileExtension, with "ghmis", and
        /// a property-grid group name. Their icon comes from the HmiGraphicEditor assembly rather
        /// than the Solution assembly, as the WPF pack URIs show.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        private static readonly MetadataDefinition m_HmiGraphicGadgetStylesMetadata = MetadataDefinition.Create("hmi_graphic_gadget_styles", 
                                                                                         MetadataProperties.PropertyGridGroupName, "HMI Graphic Gadget Styles Properties".LC(),
                                                                                         MetadataProperties.DocumentFileExtension, "ghmis", 
                                                                                         MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/hmiStyle_16_enabled.png");
    }
}
