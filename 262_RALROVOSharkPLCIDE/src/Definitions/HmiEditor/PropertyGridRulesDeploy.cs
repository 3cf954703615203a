/*
 * Supplies property-grid rules for deploy, controller and terminal items. The deploy generator
 * adds nothing to the base generator. The text-menu generator returns custom rules for four
 * TextMenuProperties and empty rules for all others. Its LCD menu definition file and device
 * template share a reset action that clears both. All four properties are visible only when the
 * item reports a character-display capability.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Definitions.View;
    using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Gettext = RALROVO.Core.Gettext.GT;

    internal static class PropertyGridRulesDeploy
    {
        [Definition("deploy")]
        [ItemDefinition]
        private static SimplePropertyGridPart deployGridRules = new DeployPropertyGridRulesGenerator();

        public class DeployPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
        {
        }

        /// <summary>
        /// One generator serves both item types; the option generator below branches on the same
        /// two TypeId values.
        /// </summary>
        [Definition("controller")]
        [Definition("terminal")]
        [ItemDefinition]
        private static SimplePropertyGridPart m_TextMenuPropertiesGenerator = new TextMenuPropertyGridRulesGenerator();

        public class TextMenuPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Matches the requested property by Equals against each known definition in turn; the
            /// first match decides the rules returned.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(TextMenuProperties.DefinitionPath))
                {
                    // The setter goes through AssignTemplateFile rather than setting the path
                    // directly. The view stacks three layers: a plain property view, a wrapper
                    // that opens an .lcdmenu file dialog, and a reset wrapper.
                    return new SimplePropertyGridRules<string>
                    {
                        Setter = (obj, value) => TextMenuProperties.AssignTemplateFile(obj as Item, value),
                        View = new ResetPropertyViewWrapper<string>(new OpenDialogPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop),
                                                                                                              new OpenFileDialog
                                                                                                              {
                                                                                                                  Filter = Gettext._("LCD Menu File|*.lcdmenu|All Files|*.*"),
                                                                                                                  Title = Gettext._("Select LCD Menu Path")
                                                                                                              },
                                                                                                              (dialog, wrappedItem) =>
                                                                                                              {
                                                                                                                  // The dialog result is first applied to each object
                                                                                                                  // in the unwrapped target, treated as an object[]
                                                                                                                  // for multi-selection. If the cast fails, the catch
                                                                                                                  // assigns the file to the wrapped item alone. An
                                                                                                                  // exception thrown by AssignTemplateFile partway
                                                                                                                  // through the loop lands in the same catch, so items
                                                                                                                  // already handled keep their assignment.
                                                                                                                  try
                                                                                                                  {
                                                                                                                      foreach (var item in (object[])SimplePropertyGrid.UnwrapTarget(wrappedItem))
                                                                                                                      {
                                                                                                                          // Entries that are not Item are skipped.
                                                                                                                          if (item is Item itemObject)
                                                                                                                          {
                                                                                                                              TextMenuProperties.AssignTemplateFile(itemObject, (dialog as OpenFileDialog).FileName);
                                                                                                                          }
                                                                                                                      }
                                                                                                                  }
                                                                                                                  catch (Exception)
                                                                                                                  {
                                                                                                                      TextMenuProperties.AssignTemplateFile(wrappedItem as Item, (dialog as OpenFileDialog).FileName);
                                                                                                                  }
                                                                                                              }),
                                                                 (_) =>
                                                                 {
                                                                     // Reset clears both the path and the template
                                                                     // together; the DeviceTemplate reset below clears
                                                                     // the same pair.
                                                                     TextMenuProperties.DefinitionPath.Set(_, null);
                                                                     TextMenuProperties.DeviceTemplate.Set(_, null);
                                                                 }),
                        VisibilityPredicate = CharDisplayAvailablePredicate
                    };
                }
                else if (prop.Equals(TextMenuProperties.DeviceTemplate))
                {
                    // The getter turns the stored link's template reference into a view, and a
                    // missing template or link yields a view of null. The setter builds a
                    // TemplateLink from the chosen view's wrapped item, or from null when the
                    // value is cleared. Sensitivity subscribes to name changes of the currently
                    // linked template.
                    return new SimplePropertyGridRules<RALROVO.SharkPLC.IDE.Definitions.View.TemplateLinkView>
                    {
                        Getter = (obj) => RALROVO.SharkPLC.IDE.Definitions.View.TemplateLinkView.Create(TextMenuProperties.DeviceTemplate.Get(obj)?.TargetTemplateLink?.TemplateReference),
                        Setter = (obj, value) => TextMenuProperties.AssignTemplate(obj as Item, TemplateLink.Create(value?.WrappedItem)),
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Replace,
                        OptionGenerator = (obj) =>
                        {
                            // Options depend on the item's TypeId: controller templates for
                            // "controller" and terminal templates for "terminal". Any other type,
                            // or a non-Item object, gets an empty list.
                            if (obj is Item item)
                            {
                                IEnumerable<Item> templates;
                                if (item.TypeId == "controller")
                                {
                                    templates = HmiTextTemplateManager.Current.GetTemplates(HmiTemplateType.Controller);
                                }
                                else if (item.TypeId == "terminal")
                                {
                                    templates = HmiTextTemplateManager.Current.GetTemplates(HmiTemplateType.Terminal);
                                }
                                else
                                {
                                    templates = Enumerable.Empty<Item>();
                                }
                                // Each template is exposed as a view over its reference and
                                // materialised with ToList.
                                return templates.Select(_ => RALROVO.SharkPLC.IDE.Definitions.View.TemplateLinkView.Create(_.GetRef())).ToList();
                            }
                            return Enumerable.Empty<RALROVO.SharkPLC.IDE.Definitions.View.TemplateLinkView>();
                        },
                        VisibilityPredicate = CharDisplayAvailablePredicate,
                        SensitivityRefreshAction = SensitivityRefreshAction.DefaultRefresh,
                        Sensitivity = (source, callback) => PropertyGridRulesTemplateLink.CreateTemplateNameSubscription(callback, TextMenuProperties.DeviceTemplate.Get(source)?.TargetTemplateLink),
                        View = new ResetPropertyViewWrapper<RALROVO.SharkPLC.IDE.Definitions.View.TemplateLinkView>(
                            new EnumeratedPropertyViewWrapper<RALROVO.SharkPLC.IDE.Definitions.View.TemplateLinkView>(new SimplePropertyView<RALROVO.SharkPLC.IDE.Definitions.View.TemplateLinkView>(target, prop)),
                            (_) =>
                            {
                                TextMenuProperties.DefinitionPath.Set(_, null);
                                TextMenuProperties.DeviceTemplate.Set(_, null);
                            }),
                    };
                }
                else if (prop.Equals(TextMenuProperties.ScrollSpeed))
                {
                    // A non-null exception rejects the value. For example, 0 and 31 are rejected,
                    // while 1 and 30 are accepted.
                    return new SimplePropertyGridRules<int>
                    {
                        Validation = (x, v) => (v < 1 || v > 30) ? new Exception(Gettext._("Scroll speed out of range (1..30)")) : null,
                        VisibilityPredicate = CharDisplayAvailablePredicate
                    };
                }
                else if (prop.Equals(TextMenuProperties.BacklightDimDelay))
                {
                    // Only visibility is customised here; everything else comes from the base
                    // rules.
                    return new SimplePropertyGridRules<TimeSpan>
                    {
                        VisibilityPredicate = CharDisplayAvailablePredicate
                    };
                }

                // Every property not matched above receives empty rules.
                return EmptyRules<T>();
            }

            /// <summary>
            /// The capability lookup defaults to 0, so an item without the character-display key
            /// hides all four properties, as does any non-Item object.
            /// </summary>
            private bool CharDisplayAvailablePredicate(object x)
                => x is RALROVO.ApplicationModel.Infrastructure.Document.Item &&
                   TerminalProperties.HwCapabilities.Get(x).TryGetValue("capabilities.hmi.chardisplay.available", 0) != 0;
        }
    }
}
