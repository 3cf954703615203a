/*
 * Supplies property-grid rules for the text menu settings of terminal items, through a static
 * generator field tagged with the "terminal" definition attribute. GenerateRulesFor is asked once
 * per property and returns custom rules for the definition path, device template, scroll speed and
 * backlight dim delay, and default rules for any other property. The definition path and device
 * template are kept in step: setting one clears or recomputes the other, and both reset actions
 * clear both. All four are visible only when the terminal's hardware capabilities report a nonzero
 * character display flag.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.Definitions.View {
    #region Using
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;
    using RALROVO.Core;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;
    using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
    using Microsoft.Win32;
    using SDSM = RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using System.Windows;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

    #endregion

    public static class PropertyGridRulesTerminal {
        public class TextMenuPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator {

            /// <summary>
            /// Returns the first Item matching key, checking the target itself and then each
            /// ancestor that TryGetParentTarget yields, until no parent is left.
            /// </summary>
            internal Item FindParent(object o, string key) {
                Item result;

                var original = SimplePropertyGrid.UnwrapTarget(o);
                // Fast path: the negated condition is true only when the first unwrapped object is
                // a non-null Item that matches key.
                if (!((original == null || original.Length == 0) || original[0] == null || !(original[0] is Item) || !(original[0].IsItem(key)))) {
                    result = original[0] as Item;
                    return result;
                }

                result = null;
                Tuple<PropertyDefinitionBase, object> parentTarget = null;
                // Each pass inspects only the first unwrapped object at the current level; the
                // first pass uses o, and later passes use the Item2 of the parent target.
                do {
                    var unwrapped = SimplePropertyGrid.UnwrapTarget(parentTarget == null ? o : parentTarget.Item2);
                    if (!((unwrapped == null || unwrapped.Length == 0) || unwrapped[0] == null)) {
                        result = unwrapped[0] as Item;
                        if (result != null && result.IsItem(key)) {
                            break;
                        }
                    }

                    // The next parent is looked up from the previous parent target, so each pass
                    // climbs one level.
                    parentTarget = SimplePropertyGrid.TryGetParentTarget(parentTarget == null ? o : parentTarget.Item2);

                } while (parentTarget != null);

                return result;

            }

            /// <summary>
            /// Matches prop with Equals against each known property in turn; the first match
            /// returns its rules.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target) {

                if (prop.Equals(TextMenuProperties.DefinitionPath)) {
                    return new SimplePropertyGridRules<string> {
                        Setter = (obj, value) => {
                            // A path set by hand clears the device template, so a template link
                            // does not remain beside a path chosen independently of it.
                            TextMenuProperties.DefinitionPath.Set(obj, value);

                            TextMenuProperties.DeviceTemplate.Set(obj, null);
                        },
                        VisibilityPredicate = obj => {
                            var item = obj as Item;
                            if (item != null) {
                                var caps = TerminalProperties.HwCapabilities.Get(item);
                                if (caps != null) {
                                    // A missing capability key reads as 0, which hides the
                                    // property.
                                    return caps.TryGetValue<int>("capabilities.hmi.chardisplay.available", 0) != 0;
                                }
                            }
                            return false;
                        },
                        View = new ResetPropertyViewWrapper<string>(
                            new OpenDialogPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop), new OpenFileDialog {
                                Filter = GT._("LCD Menu File|*.txt|All Files|*.*"),
                                Title = GT._("Select LCD Menu Path")
                            }, (dialog, wrappedItem) => {
                                // Each selected terminal gets a path relative to its nearest
                                // definition stream directory. For example, directory C:\proj\defs
                                // and file C:\proj\defs\menus\main.txt give menus\main.txt.
                                try {
                                    foreach (var item in (object[])SimplePropertyGrid.UnwrapTarget(wrappedItem)) {
                                        var t = item as Item;

                                        if (t != null) {
                                            var nsd = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(t);

                                            // The trailing separator makes the directory act as a
                                            // folder base. Without it, MakeRelativeUri would treat
                                            // defs as a file and return defs/menus/main.txt.
                                            var templateDir = new Uri(nsd + Path.DirectorySeparatorChar);
                                            var dependant = new Uri((dialog as OpenFileDialog).FileName);

                                            // Escaped characters such as %20 are turned back into
                                            // spaces, and then the forward slashes of the URI are
                                            // converted to backslashes.
                                            var relativeUri = Uri.UnescapeDataString(templateDir.MakeRelativeUri(dependant).OriginalString).Replace("/", "\\");

                                            TextMenuProperties.DefinitionPath.Set(t, relativeUri);

                                            TextMenuProperties.DeviceTemplate.Set(t, null);
                                        }
                                    }
                                }
                                catch (Exception) {
                                    // If any step throws, for instance when the directory does not
                                    // form a valid URI, the absolute file name is stored on the
                                    // wrapped target instead.
                                    TextMenuProperties.DefinitionPath.Set(wrappedItem, (dialog as OpenFileDialog).FileName);

                                    TextMenuProperties.DeviceTemplate.Set(wrappedItem, null);
                                }

                            }),
                            obj => {
                                // The reset action clears the path and the template together.
                                TextMenuProperties.DefinitionPath.Set(obj, null);

                                TextMenuProperties.DeviceTemplate.Set(obj, null);
                            })
                    };
                }

                if (prop.Equals(TextMenuProperties.DeviceTemplate)) {
                    return new SimplePropertyGridRules<TemplateLink> {
                        Setter = (obj, value) => {

                            // The chosen link is not stored directly; it is kept inside an
                            // HmiTemplateExportInfo, which the Getter below unwraps.
                            var exportInfo = new HmiTemplateExportInfo(TextMenuProperties.DeviceTemplate.Get(obj));
                            exportInfo.Set(HmiTemplateExportInfoProperties.TargetTemplateLink, value);

                            TextMenuProperties.DeviceTemplate.Set(obj, exportInfo);

                            // Set export and validation reference to device template
                            if (value != null) {
                                // The path becomes the template's export path for this item, made
                                // relative to the item's nearest definition stream directory in
                                // the same way as in the file dialog handler above.
                                var nsd = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(obj);

                                var templateDir = new Uri(nsd + Path.DirectorySeparatorChar);
                                var dependant = new Uri(value.Target.GetExportPath(obj as Item));

                                var relativeUri = Uri.UnescapeDataString(templateDir.MakeRelativeUri(dependant).OriginalString).Replace("/", "\\");

                                TextMenuProperties.DefinitionPath.Set(obj, relativeUri);
                            }
                            else {
                                // Clearing the template also clears the path, so the pair never
                                // disagrees.
                                TextMenuProperties.DefinitionPath.Set(obj, null);
                            }
                        },
                        Getter = obj => {
                            // Returns null when no export info is stored.
                            HmiTemplateExportInfo exportInfo = TextMenuProperties.DeviceTemplate.Get(obj);
                            if (exportInfo != null) {
                                return exportInfo.TargetTemplateLink;
                            }
                            return null;
                        },

                        OptionGenerator = obj => {
                            // Only an item whose TypeId is exactly "terminal" gets options: the
                            // terminal-menu templates from the template manager whose documents
                            // are HmiTextTemplate. Any other object yields an empty list.
                            var item = obj as Item;

                            var result = new List<TemplateLink>();
                            if (item != null) {
                                var templates = Enumerable.Empty<HmiTextTemplate>();
                                if (item.TypeId == "terminal") {
                                    templates = HmiTextTemplateManager.Current.GetTemplates(HmiTemplateType.TerminalMenu).Select(template => template.GetDocument()).OfType<HmiTextTemplate>();
                                }

                                foreach (HmiTextTemplate t in templates) {
                                    result.Add(new TemplateLink(t));
                                }
                            }

                            return result;
                        },
                        View = new ResetPropertyViewWrapper<TemplateLink>(
                            new EnumeratedPropertyViewWrapper<TemplateLink>(
                                new SimplePropertyView<TemplateLink>(target, prop)
                            ), obj => {
                                // Resetting the template clears both properties, as in the
                                // definition path's reset.
                                TextMenuProperties.DefinitionPath.Set(obj, null);
                                TextMenuProperties.DeviceTemplate.Set(obj, null);
                            }
                        ),
                        VisibilityPredicate = obj => {
                            var item = obj as Item;
                            if (item != null) {
                                var caps = TerminalProperties.HwCapabilities.Get(item);
                                if(caps != null) {
                                    // The same capability test as the definition path, so the two
                                    // properties appear and disappear together.
                                    return caps.TryGetValue<int>("capabilities.hmi.chardisplay.available", 0) != 0;
                                }
                            }
                            return false;
                        }
                    };

                }

                if (prop.Equals(TextMenuProperties.ScrollSpeed)) {
                    return new SimplePropertyGridRules<int>() {
                        Validation = (x, v) => {
                            // Accepts 1 through 30 inclusive; 0 or 31 produce an exception object
                            // that is returned as the validation result rather than thrown.
                            if (v < 1 || v > 30) return new Exception(GT._("Scroll speed out of range (1..30)"));
                            
                            return null;
                        },
                        VisibilityPredicate = x => {
                            // Visible only when the selection holds at least one terminal and
                            // every selected terminal reports the character display flag. Two
                            // terminals where one lacks capabilities hide it, and so does a
                            // selection with no terminals, since any stays false.
                            var terminals = from item in SimplePropertyGrid.UnwrapTarget(x).OfType<Item>().WhereIsItem("terminal") select item;

                            bool any = false;
                            foreach (var terminal in terminals) {
                                // what type of controller?
                                ControllerHwCapabilities caps = SDSM.TerminalProperties.HwCapabilities.Get(terminal);
                                // Missing capabilities on any terminal hide the property at once,
                                // without checking the rest.
                                if (caps == null) return false;

                                if (caps.TryGetValue<int>("capabilities.hmi.chardisplay.available", 0) == 0) return false;

                                any = true;
                            }

                            return any;
                        }
                    };
                } else if (prop.Equals(TextMenuProperties.BacklightDimDelay)) {

                    // Uses the same visibility rule as scroll speed; no validation is attached
                    // here.
                    return new SimplePropertyGridRules<TimeSpan>() {
                        VisibilityPredicate = x => {
                            var terminals = from item in SimplePropertyGrid.UnwrapTarget(x).OfType<Item>().WhereIsItem("terminal") select item;

                            bool any = false;
                            foreach (var terminal in terminals) {
                                ControllerHwCapabilities caps = SDSM.TerminalProperties.HwCapabilities.Get(terminal);
                                if (caps == null) return false;

                                if (caps.TryGetValue<int>("capabilities.hmi.chardisplay.available", 0) == 0) return false;

                                any = true;
                            }
                            return any;
                        }
                    };
                }

                // Every other property falls back to default rules.
                return new SimplePropertyGridRules<T>();
            }
        }

        /// <summary>
        /// Property grid descriptor for terminal Device Template
        /// </summary>
        [DefinitionAttribute("terminal"), ItemDefinition]
        private static SimplePropertyGridPart m_MenuPath_TerminalRules = new TextMenuPropertyGridRulesGenerator();

    }

}
