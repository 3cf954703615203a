/*
 * Supplies the property grid rules for HMI text menu entries, all registered as static fields of
 * type SimplePropertyGridPart. One rule hides certain properties. Another adds the temporary text
 * display type entry when every target is a menu entry. The nested HmiRulesGenerator holds helpers
 * that write values together with inheritance markers and reset values to their defaults. Every
 * write or reset runs inside a ChangeContext and acts on each target unwrapped from a
 * multiselection. Other helpers resolve the containing template and the linked variable's type or
 * numeric range, run the variable selection dialog, and filter the gadget definitions an entry may
 * switch to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;

using Type = RALROVO.SharkPLC.Compiler.STLib.Type;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public static class PropertyGridRules_HmiEditor
    {
        /// <summary>
        /// Format string with two placeholders, the lower bound as {0} and the upper bound as {1}.
        /// </summary>
        private static readonly string NumberRangeError = GT._("Value must be in range from {0} to {1}!");
        private static readonly string NonnegativeNumberError = GT._("Value must be non-negative number!");
        private static readonly string InvalidValueError = GT._("Invalid value");

        /// <summary>
        /// A one-element sequence holding only the TextDisplayType temporary property, handed out
        /// by the entry generator below.
        /// </summary>
        private static readonly IEnumerable<PropertyDefinitionBase> HmiTextDisplayType = new TemporaryPropertyDefinition<IHmiTextGadgetDefinition, object>[]
        {
            HmiTextTemporaryProperties.TextDisplayType
        };

        #region Hmi Property Grid rules

        /// <summary>
        /// Hides a property when its metadata flags it as hidden, when it is the self property, or
        /// when it is the note property on a text gadget. Every other property stays visible.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(HmiTextMenuEntry))]
        private static SimplePropertyGridPart m_NoteHidingPolicy =
            SimplePropertyGridPart.CreateHide((target, property) =>
                {
                    if (MetadataProperties.HideInPropertyGrid.Get(property))
                        return true;

                    if (property == ItemProperties.SelfProperty)
                        return true;

                    if (target is IHmiTextGadget && property == ItemProperties.NoteProperty)
                        return true;

                    return false;
                });

        /// <summary>
        /// Adds the text display type entry only when every target is a HmiTextMenuEntry, so a
        /// mixed selection gets no extra entries. Because All is true on an empty sequence, an
        /// empty target list also gets the entry.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(HmiTextMenuEntry))]
        private static SimplePropertyGridPart m_HmiTextMenuEntriesShowTextDisplayType =
            SimplePropertyGridEntryGenerator.Create((targetsource, target) =>
                target.All(t => t is HmiTextMenuEntry)
                    ? HmiTextDisplayType
                    : Enumerable.Empty<PropertyDefinitionBase>()
            );

        [ItemDefinition]
        [Definition(typeof(HmiTextMenuEntry))]
        private static SimplePropertyGridPart m_HmiTextEditorPropertyRules = new HmiRulesGenerator();


        /// <summary>
        /// Rules generator for menu entries and text gadgets. Its helpers share the rule that
        /// values go to each target unwrapped from the grid's wrapped target.
        /// </summary>
        internal class HmiRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Returns false only for a locked menu entry or a locked text gadget. Any other
            /// object, including null, counts as writable because both casts then yield null.
            /// </summary>
            private static bool CommonWritabilityPredicate(object obj)
            {
                var menuEntry = obj as HmiTextMenuEntry;
                if (menuEntry != null && menuEntry.IsLocked) return false;

                var gadget = obj as IHmiTextGadget;
                if (gadget != null && gadget != null && gadget.IsLocked) return false;

                return true;
            }

            /// <summary>
            /// Records the given inheritance state for the property in the gadget's inheritance
            /// info. It does nothing when the gadget is null or when the stored info is absent or
            /// not a HmiPropertyInheritanceInfo.
            /// </summary>
            private void SetInheritanceInfo(IHmiTextGadget gadget, PropertyDefinitionBase prop,
                HmiInheritance state = HmiInheritance.DirectValue)
            {
                if (gadget == null) return;

                var inheritanceInfo =
                    gadget.Get(HmiTextGadgetProperties.PropertyInheritanceInfo) as HmiPropertyInheritanceInfo;
                if (inheritanceInfo != null)
                    inheritanceInfo.SetInheritance(prop, state);
            }

            /// <summary>
            /// All writes share one ChangeContext named after the property. For each unwrapped
            /// target, a text gadget first gets its inheritance state updated and then receives the
            /// value. Other targets only receive the value.
            /// </summary>
            private void SetPropertyValueWithInheritance<T>(object wrappedTarget, PropertyDefinitionBase<T> prop, T value,
                HmiInheritance state = HmiInheritance.DirectValue)
            {
                using (var changeContext = new ChangeContext(prop.Name))
                {
                    foreach (var target in SimplePropertyGrid.UnwrapTarget(wrappedTarget))
                    {
                        if (target is IHmiTextGadget)
                            SetInheritanceInfo(target as IHmiTextGadget, prop, state);
                        target.Set(prop, value);
                    }
                }
            }

            /// <summary>
            /// The returned delegate asks the gadget manager for each target's default value,
            /// passing true as the last argument. It writes the default only when
            /// EqualityComparer&lt;T&gt;.Default finds it differs from the current value, so
            /// targets already at their default are not written. Unlike ResetTextDisplayType, it
            /// does not touch inheritance info.
            /// </summary>
            private Action<object> CreateResetPropertyDelegate<T>(PropertyDefinitionBase<T> prop)
            {
                return obj =>
                {
                    using (var changeContext = new ChangeContext("HmiEditor-ResetPropertyValue"))
                    {
                        foreach (var target in SimplePropertyGrid.UnwrapTarget(obj))
                        {
                            var defaultValue = HmiGadgetManager.Current.GetDefaultValueForProperty<T>(prop, target, true);
                            var currentValue = prop.Get(target);
                            if (!EqualityComparer<T>.Default.Equals(currentValue, defaultValue))
                                prop.Set(target, defaultValue);
                        }
                    }
                };
            }

            /// <summary>
            /// Resets the display type of each unwrapped menu entry to its gadget's default
            /// definition, queried with false as the last argument. It then marks that property as
            /// DefaultValue in the gadget's inheritance info.
            /// </summary>
            private void ResetTextDisplayType(object obj)
            {
                using (var changeContext = new ChangeContext("HmiEditor-ResetPropertyValue"))
                {
                    var items = SimplePropertyGrid.UnwrapTarget(obj).OfType<HmiTextMenuEntry>();
                    foreach (var menu in items)
                    {
                        var gadget = menu.Gadget;
                        object defaultDefinition;
                        // Entries with no gadget, no default, a null default, or a default equal
                        // to the current definition are left untouched.
                        if (gadget != null && HmiGadgetManager.Current.TryGetDefaultValueForProperty(
                                HmiTextTemporaryProperties.TextDisplayType, gadget, out defaultDefinition, false) &&
                            defaultDefinition != null && defaultDefinition != gadget.GadgetDefinition)
                        {
                            // An entry that has children is skipped when the current definition
                            // can host children and the default cannot. This keeps such entries on
                            // their current definition instead of switching them.
                            if ((defaultDefinition as IHmiTextGadgetDefinition).CanHostChildren == false &&
                                gadget.GadgetDefinition != null && gadget.GadgetDefinition.CanHostChildren &&
                                menu.Children.Any())
                            {
                                continue;
                            }

                            menu.Set(HmiTextTemporaryProperties.TextDisplayType,
                                defaultDefinition as IHmiTextGadgetDefinition);
                            menu.Gadget.InheritanceInfo.SetInheritance(HmiTextTemporaryProperties.TextDisplayType,
                                HmiInheritance.DefaultValue);
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a sensitivity factory only for properties whose value type is HmiLinkBase or
            /// derives from it. For any other property, or for a null property, it returns null.
            /// </summary>
            private static Func<object, Action, IDisposable> CreateSensitivityDelegate(PropertyDefinitionBase prop)
            {
                if (prop != null && typeof(HmiLinkBase).IsAssignableFrom(prop.PropertyValueType))
                {
                    // Each call subscribes to PathPreview changes of the current link and to
                    // changes of the property itself on the target. Both subscriptions call the
                    // sensitivity action.
                    return new Func<object, System.Action, IDisposable>((obj, sensitivityAction) =>
                    {
                        IDisposable linkPathSubscription = null;
                        IDisposable valueChangedSubscription = null;
                        var link = prop.Get(obj) as HmiLinkBase;
                        if (link != null)
                        {
                            linkPathSubscription = link.AddPropertyChangedHandler(_ => sensitivityAction(), "PathPreview");
                        }
                        var target = obj as INotifyPropertyChanged;
                        if (target != null)
                        {
                            valueChangedSubscription = target.AddPropertyChangedHandler(_target =>
                            {
                                // When the property changes, the subscription to the old link is
                                // dropped before subscribing to the new one. Without this, a
                                // replaced link would keep calling the action.
                                if (linkPathSubscription != null)
                                {
                                    linkPathSubscription.Dispose();
                                    linkPathSubscription = null;
                                }
                                var _link = prop.Get(_target) as HmiLinkBase;
                                if (_link != null)
                                {
                                    linkPathSubscription = _link.AddPropertyChangedHandler(__link => sensitivityAction(), "PathPreview");
                                }
                                sensitivityAction();
                            }, prop.Name);
                            // Disposing releases both subscriptions and nulls them, so a second
                            // dispose does nothing.
                            return new RALROVO.Core.Utility.ActionDisposable(() =>
                            {
                                if (valueChangedSubscription != null)
                                {
                                    valueChangedSubscription.Dispose();
                                    valueChangedSubscription = null;
                                }
                                if (linkPathSubscription != null)
                                {
                                    linkPathSubscription.Dispose();
                                    linkPathSubscription = null;
                                }
                            });
                        }
                        // Reached only when the target does not implement INotifyPropertyChanged.
                        // The result is then just the link subscription, which is null when the
                        // property holds no link.
                        return linkPathSubscription;
                    });
                }
                return null;
            }


            #region Variable range parsing

            /// <summary>
            /// Treats null as empty and turns every comma into a dot before parsing with the
            /// invariant culture. For example, "2,71828" parses to 2.71828 and is rounded to 2.718.
            /// "1,000" becomes "1.000" and yields 1, not 1000. On failure the result is false and d
            /// is 0.
            /// </summary>
            private static bool TryParseDouble(string s, out double d)
            {
                s = s ?? string.Empty;
                s = s.Replace(',', '.');
                var ret = double.TryParse(s, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out d);
                if (ret)
                {
                    d = Math.Round(d, 3);
                }
                return ret;
            }

            /// <summary>
            /// Reads the template type from the containing template item, or returns None when
            /// there is none.
            /// </summary>
            private HmiTemplateType GetHmiTemplateType(object target)
            {
                var templateItem = GetHmiTemplateItem(target);
                if (templateItem == null)
                    return HmiTemplateType.None;

                return templateItem.Get(HmiTextTemplateItemProperties.TypeProperty);
            }

            /// <summary>
            /// Gets <see cref="Item"/> of containing HmiTextTemplate for specified Property Grid targets.
            /// </summary>
            /// <param name="target">Property Grid targets.</param>
            private Item GetHmiTemplateItem(object target)
            {
                if (target == null)
                    return null;

                // A tuple keyed by the TextGadget property stands for a nested grid target. The
                // lookup then restarts with the object it wraps.
                var wrappedProperty = target as Tuple<PropertyDefinitionBase, object>;
                if (wrappedProperty != null && wrappedProperty.Item1.Equals(HmiTextProperties.TextGadget))
                    return GetHmiTemplateItem(wrappedProperty.Item2);

                // select parent template on the first not null object (e.g. target[0]).
                var menuEntry = SimplePropertyGrid.UnwrapTarget(target).First(o => o != null)
                    as HmiTextMenuEntry;
                // When the first non-null target is not a menu entry, the lookup climbs to the
                // parent grid target. The recursion stops once a null parent reaches the check at
                // the top.
                if (menuEntry == null)
                {
                    return GetHmiTemplateItem(SimplePropertyGrid.TryGetParentTarget(target));
                }
                // A menu entry outside any template yields null.
                var template = menuEntry.ParentTemplate;
                if (template == null)
                    return null;

                return template.ParentItem;
            }

            /// <summary>
            /// Looks up the range in a fixed order. A type section from the gadget's link is used
            /// first. The link's variable type is tried only when there is no type section. When a
            /// type section exists but yields no range, the variable type is not tried and the
            /// fallback elementary type decides. Non-linked targets always use the fallback.
            /// </summary>
            private static bool TryGetTargetVariableRange(object propertyGridTarget, out Tuple<double, double> range, out bool isInteger,
                ElementaryType fallbackType)
            {
                var gadget = propertyGridTarget as IHmiLinkedGadget;
                if (gadget != null)
                {
                    var link = gadget.Link;
                    DataTypeSection typeSection;
                    if (link.TryGetTypeSection(out typeSection))
                    {
                        if (TypeExtensions.TryGetVariableNumberRange(typeSection, out range, out isInteger))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        Type type;
                        if (link.TryGetVariableType(out type))
                        {
                            if (TypeExtensions.TryGetVariableNumberRange(type, out range, out isInteger))
                            {
                                return true;
                            }
                        }
                    }
                }
                return TypeExtensions.TryGetVariableNumberRange(fallbackType, out range, out isInteger);
            }

            /// <summary>
            /// Uses the same lookup order as the range query: the type section predicate when the
            /// link has a type section, otherwise the type predicate. The result is false when the
            /// target is not linked or its link has neither.
            /// </summary>
            private static bool TargetVariableTypePredicate(object propertyGridTarget,
                Func<Type, bool> typePredicate,
                Func<DataTypeSection, bool> typeSectionPredicate)
            {
                var gadget = propertyGridTarget as IHmiLinkedGadget;
                if (gadget != null)
                {
                    var link = gadget.Link;
                    DataTypeSection typeSection;
                    if (link.TryGetTypeSection(out typeSection))
                    {
                        return typeSectionPredicate(typeSection);
                    }
                    Type type;
                    if (link.TryGetVariableType(out type))
                    {
                        return typePredicate(type);
                    }
                }
                return false;
            }

            #endregion

            #region SelectHmiVariableDialog helpers

            /// <summary>
            /// The preselected link is the first non-null link found on any of the unwrapped
            /// targets. The same filter built from the property and targets is passed for both
            /// predicate arguments.
            /// </summary>
            private IDialogLogic<SelectHmiVariableResult> SelectHmiVariableDialogFactory(object target,
                PropertyDefinitionBase prop)
            {
                var targets = SimplePropertyGrid.UnwrapTarget(target); //unwrap multiselection target
                var initialLink = targets
                    .Select(ut => prop.Get(ut))
                    .OfType<HmiLinkBase>()
                    .Where(val => val != null)
                    .FirstOrDefault();

                var templateItem = GetHmiTemplateItem(target);
                var dialogPredicate = HmiGadgetManager.Current.CreateVariableDialogFilter(prop, targets);
                var dialogRoot = HmiTextTemplateManager.Current.CreateHmiVariableDialogRoot(templateItem, dialogPredicate);

                // Without a dialog root, the dialog opens empty, with no preselection, filters or
                // template reference.
                return dialogRoot != null
                    ? SelectHmiVariableDialog.CreateWithPreselectedLink
                        (dialogRoot.Children, initialLink, DataGridSelectionMode.Single, dialogPredicate, dialogPredicate, templateItem.GetRefSafe(), false)
                    : SelectHmiVariableDialog.Create(Enumerable.Empty<IDialogItemWrapper>(), null, DataGridSelectionMode.Single, null, null, null, false);
            }

            /// <summary>
            /// Only the first result entry is used. When it is null, null is written, clearing the
            /// link. The write is marked as a direct value either way.
            /// </summary>
            private void OnSelectHmiVariableDialogResult(object target, SelectHmiVariableResult result, PropertyDefinitionBase<HmiLinkBase> prop)
            {
                HmiLinkBase link = null;
                var selectedItem = result.First();
                if (selectedItem != null)
                    link = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(selectedItem);

                SetPropertyValueWithInheritance(target, prop, link, HmiInheritance.DirectValue);
            }

            #endregion

            /// <summary>
            /// Lazily yields the definitions the entry's gadget may switch to, so the work runs
            /// only on enumeration. When the gadget defines the property, each candidate's
            /// EmptyInstance is checked against the gadget's current value with the default
            /// validator group. A candidate is dropped on the first result at Error level or above,
            /// so warnings do not drop it.
            /// </summary>
            public static IEnumerable<IHmiTextGadgetDefinition> GetAllowedGadgetDefinitions(HmiTextMenuEntry target, PropertyDefinitionBase prop)
            {
                var gadget = target?.Gadget;
                var res = HmiTextGadgetManager.Current.GetAllowedGadgetDefinitionsToSwitch(new[] { gadget }).ToList();
                // Parallel to the candidate list. A true entry marks the candidate at that index
                // as rejected.
                var eliminated = new bool[res.Count];
                if (gadget != null && prop.IsDefinedFor(gadget))
                {
                    var currentValue = prop.Get(gadget);
                    for (var i = 0; i < res.Count; i++)
                    {
                        if (!eliminated[i])
                        {
                            var dummyGadget = res[i].EmptyInstance as IHmiTextGadget;
                            foreach (var propValidator in
                                ValidationManager.Current.GetPropertyValidatorsForTarget(prop,
                                    dummyGadget, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup"))
                            {
                                var msg = propValidator.Validate(dummyGadget, currentValue);
                                if (msg != null && msg.Level >= RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult.Levels.Error)
                                {
                                    eliminated[i] = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Yields the surviving candidates in their original order. For example, with three
                // candidates where only the second fails validation, the first and third are
                // yielded.
                for (var i = 0; i < eliminated.Length; i++)
                {
                    if (!eliminated[i])
                        yield return res[i];
                }
            }
        }
        #endregion
    }
}
