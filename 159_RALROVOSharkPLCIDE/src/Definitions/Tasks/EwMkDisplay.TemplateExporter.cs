using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.HmiData.EmbeddedWizard.MK;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGadgetModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using GadgetBase = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetBase;
using ScreenSaver = RALROVO.HmiData.EmbeddedWizard.MK.ScreenSaver;
using Document = RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
    /// <summary>
    /// EW xH Display task body.
    /// </summary>
    public static class EwMkDisplayTemplateExporter {
        #region Fields

        /// <summary>
        /// Defines the identification of <see cref="ExportLog"/> category for EW xH Display templates.
        /// </summary>
        public const string EwMkDisplayTemplateExportCategory = "Embedded Wizard Display HMI Template Export";

        /// <summary>
        /// Identifies the task that starts the EW xH Display template export.
        /// </summary>
        public const string CreateEwMkDisplayTemplateStartTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.EwMkDisplayTemplateExporter.CreateEwMkDisplayTemplateStartTask";

        /// <summary>
        /// Identifies the task that initializes the export (working) directory for EW Display templates.
        /// </summary>
        public const string InitExportDirectoryTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.EwMkDisplayTemplateExporter.InitExportDirectory";

        /// <summary>
        /// Identifies the task that validates the data model for the EW Display template export.
        /// </summary>
        public const string ValidateDataModelTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.EwMkDisplayTemplateExporter.ValidateDataModel";

        /// <summary>
        /// Identifies the task that performs the export to the export directory.
        /// </summary>
        public const string ExportTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.EwMkDisplayTemplateExporter.Export";

        /// <summary>
        /// Starts the EW Display template export: marks the export as a self export, registers the
        /// connection data of the target device and sets the log category and export culture.
        /// </summary>
        [Task(CreateEwMkDisplayTemplateStartTask)]
        private static void CreateEwMkDisplayTemplateStartImpl(EwMkDisplayTemplateExportParameters parameters) {
            // Every task in the chain returns at once if an earlier step recorded an error, so the
            // first failure stops the whole export.
            if (parameters.ContainsError) {
                return;
            }
            Document.Item currentTargetDevice = parameters.TargetDevice;
            string capsKey = parameters.GetCapsKey(null);
            DeployPlatformRegistration registration = parameters.DeployPlatform;
            // The export is marked as a self export before the connection is registered.
            parameters.SetSelfExport();
            HmiConnectionData connection;
            try {
                // The device is passed twice, once as the target and once as the connection
                // source.
                connection = new HmiConnectionData(currentTargetDevice, currentTargetDevice);
            } catch (Exception connectionDataException) {
                // If building the connection fails, an empty connection is still registered so
                // later steps find an entry, and the failure is reported as a validation error.
                connection = HmiConnectionData.Empty;
                parameters.EmitValidationResult(ValidationResult.CreateError(
                    SH.Format(GT._("Cannot create connection parameters for device '{0}': {1}"),
                        currentTargetDevice.GetName(), connectionDataException.Message)));
            }
            parameters.RegisterConnection(currentTargetDevice, connection);
            parameters.LogCategory = EwMkDisplayTemplateExportCategory;
            // The export culture is fixed to "en" regardless of the IDE language.
            const string exportCulture = "en";
            parameters.ExportCulture = exportCulture;
        }

        /// <summary>
        /// Initializes a working/export directory for EW Display templates.
        /// </summary>
        /// <param name="parameters">An object that specifies the export settings.</param>
        [Task(InitExportDirectoryTask, CreateEwMkDisplayTemplateStartTask)]
        public static void InitExportDirectoryImpl(EwMkDisplayTemplateExportParameters parameters) {
            // Runs after the start task, as declared in its Task attribute.
            if (parameters.ContainsError) {
                return;
            }
            var directory = parameters.WorkingDirectory;
            // The working directory is deleted and then recreated, so files from an earlier export
            // never remain in it.
            FileAccessLock.DeleteDirectory(directory, GT._("Error during cleanup of export directory"));
            FileAccessLock.CreateDirectory(directory, GT._("Error during creation of export directory"));
        }

        /// <summary>
        /// Validates the data model for the Embedded Wizard HMI template export.
        /// </summary>
        /// <param name="parameters">An object that specifies the export settings.</param>
        [Task(ValidateDataModelTask, InitExportDirectoryTask)]
        public static void ValidateDataModelImpl(EwMkDisplayTemplateExportParameters parameters) {
            if (parameters.ContainsError) {
                return;
            }

            // If the deploy platform's validator is not an EwMkDisplayTemplateValidator, no
            // validation takes place and the step passes silently.
            var validator = parameters.DeployPlatform.Validator as EwMkDisplayTemplateValidator;
            validator?.ValidateDataModel(parameters);
        }

        /// <summary>
        /// Exports the template to the result file: resolves the offsets of every variable link
        /// of the template item, its pages and their gadgets (the link properties and the links
        /// the gadget metadata lists), writes the 010 document (metadata and one page per editor
        /// page, the page id being its position) and copies the images the gadgets use into the
        /// working directory's <c>img</c> folder, named as the gadgets address them.
        /// </summary>
        /// <param name="parameters">An object that specifies the export settings.</param>
        [Task(ExportTask, ValidateDataModelTask)]
        public static void ExportImpl(EwMkDisplayTemplateExportParameters parameters) {
            if (parameters.ContainsError) {
                return;
            }
            HmiGraphicTemplate template = parameters.TargetTemplate;
            Document.Item templateItem = template.ParentItem;
            GraphicEditorPageImpl[] editorPages = template.EditorPages.Cast<GraphicEditorPageImpl>().ToArray();
            GadgetBase[] gadgets = editorPages.SelectMany(page => page.Gadgets).ToArray();

            // Every link property set on a target is resolved; an unresolved link keeps no
            // offset and is exported as an empty pointer.
            var linkProperties = Document.DefinitionManager.Current.Properties.OfType<Document.PropertyDefinitionBase<HmiLinkBase>>().ToArray();
            foreach (object target in new object[] { templateItem }.Concat(editorPages).Concat(gadgets)) {
                foreach (var linkProperty in linkProperties.Where(property => property.IsDefinedFor(target))) {
                    HmiLinkBase link = linkProperty.Get(target);
                    if (link != null) {
                        parameters.AddUpdateExtractedLinkHmiOffsetData(new EwMkExtractedLink((target, null, linkProperty)) { HmiOffsetData = GetHmiOffsetData(parameters, link) });
                    }
                }
            }
            foreach (var extractedLink in GetHmiLinksFromGadgetsMetadata(gadgets).Where(extractedLink => extractedLink.HmiLink != null)) {
                extractedLink.HmiOffsetData = GetHmiOffsetData(parameters, extractedLink.HmiLink);
                parameters.AddUpdateExtractedLinkHmiOffsetData(extractedLink);
            }

            var definitions = HmiGraphicGadgetManager.Current.HmiGraphicGadgetDefinitions.OfType<EwMkGraphicGadgetDefinition>()
                .GroupBy(definition => definition.TypeId).ToDictionary(group => group.Key, group => group.First());
            var document = new RALROVO.HmiData.EmbeddedWizard.MK.Document {
                Metadata = new Metadata {
                    Width = (uint)HmiGraphicTemplateItemProperties.PageWidth.Get(templateItem),
                    Height = (uint)HmiGraphicTemplateItemProperties.PageHeight.Get(templateItem),
                    DisplayInitialProperties = EwMkGraphicTemplateItemProperties.DisplayInitialProperties.Get(templateItem) ? 1u : 0u,
                    CurrentPageIdVariable = parameters.GetVariableLinkHmiOffsetData(templateItem, EwMkGraphicTemplateItemProperties.CurrentPageIdVariableProperty).ToEwMkDataPointer()
                },
                Pages = editorPages.Select((page, index) => GetEwMkPage(page, (uint)index, definitions, parameters)).ToArray()
            };
            byte[] bytes = document.GetBytes().ToArray();
            parameters.ResultFile.PerformActionSafe(stream => stream.Write(bytes, 0, bytes.Length), FileMode.Create, FileAccess.Write);

            // The gadgets address an image as /img/<file name without extension>; the upload task
            // sends each file of the img folder to the display's image folder under its own name.
            var imageDirectory = new DirectoryInfo(Path.Combine(parameters.WorkingDirectory.FullName, "img"));
            foreach (var imageItem in gadgets.SelectMany(GetImageResources).Select(reference => reference.Element).Where(item => item != null).Distinct()) {
                Uri source = HmiResourceItemProperties.SourceProperty.Get(imageItem);
                if (source != null) {
                    imageDirectory.CreateDirectory(GT._("Error during creation of export directory"));
                    new FileInfo(source.LocalPath).CopyFile(new FileInfo(Path.Combine(imageDirectory.FullName, Path.GetFileNameWithoutExtension(source.LocalPath))), true);
                }
            }
        }

        /// <summary>
        /// Gets the offset of a variable link in the image of the device it names, or of the
        /// exported device for a link without one; <c>null</c> when it is not found.
        /// </summary>
        private static HmiOffsetData GetHmiOffsetData(EwMkDisplayTemplateExportParameters parameters, HmiLinkBase link) {
            Document.Item source = parameters.TargetDevice;
            IHmiLinkBase exportedLink = link;
            if (link is IHmiDeviceVariableLink deviceLink) {
                if (deviceLink.ItemReference == null || !deviceLink.ItemReference.IsResolved) {
                    return null;
                }
                source = deviceLink.ItemReference.Element;
                exportedLink = deviceLink.InnerLink;
            }
            object idMap = parameters.GetRetrieveIdMap(source);
            HmiOffsetData offsetData = HmiExportOffsetCache.Current.GetCreateHmiOffsetData(exportedLink, parameters.GetRetrieveImage(source),
                idMap as RALROVO.SharkPLC.IDE.Definitions.CompilationModel.IdMap, source, idMap as RALROVO.SharkPLC.ExecutableImage.CommunicationUidSection);
            return offsetData != null && offsetData.IsCorrect ? offsetData : null;
        }

        /// <summary>
        /// Gets a <see cref="IPage"/> for the Embedded Wizard x HMI display from the provided
        /// editor page.
        /// </summary>
        /// <param name="editorPage">The editor page that provides input data for the export.</param>
        /// <param name="id">The id of the page.</param>
        /// <param name="ewMkGraphicGadgetDefinitionsDictionary">A dictionary that contains Embedded Wizard x HMI gadget definitions for all supported gadget types.</param>
        /// <param name="exportParameters">The parameters for the export.</param>
        /// <returns>The resulting <see cref="IPage"/>.</returns>
        private static IPage GetEwMkPage(GraphicEditorPageImpl editorPage,
            uint id,
            Dictionary<string, EwMkGraphicGadgetDefinition> ewMkGraphicGadgetDefinitionsDictionary, EwMkDisplayTemplateExportParameters exportParameters) {
            // Any page type other than ScreenSaver, including unknown values, is exported as a
            // normal page.
            switch (EwMkGraphicEditorPageProperties.PageTypeProperty.Get(editorPage)) {
                case PageType.Page:
                default:
                    return new Page {
                        Id = id,
                        Gadgets = editorPage.Gadgets.Select(gadget => {
                            EwMkGraphicGadgetDefinition gadgetDefinition;
                            // A gadget whose type has no definition in the dictionary becomes a
                            // null entry, so the gadget array keeps the same length and order as
                            // the editor page.
                            return ewMkGraphicGadgetDefinitionsDictionary.TryGetValue(gadget.TypeId, out gadgetDefinition)
                                ? gadgetDefinition.EwMkExport.Invoke(gadget, exportParameters)
                                : null;
                        }).ToArray(),
                        PinType = EwMkGraphicEditorPageProperties.PinTypeProperty.Get(editorPage),
                        PinText = new TextData { Text = EwMkGraphicEditorPageProperties.PinTextProperty.Get(editorPage) },
                        PinVariable = EwMkGraphicGadgetDefinitions.ToEwMkDataPointer(
                            exportParameters.GetVariableLinkHmiOffsetData(editorPage, EwMkGraphicEditorPageProperties.PinVariableProperty))
                    };
                // Brightness and time interval for the screen saver come from the parent template
                // item, not from the page, and a screen saver carries no id or pin data.
                case PageType.ScreenSaver:
                    return new ScreenSaver {
                        Brightness = EwMkGraphicTemplateItemProperties.BrightnessProperty.Get(editorPage.ParentItem),
                        TimeInterval = EwMkGraphicTemplateItemProperties.TimeIntervalProperty.Get(editorPage.ParentItem),
                        Gadgets = editorPage.Gadgets.Select(gadget => {
                            EwMkGraphicGadgetDefinition gadgetDefinition;
                            return ewMkGraphicGadgetDefinitionsDictionary.TryGetValue(gadget.TypeId, out gadgetDefinition)
                                ? gadgetDefinition.EwMkExport.Invoke(gadget, exportParameters)
                                : null;
                        }).ToArray()
                    };
            }
        }

        /// <summary>
        /// Gets links for the Hmi from the nested <see cref="GadgetMetadata"/> of given <see cref="GadgetBase"/>s and their child gadgets.
        /// </summary>
        /// <param name="gadgets">The gadget items to get the metadata from.</param>
        /// <returns>The extracted links for the Hmi, <c>null</c> if no link found.</returns>
        private static IEnumerable<EwMkExtractedLink> GetHmiLinksFromGadgetsMetadata(IEnumerable<GadgetBase> gadgets) {
            // A null input gives null, but an input with no links gives an empty array, so callers
            // must handle both cases.
            if (gadgets == null) {
                return null;
            }
            var extractedLinks = new List<EwMkExtractedLink>();
            foreach (var gadget in gadgets) {
                // A gadget that has no link getter defined, or whose getter returns null, adds no
                // links.
                IEnumerable<EwMkExtractedLink> nestedMetadataExtractedLinks = EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter.Get(gadget)?.Invoke(gadget);
                if (nestedMetadataExtractedLinks != null) {
                    extractedLinks.AddRange(nestedMetadataExtractedLinks);
                }
            }
            return extractedLinks.ToArray();
        }

        /// <summary>
        /// Gets <see cref="ItemReference"/> referenced by given <paramref name="gadget"/>.
        /// </summary>
        /// <param name="gadget">The gadget to get image resources of.</param>
        /// <returns>An <see cref="IEnumerable{T}"/> of <see cref="ItemReference"/> to image resource data of the given <paramref name="gadget"/>.</returns>
        private static IEnumerable<ItemReference> GetImageResources(GadgetBase gadget) {
            // Each image property is read only when it is defined for the gadget's type, and null
            // references are skipped. The same image can be yielded more than once, for example as
            // both the source and a state mapping.
            if (EwMkGadgetProperties.ImageSourceProperty.IsDefinedFor(gadget)) {
                var imageSourceReference = EwMkGadgetProperties.ImageSourceProperty.Get(gadget);
                if (imageSourceReference != null) {
                    yield return imageSourceReference;
                }
            }
            if (EwMkGadgetProperties.ImageStateMappingsProperty.IsDefinedFor(gadget)) {
                var imageStateMappings = EwMkGadgetProperties.ImageStateMappingsProperty.Get(gadget);
                if (imageStateMappings != null) {
                    foreach (var stateMapping in imageStateMappings) {
                        if (stateMapping.ImageSource != null) {
                            yield return stateMapping.ImageSource;
                        }
                    }
                }
            }
            if (EwMkGadgetProperties.ButtonStateMappingsProperty.IsDefinedFor(gadget)) {
                var imageStateMappings = EwMkGadgetProperties.ButtonStateMappingsProperty.Get(gadget);
                if (imageStateMappings != null) {
                    foreach (var stateMapping in imageStateMappings) {
                        if (stateMapping.ImageSource != null) {
                            yield return stateMapping.ImageSource;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Bundles the export tasks for EW Display template exporter.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<EwMkDisplayTemplateExportParameters> Bundle = new TaskBundleDefinition<EwMkDisplayTemplateExportParameters>(CreateEwMkDisplayTemplateStartTask);
    }
}
