/*
 * Validates HMI templates whose pages mix graphic pages and text-menu pages against a target
 * device and deploy platform, in two separate passes. The data-model pass runs shared property
 * checks on every page and then branches by page type: graphic pages get page-level and per-gadget
 * checks, text pages get a memory check plus a recursive walk of their template's menu entries,
 * and any other page type gets a warning. The export-model pass checks gadget offset data, and for
 * text pages it walks each page's exporter tree, reading offset data from the exporter's linked
 * variables. All findings go to the supplied emitter.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.Text;
using System;
using System.Collections.Generic;
using static RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasksText;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public static class GraphicalTextTemplateValidationHelpers
    {
        /// <summary>
        /// Data-model pass. The device capabilities and the LCD caps key are read once, before the
        /// loop, and reused for every page.
        /// </summary>
        public static void MixedPagesDataModelValidationImplementation(IValidationResultEmitter output, Item targetDevice, DeployPlatformRegistration platform,
            Item templateItem, IGraphicEditorPageView[] pages)
        {
            var specialCaps = TerminalProperties.HwCapabilities.Get(targetDevice);
            var displayCapsKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);
            var lcdCapsKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiEditor.LCDPlatform);
            // Several text pages can share one HmiTextTemplate. Only the first page that adds it
            // triggers TextTemplateDataModelValidation, so a shared template's results are not
            // emitted once per page.
            var templates = new HashSet<HmiTextTemplate>();
            foreach (var page in pages)
            {
                // Each pair's second item is emitted as the result, and its first item is passed
                // as the last argument to the emit helper. Graphic pages, text pages and pages of
                // other types all get this check.
                foreach (var pair in page.WrappedItem.CommonPropertyValidation(platform, targetDevice))
                {
                    GraphicalTemplateValidationHelpers.EmitPageValidationResult(output, page.WrappedItem, pair.Item2, pair.Item1);
                }
                if (page is IGraphicEditorGraphicPageView graphicPage)
                {
                    foreach (var pageValidationPair in GraphicalTemplateValidationHelpers.CommonGraphicEditorPageValidation(graphicPage, targetDevice, specialCaps, platform))
                    {
                        GraphicalTemplateValidationHelpers.EmitPageValidationResult(output, page.WrappedItem, pageValidationPair, null);
                    }

                    foreach (var gadgetView in graphicPage.AllGadgets)
                    {
                        GadgetBase gadget = gadgetView.WrappedItem;
                        foreach (var pair in gadget.CommonPropertyValidation(platform, targetDevice))
                        {
                            GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(output, gadget, pair.Item2, pair.Item1);
                        }
                    }
                }
                else if (page is TextMenuGraphicEditorPageView textPage)
                {
                    HmiTextTemplate template = textPage.SourceTemplate;
                    if (template != null)
                    {
                        // Results for the text template are attached to both the containing
                        // template item and the text template's own parent item.
                        var templateItems = new []{ templateItem, template.ParentItem };
                        if (templates.Add(template))
                        {
                            TextTemplateDataModelValidation(template, targetDevice, lcdCapsKey,
                                platform.Platform.MemoryCapsKey,
                                platform, output, templateItems);
                        }
                    }
                }
                else
                {
                    // Pages that are neither graphic nor text-menu pages are not skipped silently;
                    // each one yields an unsupported-page warning.
                    GraphicalTemplateValidationHelpers.EmitPageValidationResult(output, page.WrappedItem,
                        ValidationResult.CreateWarning(GraphicalTemplateValidationErrors.UnsupportedTypeOfPage), null);
                }
            }
        }

        /// <summary>
        /// Runs the HT200-based memory validator and then validates every menu entry below the
        /// root. The validator is disposed when the using block ends, so entries are walked while
        /// it is still alive. When templateItems is omitted, null is passed through to the emitter.
        /// </summary>
        public static void TextTemplateDataModelValidation(HmiTextTemplate template, Item targetDevice, string lcdCapsKey, 
            string memoryCapsKey, DeployPlatformRegistration platform, IValidationResultEmitter output, Item [] templateItems = null)
        {
            using (var validator = new HT200BasedMemoryValidator(template, targetDevice, lcdCapsKey, memoryCapsKey))
            {
                foreach (var pair in validator.ValidationResults)
                {
                    var validation = pair.Value;
                    // The validator's result map can hold null values; these are treated as having
                    // nothing to report and are skipped.
                    if (validation != null)
                    {
                        output.EmitValidationResult(validation, templateItems);
                    }
                }
                // The root entry's own gadget is not checked; only its children and their
                // descendants are. For root children A (with child A1) and B, the order is A, A1,
                // B.
                foreach (HmiTextMenuEntry entry in template.RootMenuEntry.ChildrenEx)
                {
                    TextEntryDataModelValidation(entry, output, platform, targetDevice, templateItems);
                }
            }
        }

        /// <summary>
        /// Export-model pass. Unlike the data-model pass, it runs no page-level checks, does not
        /// deduplicate shared text templates, and ignores pages of other types without a warning.
        /// </summary>
        public static void MixedPagesExportModelValidationImplementation(IValidationResultEmitter output, Item targetDevice, 
            DeployPlatformRegistration platform, Item templateItem, IGraphicEditorPageView[] pages)
        {
            foreach (var page in pages)
            {
                if (page is IGraphicEditorGraphicPageView graphicPage)
                {
                    foreach (var gadgetView in graphicPage.AllGadgets)
                    {
                        GadgetBase gadget = gadgetView.WrappedItem;
                        // Offset checks here use the gadget view rather than the wrapped gadget.
                        // Results are still emitted against the wrapped gadget.
                        foreach (var pair in GraphicalTemplateValidationHelpers.GadgetOffsetDataValidation(gadgetView, targetDevice, platform))
                        {
                            GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(output, gadget, pair.Item2, pair.Item1);
                        }
                    }
                }
                else if (page is TextMenuGraphicEditorPageView textPage)
                {
                    HmiTextTemplate template = textPage.SourceTemplate;
                    if (template != null)
                    {
                        var templateItems = new[] { templateItem, template.ParentItem };

                        foreach (var exporter in textPage.Exporters)
                        {
                            TextEntryExportModelValidation(exporter, output, platform, targetDevice, templateItems);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first recursion: an entry's gadget is checked before its children, and all
        /// findings are reported against the same templateItems.
        /// </summary>
        private static void TextEntryDataModelValidation(HmiTextMenuEntry entry, IValidationResultEmitter output, DeployPlatformRegistration platform,
            Item targetDevice, Item[] templateItems)
        {
            foreach (var pair in entry.Gadget.CommonPropertyValidation(platform, targetDevice))
            {
                EmitEntryValidationResult(pair.Item2, entry, templateItems, output, pair.Item1);
            }
            foreach (HmiTextMenuEntry entryChild in entry.ChildrenEx)
            {
                TextEntryDataModelValidation(entryChild, output, platform, targetDevice, templateItems);
            }
        }

        /// <summary>
        /// Mirrors the data-model recursion, but walks the exporter tree rather than the menu-entry
        /// tree. The lambda supplies offset data on demand for whichever property the offset check
        /// asks about.
        /// </summary>
        private static void TextEntryExportModelValidation(TextGadgetExporterBase exporter, IValidationResultEmitter output, DeployPlatformRegistration platform,
            Item targetDevice, Item[] templateItems)
        {
            HmiTextMenuEntry entry = exporter.Entry;
            foreach (var pair in TextTemplateValidationHelpers.GadgetOffsetDataValidation(entry.Gadget, prop => GetOffsetDataFromExporter(exporter, prop), targetDevice, platform))
            {
                EmitEntryValidationResult(pair.Item2, entry, templateItems, output, pair.Item1);
            }
            foreach (var child in exporter.Children)
            {
                TextEntryExportModelValidation(child, output, platform, targetDevice, templateItems);
            }
        }

        /// <summary>
        /// Lazy iterator that maps each matching linked variable to its offset data. A null
        /// variable yields null instead of being dropped, so the sequence keeps one slot for each
        /// match.
        /// </summary>
        private static IEnumerable<HmiOffsetData> GetOffsetDataFromExporter(TextGadgetExporterBase exporter, PropertyDefinitionBase prop)
        {
            IEnumerable<LinkedVariable> variables = GetVariablesFromExporter(exporter, prop);
            if (variables != null)
            {
                foreach (var variable in variables)
                {
                    if (variable != null)
                    {
                        yield return variable.OffsetData;
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Yields nothing when the exporter does not implement ILinkedVariables. Otherwise it
        /// yields, in order, every linked variable whose property equals prop, which can be several
        /// or none.
        /// </summary>
        private static IEnumerable<LinkedVariable> GetVariablesFromExporter(TextGadgetExporterBase exporter, PropertyDefinitionBase prop)
        {
            if (exporter is ILinkedVariables linkedVariables)
            {
                foreach (var variable in linkedVariables.LinkedVariables)
                {
                    if (prop.Equals(variable.Property))
                    {
                        yield return variable;
                    }
                }
            }
        }
    }
}
