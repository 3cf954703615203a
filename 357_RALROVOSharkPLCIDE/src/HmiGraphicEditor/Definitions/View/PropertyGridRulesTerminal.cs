/*
 * Builds property-grid rules for "terminal" and "controller" items, covering the graphic
 * definition path, the device template and two limit-ignore flags. All four are visible only when
 * the item's hardware capabilities report a graphical display. The path and the template are kept
 * consistent with each other. Setting, picking or resetting the path clears the template, and
 * resetting the template clears both. Choosing a template derives the path from that template's
 * export path, or clears the path when there is no template. A path picked in the file dialog is
 * stored relative to the item's nearest definition-stream directory when that can be computed.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions;
using Microsoft.Win32;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.View
{
    public static class PropertyGridRulesTerminal
    {

        [ItemDefinition]
        [Definition("terminal")]
        [Definition("controller")]
        private static SimplePropertyGridPart m_GraphicTerminalRules = new GraphicPropertyGridRulesGenerator();

        public class GraphicPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
        {
            #region SimplePropertyGridRulesGenerator implementation
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {

                // Writing the path directly also clears DeviceTemplate, because a manually chosen
                // path no longer matches any template-derived export.
                if (prop.Equals(GraphicProperties.DefinitionPath))
                {
                    var definitionPathSettings = new SimplePropertyGridRules<string>
                    {
                        Setter = (obj, value) =>
                        {
                            GraphicProperties.DefinitionPath.Set(obj, value);
                            // clear everything derived from this property
                            GraphicProperties.DeviceTemplate.Set(obj, null);
                        },
                        VisibilityPredicate = GraphicsDisplayAvailablePredicate
                    };

                    // Three views are layered: a plain view, wrapped in an open-file dialog,
                    // wrapped again with a reset action that clears both path and template.
                    definitionPathSettings.View = new ResetPropertyViewWrapper<string>(
                        new OpenDialogPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop), new OpenFileDialog()
                        {
                            Filter = GT._("Graphic Menu File|*.zip|All Files|*.*"),
                            Title = GT._("Select Graphic Menu File Path")
                        }, (dialog, wrappedItem) =>
                        {
                            try
                            {
                                // The wrapped target is treated as an object array so that a
                                // multi-selection works: each Item in it gets its own relative
                                // path, and non-Item entries are skipped.
                                var targetItems = (object[])SimplePropertyGrid.UnwrapTarget(wrappedItem);

                                foreach (var targetItem in targetItems)
                                {
                                    var targetItemAsItem = targetItem as Item;
                                    if (targetItemAsItem != null)
                                    {
                                        var directoryPath = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(targetItemAsItem);
                                        // The trailing separator makes Uri treat the directory as
                                        // a folder. For example, base C:\proj\defs\ with file
                                        // C:\proj\defs\menus\a.zip yields "menus/a.zip", which is
                                        // unescaped (e.g. %20 back to a space) and becomes
                                        // "menus\a.zip". Without the separator the result would be
                                        // "defs/menus/a.zip".
                                        var absolutePath = directoryPath + Path.DirectorySeparatorChar;
                                        var retval = Uri.UnescapeDataString(new Uri(absolutePath).MakeRelativeUri(new Uri(((OpenFileDialog)dialog).FileName)).OriginalString).Replace("/", "\\");
                                        GraphicProperties.DefinitionPath.Set(targetItemAsItem, retval);
                                        GraphicProperties.DeviceTemplate.Set(targetItemAsItem, null);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure in the block above falls back to storing the
                                // absolute file name on the wrapped item. Such failures include
                                // the cast, a missing directory or a Uri that cannot be built. The
                                // template is still cleared.
                                GraphicProperties.DefinitionPath.Set(wrappedItem, ((OpenFileDialog)dialog).FileName);
                                GraphicProperties.DeviceTemplate.Set(wrappedItem, null);

                            }
                        }),
                        (obj) =>
                        {
                            GraphicProperties.DefinitionPath.Set(obj, null);
                            GraphicProperties.DeviceTemplate.Set(obj, null);
                        }
                    );

                    return definitionPathSettings;
                }
                else if (prop.Equals(GraphicProperties.DeviceTemplate))
                {
                    return new SimplePropertyGridRules<TemplateLinkView>
                    {
                        Getter = obj =>
                        {
                            // The grid shows the template reference from the stored export info's
                            // target link. It shows null when no export info is set.
                            var destination = GraphicProperties.DeviceTemplate.Get(obj);
                            if (destination != null)
                            {
                                return TemplateLinkView.Create(HmiGraphicTemplateExportInfoProperties.TargetTemplateLink.Get(destination)?.TemplateReference);
                            }
                            else
                            {
                                return null;
                            }
                        },
                        Setter = (obj, value) =>
                        {
                            // Builds an export info from the current one, points its target link
                            // at the chosen template and stores it back on the object.
                            var templateLink = GraphicTemplateLink.Create(value?.WrappedItem);
                            var exportInfo = new HmiGraphicTemplateExportInfo(GraphicProperties.DeviceTemplate.Get(obj));
                            HmiGraphicTemplateExportInfoProperties.TargetTemplateLink.Set(exportInfo, templateLink);
                            GraphicProperties.DeviceTemplate.Set(obj, exportInfo);

                            // For Items the path follows the template. A null template clears the
                            // path; this happens when nothing was chosen or the link does not
                            // resolve to an HmiGraphicTemplate. Otherwise the template's export
                            // path relative to the item is stored, with backslashes like the
                            // dialog-picked path.
                            if (obj is Item)
                            {
                                var template = templateLink?.Template as HmiGraphicTemplate;
                                if (template == null)
                                {
                                    GraphicProperties.DefinitionPath.Set(obj, null);
                                }
                                else
                                {
                                    var relativePath = template.CreateRelativeExportPath(obj as Item).Replace("/", "\\");
                                    GraphicProperties.DefinitionPath.Set(obj, relativePath);
                                }
                            }
                        },
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Replace,
                        OptionGenerator = obj =>
                        {
                            // Options replace the defaults. Terminals list terminal templates,
                            // controllers list device templates, and other type ids get an empty
                            // list.
                            var asItem = obj as Item;
                            var retVal = new List<TemplateLinkView>();
                            if (obj != null)
                            {
                                IEnumerable<Item> templates;
                                if (asItem.TypeId == "terminal")
                                {
                                    templates =
                                        HmiGraphicTemplateManager.Current.GetTemplates(HmiTemplateType.HmiTemplateType_Terminal);
                                }
                                else if (asItem.TypeId == "controller")
                                {
                                    templates = HmiGraphicTemplateManager.Current.GetTemplates(HmiTemplateType.HmiTemplateType_Device);
                                }
                                else
                                {
                                    templates = Enumerable.Empty<Item>();
                                }
                                foreach (var template in templates)
                                {

                                    retVal.Add(TemplateLinkView.Create(template.GetRef()));
                                }
                            }
                            return retVal;
                        },
                        VisibilityPredicate = GraphicsDisplayAvailablePredicate,
                        SensitivityRefreshAction = SensitivityRefreshAction.DefaultRefresh,
                        Sensitivity = (source, callback) =>
                        {
                            // Ties the sensitivity refresh to the callback through a subscription
                            // created from the current export info's target link, which may be
                            // null.
                            return PropertyGridRulesTemplateLink.CreateTemplateNameSubscription(callback,
                                GraphicProperties.DeviceTemplate.Get(source)?.TargetTemplateLink);
                        },
                        View = new ResetPropertyViewWrapper<TemplateLinkView>(new EnumeratedPropertyViewWrapper<TemplateLinkView>(new SimplePropertyView<TemplateLinkView>(target, prop)), obj =>
                        {
                            // This reset clears the path and the template itself.
                            GraphicProperties.DefinitionPath.Set(obj, null);
                            GraphicProperties.DeviceTemplate.Set(obj, null);
                        })
                    };
                }
                else if (prop.Equals(GraphicProperties.IgnorePageLimitProperty))
                {
                    // The two limit-ignore flags get no custom getter or view, only the shared
                    // visibility rule.
                    return new SimplePropertyGridRules<bool>()
                    {
                        VisibilityPredicate = GraphicsDisplayAvailablePredicate
                    };
                }
                else if (prop.Equals(GraphicProperties.IgnoreGadgetLimitProperty))
                {
                    return new SimplePropertyGridRules<bool>()
                    {
                        VisibilityPredicate = GraphicsDisplayAvailablePredicate
                    };
                }
                return EmptyRules<T>();
            }
            #endregion

            /// <summary>
            /// True only for Items whose HwCapabilities value for the graphical-display key is
            /// non-zero. The value is read with a default of 0, so a missing key hides every
            /// graphic property.
            /// </summary>
            private bool GraphicsDisplayAvailablePredicate(object x)
            {
                return (x is Item) &&
                       TerminalProperties.HwCapabilities.Get(x)
                       .TryGetValue("capabilities.hmi.graphicaldisplay.available", 0) != 0;
            }
        }
    }
}
