/*
 * Supplies property-grid rules for a controller's LCD settings: the menu file path, the scroll
 * speed and the backlight delay. The grid calls GenerateRulesFor once per property. Each of the
 * three LCD properties gets rules that show it only when the controller's hardware capabilities
 * report a character display, and every other property gets empty rules. The menu path also gets a
 * file dialog. Its callback uses FindParent to climb from the edited object to its controller
 * item, then stores the chosen file relative to that controller's definition directory.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.IO;
using Microsoft.Win32;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class PropertyGridRulesControllerLcdEditor
    {
        /// <summary>
        /// The single generator instance is created when this static class initializes, and these
        /// attributes tie it to the controller definition and the LcdParameters type.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        [Definition(typeof(LcdParameters))]
        static private SimplePropertyGridPart m_Controller_LcdEditorRules = new Controller_LcdEditorPropertyGenerator();

        public class Controller_LcdEditorPropertyGenerator : SimplePropertyGridRulesGenerator
        {

            /// <summary>
            /// Searches upward from the grid target o for the first wrapped Item whose IsItem(key)
            /// holds, stepping through parent targets one level per pass.
            /// </summary>
            internal Item FindParent(object o, string key)
            {
                // Fast path: when the first unwrapped target already is a matching Item, no parent
                // walk is needed.
                var u = SimplePropertyGrid.UnwrapTarget(o);
                if (u != null && u.Length > 0 && u[0] != null 
                    && u[0] is Item && (u[0]).IsItem<object>(key))
                {
                    return u[0] as Item;
                }

                // res holds the current parent step; while it is null the loop examines o itself.
                Item item = null;
                Tuple<PropertyDefinitionBase, object> res = null;

                do
                {
                    var to = SimplePropertyGrid.UnwrapTarget((res != null ? res.Item2 : o));

                    if (to != null && to.Length > 0 && to[0] != null)
                    {
                        // Only the first unwrapped target of each level is considered; a non-Item
                        // there leaves item null for that pass.
                        item = to[0] as Item;
                        if ((object)item != null && item.IsItem(key))
                            break;
                    }
                    
                    // The next step asks for the parent of the previous parent target, so each
                    // pass climbs one level; the loop ends when no parent target exists.
                    res = SimplePropertyGrid.TryGetParentTarget(res != null ? res.Item2 : o);
                }
                while (res != null);

                return item;
            }



            /// <summary>
            /// Chooses rules by comparing prop against the three LcdParameters definitions in turn,
            /// so a property matches at most one branch.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(LcdParameters.LcdMenuPath))
                {
                    // Three wrappers are layered: the base view edits the string, the dialog
                    // wrapper opens the file picker, and the reset wrapper goes around both.
                    return new SimplePropertyGridRules<string>
                    {
                        View = new ResetPropertyViewWrapper<string>(new OpenDialogPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop), new OpenFileDialog
                        {
                            Filter = GT._("LCD Menu File|*.lcdmenu|All Files|*.*"),
                            Title = GT._("Select LCD Menu Path")
                        }, (dialog,wrappedItem) =>
                        {
                            try
                            {
                                // The dialog callback receives the wrapped item, not the
                                // controller, so the controller is found by walking up to the
                                // nearest "controller" item; if none is found the property is left
                                // unchanged.
                                var cntrl = FindParent(wrappedItem, "controller");
                                if (cntrl != null)
                                {
                                    var cDir = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(cntrl);
                                    // The trailing separator makes the Uri treat cDir as a
                                    // directory: for cDir C:\proj\ctrl and file
                                    // C:\proj\ctrl\menus\a.lcdmenu the result is menus/a.lcdmenu,
                                    // whereas without it the last segment would be dropped as a
                                    // file name and the result would start with ctrl/.
                                    var relativeUri = (new Uri(cDir + Path.DirectorySeparatorChar.ToString())).MakeRelativeUri(new Uri((dialog as OpenFileDialog).FileName));
                                    // Unescaping turns %20 back into spaces, and the slash
                                    // replacement gives menus\a.lcdmenu.
                                    string relativePath = Uri.UnescapeDataString(relativeUri.OriginalString).Replace("/", "\\");

                                    LcdParameters.LcdMenuPath.Set(wrappedItem, relativePath);
                                }
                            }
                            catch (Exception)
                            {
                                // When building the relative path throws, for example because the
                                // directory is null, the absolute file name is stored instead;
                                // SetupLcdMenu accepts either form.
                                LcdParameters.LcdMenuPath.Set(wrappedItem, (dialog as OpenFileDialog).FileName);
                            }
                        }
                        )),
                        VisibilityPredicate = x =>
                        {
                            // Here targetSource itself must be the controller; any other target
                            // hides the path property.
                            var c = targetSource as Item;
                            if (c != null)
                            {
                                var tp = TerminalProperties.HwCapabilities.Get(c);

                                if (tp != null)
                                {
                                    // The capability defaults to 0 when missing, so the row is
                                    // shown only for a nonzero value; a null capability table also
                                    // hides it.
                                    return (tp.TryGetValue("capabilities.hmi.chardisplay.available", 0)!=0);
                                }
                            }
                            return false;
                        }
                    }
                    ;
                }
                if (prop.Equals(LcdParameters.ScrollSpeed))
                {
                    // The target is captured through this key and read back through Target each
                    // time the predicate runs; a null Target hides the row.
                    var wplc = DefferedExtensions.AsWeakKey((Item)targetSource);
                    return new SimplePropertyGridRules<int>()
                    {
                        Validation = (val, v) =>
                        {
                            // Bounds are inclusive: 1 and 30 pass, 0 and 31 fail. The error is
                            // returned rather than thrown, and null means the value is valid.
                            if (v < 1 || v > 30)
                            {
                                return new Exception(GT._("Scroll speed out of range (1..30)"));
                            }
                            return null;
                        },
                        VisibilityPredicate = x =>
                        {
                            var c = wplc.Target;
                            // Unlike the menu path, these rows may sit below the controller, so
                            // the predicate climbs parents until it reaches the "controller" item.
                            while (c != null && c.TypeId != "controller")
                            {
                                c = c.Parent as Item;
                            }

                            if (c != null)
                            {
                                var tp = TerminalProperties.HwCapabilities.Get(c);

                                if (tp != null)
                                {
                                    return (tp.TryGetValue("capabilities.hmi.chardisplay.available", 0)!=0);
                                }
                            }
                            return false;
                        }
                    }
                    ;
                }
                // Backlight delay has no validation; only its visibility depends on the character
                // display capability.
                if (prop.Equals(LcdParameters.BacklightDelay))
                {
                    var wplc = DefferedExtensions.AsWeakKey((Item)targetSource);
                    return new SimplePropertyGridRules<TimeSpan>()
                    {
                        VisibilityPredicate = x =>
                        {
                            var c = wplc.Target;
                            while (c != null && c.TypeId != "controller")
                            {
                                c = c.Parent as Item;
                            }

                            if (c != null)
                            {
                                var tp = TerminalProperties.HwCapabilities.Get(c);

                                if (tp != null)
                                {
                                    return (tp.TryGetValue("capabilities.hmi.chardisplay.available", 0) != 0);
                                }
                            }
                            return false;
                        }
                    }
                    ;
                }
                // Properties outside the LCD set get default rules with no view, validation or
                // visibility override.
                return new SimplePropertyGridRules<T>();
            }
        }
    }

}
