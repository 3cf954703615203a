/*
 * Supports the gadget rules of the property grid. It finds the HMI template that a selection
 * belongs to, builds the dialogs for choosing variables and resources, and writes or resets
 * property values on every selected object. Most methods first call
 * SimplePropertyGrid.UnwrapTarget to turn the grid's wrapped target into the selected objects,
 * then act on each one in turn. Variable selection starts at SelectHmiVariableDialogFactory, which
 * builds the dialog. It ends at OnSelectHmiVariableDialogResult, which turns the chosen row into a
 * link and stores it on every target. Writes are made inside a ChangeContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    internal static partial class PropertyGridRules
    {
        internal partial class GadgetRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Mirror gadgets are read-only, and any other target counts as writable.
            /// </summary>
            private static bool CommonWriteabilityPredicate(object target)
            {
                return !(target is GraphicGadgetMirror);
            }

            /// <summary>
            /// Only the first unwrapped target that matches decides the result: a gadget or a page
            /// gives its ParentItem, and an item of kind "hmi_graphic_template" gives itself.
            /// Returns null when unwrapping yields null or nothing matches. A matching gadget whose
            /// ParentItem is null also gives null, and later targets are not checked.
            /// </summary>
            private static Item? GetHmiTemplateItem(object target)
            {
                var unwrappedTargets = SimplePropertyGrid.UnwrapTarget(target);
                if (unwrappedTargets == null)
                {
                    return null;
                }
                foreach (var unwrappedTarget in unwrappedTargets)
                {
                    var gadget = unwrappedTarget as GadgetBase;
                    if (gadget != null)
                    {
                        return gadget.ParentItem;
                    }
                    var page = unwrappedTarget as GraphicEditorPage;
                    if (page != null)
                    {
                        // ParentItem is read through the GraphicEditorPageBase view of the page.
                        return ((GraphicEditorPageBase)page).ParentItem;
                    }
                    var item = unwrappedTarget as Item;
                    if (item != null && item.IsItem<Item>("hmi_graphic_template"))
                    {
                        return item;
                    }
                }
                return null;
            }

            /// <summary>
            /// One filter predicate, taken from the gadget manager, is used to build the variable
            /// root and is also passed to the dialog in two places. When no root can be built, a
            /// dialog with no rows and no preselection is returned instead, so the caller still
            /// gets a dialog to show.
            /// </summary>
            private static SelectHmiVariableDialog CreateSelectHmiVariableDialog(object[] targets, Item? templateItem, PropertyDefinitionBase<HmiLinkBase> prop, HmiLinkBase existingValue)
            {
                var predicate = HmiGadgetManager.Current.CreateVariableDialogFilter(prop, targets);
                var linkRoot = HmiGraphicTemplateManager.Current.CreateHmiVariableDialogRoot(templateItem, predicate);
                if (linkRoot == null)
                {
                    return SelectHmiVariableDialog.Create(Enumerable.Empty<RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers.IDialogItemWrapper>(), null, DataGridSelectionMode.Single, null, null, null, false);
                }
                return SelectHmiVariableDialog.CreateWithPreselectedLink(linkRoot.Children, existingValue, DataGridSelectionMode.Single, predicate, predicate, templateItem.GetRefSafe(), false);
            }

            internal static SelectHmiVariableDialog SelectHmiVariableDialogFactory(object obj, PropertyDefinitionBase<HmiLinkBase> prop)
            {
                var targets = SimplePropertyGrid.UnwrapTarget(obj);
                // With several targets, the first non-null link is preselected. For example, with
                // targets A(null), B(L1) and C(L2), the dialog opens on L1.
                var existingValue = targets.Select((object ut) => prop.Get(ut)).Where((HmiLinkBase val) => val != null).FirstOrDefault();
                var templateItem = GetHmiTemplateItem(obj);
                return CreateSelectHmiVariableDialog(targets, templateItem, prop, existingValue);
            }

            internal static void OnSelectHmiVariableDialogResult(object target, SelectHmiVariableResult result, PropertyDefinitionBase<HmiLinkBase> prop)
            {
                HmiLinkBase hmiLinkBase = null;
                // The dialog is created in single selection mode, so only the first entry is read.
                // A null entry leaves the link null, and that null is written to every target.
                var selectedItem = result.First();
                if (selectedItem != null)
                {
                    hmiLinkBase = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(selectedItem);
                }
                SetPropertyValueWithInheritance(target, prop, hmiLinkBase);
            }

            /// <summary>
            /// For each gadget target, the inheritance state for the property is recorded before
            /// the value is set. Other targets only receive the value. The default state,
            /// DirectValue, is used by the variable dialog path.
            /// </summary>
            private static void SetPropertyValueWithInheritance<T>(object wrappedTarget, PropertyDefinitionBase<T> prop, T value, HmiInheritance state = HmiInheritance.DirectValue)
            {
                using (new ChangeContext(prop.Name))
                {
                    var unwrappedTargets = SimplePropertyGrid.UnwrapTarget(wrappedTarget);
                    foreach (object unwrappedTarget in unwrappedTargets)
                    {
                        if (unwrappedTarget is GadgetBase)
                        {
                            SetInheritanceInfo(unwrappedTarget as GadgetBase, prop, state);
                        }
                        unwrappedTarget.Set(prop, value);
                    }
                }
            }

            /// <summary>
            /// The null-conditional chain does nothing when the gadget is null or it has no
            /// PropertyInheritanceInfo.
            /// </summary>
            private static void SetInheritanceInfo(GadgetBase? gadget, PropertyDefinitionBase prop, HmiInheritance state = HmiInheritance.DirectValue)
            {
                (gadget?.Get(GadgetProperties.PropertyInheritanceInfo))?.SetInheritance(prop, state);
            }

            /// <summary>
            /// Builds the reset action used by the grid. Gadget targets get the default from
            /// HmiGadgetManager, passed through valueTransform when one is given, which receives
            /// both the default and the target. Every other target has its value set to
            /// PropertyDefinitionBase.UnsetValue.
            /// </summary>
            private Action<object> CreateResetPropertyDelegate<T>(PropertyDefinitionBase<T> prop, Func<T, object, T> valueTransform = null)
            {
                Action<object> resetDelegate = delegate (object wrappedTarget)
                {
                    using (new ChangeContext("HmiGraphicEditor-ResetPropertyValue"))
                    {
                        var unwrappedTargets = SimplePropertyGrid.UnwrapTarget(wrappedTarget);
                        foreach (object unwrappedTarget in unwrappedTargets)
                        {
                            if (unwrappedTarget is GadgetBase)
                            {
                                T defaultValueForProperty = HmiGadgetManager.Current.GetDefaultValueForProperty<T>(prop, unwrappedTarget, true);
                                T currentValue = prop.Get(unwrappedTarget);
                                // The comparison is made against the untransformed default. So a
                                // gadget already at its default is left alone, even when
                                // valueTransform would produce a different value.
                                if (!EqualityComparer<T>.Default.Equals(currentValue, defaultValueForProperty))
                                {
                                    if (valueTransform != null)
                                    {
                                        prop.Set(unwrappedTarget, valueTransform(defaultValueForProperty, unwrappedTarget));
                                    }
                                    else
                                    {
                                        prop.Set(unwrappedTarget, defaultValueForProperty);
                                    }
                                }
                            }
                            else
                            {
                                ((PropertyDefinitionBase)prop).Set(unwrappedTarget, PropertyDefinitionBase.UnsetValue);
                            }
                        }
                    }
                };
                return resetDelegate;
            }

            /// <summary>
            /// Collects the gadgets to edit. A GadgetBase target is taken as is, a
            /// GadgetStylePreviewView contributes its PreviewGadget, and any other target is
            /// skipped. resourcesFolder holds the first non-null GetProjectResources result in
            /// target order, and stays null if none is found.
            /// </summary>
            private GadgetBase[] ResolveGadgets(object[] unwrappedTargets, out Item resourcesFolder)
            {
                resourcesFolder = null;
                var gadgets = new List<GadgetBase>(unwrappedTargets.Length);
                for (int i = 0; i < unwrappedTargets.Length; i++)
                {
                    if (unwrappedTargets[i] is GadgetBase)
                    {
                        var gadgetBase = (GadgetBase)unwrappedTargets[i];
                        gadgets.Add(gadgetBase);
                        if (resourcesFolder == null)
                        {
                            // Once a folder is found, later targets do not replace it. For
                            // example, with targets [preview, gadget], the folder comes from the
                            // preview.
                            resourcesFolder = gadgetBase.GetProjectResources();
                        }
                    }
                    else
                    {
                        var gadgetStylePreviewView = unwrappedTargets[i] as GadgetStylePreviewView;
                        if (gadgetStylePreviewView != null)
                        {
                            gadgets.Add(gadgetStylePreviewView.PreviewGadget);
                            if (resourcesFolder == null)
                            {
                                resourcesFolder = gadgetStylePreviewView.GetProjectResources();
                            }
                        }
                    }
                }
                return gadgets.ToArray();
            }

            /// <summary>
            /// A validator that accepts any value, yielding exactly one Ignored result.
            /// </summary>
            private static IEnumerable<ValidationResult> EmptyMultiValidation<TValue>(TValue validatedValue)
            {
                yield return ValidationResult.Ignored;
            }

            /// <summary>
            /// Runs action whenever one of the named properties changes on an
            /// INotifyPropertyChanged target. Returns the IDisposable from
            /// AddPropertyChangedHandler, or null for targets that do not raise change
            /// notifications.
            /// </summary>
            private static IDisposable? SetSensitivity(object target, Action action, params string[] propertyNames)
            {
                if (target is INotifyPropertyChanged)
                {
                    var notifier = (INotifyPropertyChanged)target;
                    return notifier.AddPropertyChangedHandler((INotifyPropertyChanged x) => action(), propertyNames);
                }
                return null;
            }

            private SelectHmiResourceDialog CreateSelectHmiResourceDialog(object wrappedTarget, PropertyDefinitionBase<ItemReference> prop)
            {
                var targets = SimplePropertyGrid.UnwrapTarget(wrappedTarget);
                // As with the variable dialog, the first non-null reference among the targets is
                // preselected.
                var existingValue = targets.Select((object ut) => prop.Get(ut)).Where((ItemReference val) => val != null).FirstOrDefault();
                // If every target is a style preview, the resources of the first preview are
                // listed. Otherwise the resources of the first GadgetBase target are listed. Only
                // Item entries are kept, each turned into an ItemReference.
                ItemReference[] initialResources = ((!targets.All((object t) => t is GadgetStylePreviewView)) ? (from item in targets.OfType<GadgetBase>().Select((GadgetBase gadget) => gadget.GetSolutionResources()).FirstOrDefault().OfType<Item>()
                                                                                                                select item.GetRef()).ToArray() : (from item in targets.OfType<GadgetStylePreviewView>().Select((GadgetStylePreviewView style) => style.GetSolutionResources()).FirstOrDefault().OfType<Item>()
                                                                                                                              select item.GetRef()).ToArray());
                // Opens in single selection mode, and the two string keys are passed through to
                // the dialog unchanged.
                return SelectHmiResourceDialog.CreateDialog(initialResources, existingValue, DataGridSelectionMode.Single, "hmi_resources_default_image", "hmi_resources_image");
            }

            /// <summary>
            /// Static, so this one table is shared by every GadgetRulesGenerator instance.
            /// </summary>
            private static Hashtable m_Wrappers = new Hashtable();
        }
    }
}
