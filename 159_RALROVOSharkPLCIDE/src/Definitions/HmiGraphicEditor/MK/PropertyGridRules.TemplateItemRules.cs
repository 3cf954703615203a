namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    using System;
    using System.Linq;
    using System.Diagnostics.CodeAnalysis;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;
    using System.Windows;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.HmiData.EmbeddedWizard.MK;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;
    
    internal static partial class PropertyGridRules
    {
        private class GraphicTemplateItemRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> property, object targetSource, object target)
            {
                if (property.Equals(EwMkGraphicTemplateItemProperties.ScreenSaverEnabledProperty))
                {
                    return new SimplePropertyGridRules<bool>()
                    {
                        VisibilityPredicate = x => PropertyGridRules.GraphicTemplateItemRulesGenerator.IsEwMkTemplate(x)
                    };
                }
                else if (property.Equals(EwMkGraphicTemplateItemProperties.ScreenSaverPageIdProperty))
                {
                    return new SimplePropertyGridRules<GraphicEditorPageBase>()
                    {
                        VisibilityPredicate = x => PropertyGridRules.GraphicTemplateItemRulesGenerator.IsEwMkTemplate(x) ? EwMkGraphicTemplateItemProperties.ScreenSaverEnabledProperty.Get(x) : false,
                        Sensitivity = (x, action) =>
                            SetSensitivity(
                                x,
                                action,
                                EwMkGraphicTemplateItemProperties.ScreenSaverEnabledProperty.Name),
                        OptionGenerator = x => ((((x != null ? x.GetDocument() : null) as HmiGraphicTemplate)?.EditorPages)?.Where(page => EwMkGraphicEditorPageProperties.PageTypeProperty.Get(page) == PageType.ScreenSaver))?.ToArray(),
                        Setter = (x, value) => EwMkGraphicTemplateItemProperties.ScreenSaverPageIdProperty.Set(x, value.Id),
                        Getter = x => 
                        {
                            var pageId = EwMkGraphicTemplateItemProperties.ScreenSaverPageIdProperty.Get(x);
                            // The stored Id resolves only among ScreenSaver pages. If the page was
                            // removed or its type changed, the getter returns null.
                            return 
                                (((((x != null ? x.GetDocument() : null) as HmiGraphicTemplate)?.EditorPages))
                                    ?.Where(page => EwMkGraphicEditorPageProperties.PageTypeProperty.Get(page) == PageType.ScreenSaver))
                                    ?.Where(page => page.Id == pageId)
                                    ?.FirstOrDefault();
                        },
                        View = new ResetPropertyViewWrapper<GraphicEditorPageBase>
                        (
                            viewModel: new EnumeratedPropertyViewWrapper<GraphicEditorPageBase>(new SimplePropertyView<GraphicEditorPageBase>(null, null)),
                            resetAction: this.CreateResetPropertyDelegate(EwMkGraphicTemplateItemProperties.ScreenSaverPageIdProperty),
                            isPropertyResetEnabled: true
                        )
                    };
                }
                else if (property.Equals(EwMkGraphicTemplateItemProperties.BrightnessProperty))
                {
                    return new SimplePropertyGridRules<uint>()
                    {
                        VisibilityPredicate = x => PropertyGridRules.GraphicTemplateItemRulesGenerator.IsEwMkTemplate(x) ? EwMkGraphicTemplateItemProperties.ScreenSaverEnabledProperty.Get(x) : false,
                        Sensitivity = (x, action) =>
                            SetSensitivity(
                                    x,
                                    action,
                                    EwMkGraphicTemplateItemProperties.ScreenSaverEnabledProperty.Name)
                    };
                }
                else if (property.Equals(EwMkGraphicTemplateItemProperties.TimeIntervalProperty))
                {
                    return new SimplePropertyGridRules<uint>()
                    {
                        VisibilityPredicate = x => PropertyGridRules.GraphicTemplateItemRulesGenerator.IsEwMkTemplate(x) ? EwMkGraphicTemplateItemProperties.ScreenSaverEnabledProperty.Get(x) : false,
                        Sensitivity = (x, action) =>
                            SetSensitivity(
                                    x,
                                    action,
                                    EwMkGraphicTemplateItemProperties.ScreenSaverEnabledProperty.Name)
                    };
                }
                else if (property.Equals(EwMkGraphicTemplateItemProperties.DisplayInitialProperties))
                {
                    return new SimplePropertyGridRules<bool>()
                    {
                        VisibilityPredicate = x => PropertyGridRules.GraphicTemplateItemRulesGenerator.IsEwMkTemplate(x)
                    };
                }
                else if (property.Equals(EwMkGraphicTemplateItemProperties.CurrentPageIdVariableProperty))
                {
                    var itemType = new SimplePropertyGridRules<string>()
                    {
                        Getter = (obj) => EwMkGraphicTemplateItemProperties.CurrentPageIdVariableProperty.Get(obj) is HmiLinkBase variableLink ? variableLink.ToString() : "",
                        Setter = (obj, value) => { } // Is null. To enable "..." button and to bind SelectHmiVariableDialog
                    };

                    itemType.View = new SingletonOpenDialogPropertyViewWrapper<string, RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableResult>(
                            view: new EditablePropertyViewWrapper<string>(
                                view: new SimplePropertyView<string>(target, property)
                                ),
                            isWrappedItemEditable: false,
                            dialogFactory: (wrappedItem, rules) => PropertyGridRules.GadgetRulesGenerator.SelectHmiVariableDialogFactory(wrappedItem, EwMkGraphicTemplateItemProperties.CurrentPageIdVariableProperty),
                            onResult: (wrappedItem, rules, result) => PropertyGridRules.GadgetRulesGenerator.OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGraphicTemplateItemProperties.CurrentPageIdVariableProperty),
                            onCancel: (obj, rules) => { },
                            title: GT._("Select Current Page Id variable"),
                            windowParameters: new RALROVO.ApplicationModel.View.Dialog.WindowParameters()
                            {
                                Width = 600,
                                Height = 600,
                                SizeToContent = SizeToContent.Manual,
                                ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip
                            });
                    // The reset wrapper is given an empty action, so the reset control does
                    // nothing for this property.
                    itemType.View = new ResetPropertyViewWrapper<string>(
                                itemType.View,
                                (obj) => { }
                            );
                    return itemType;
                }

                // Properties not handled above get empty rules from the base generator.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }

            private static bool IsEwMkTemplate(object templateItem)
            {
                ControllerHwCapabilities deployplatform = null;
                if (HmiGraphicTemplateItemProperties.TypeProperty.Get(templateItem) == HmiTemplateType.Screen)
                {
                    var plcItemRef = HmiGraphicTemplateItemProperties.AssociatedPlcProperty.Get(templateItem);
                    if (plcItemRef != null)
                    {
                        // The controller is found by matching item ids among the "controllers"
                        // lookup entries, and the first match is used. If no entry matches, plc
                        // stays null and the template is treated as not being one of these.
                        var plc = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>().WhereIsItem("controller").FirstOrDefault(i => i.GetRef().ItemId == plcItemRef.ItemId);
                        if (plc != null)
                        {
                            deployplatform = ControllerProperties.HwCapabilities.Get(plc);
                        }
                    }
                }
                // This compares against the display exporter id read from the controller's
                // hardware capabilities. A template with no screen type, no associated PLC, or no
                // matching controller leaves deployplatform null, so the comparison is false and
                // every rule that depends on it hides its row.
                return deployplatform?.TryGetValue("capabilities.deployplatforms.deployplatform.id=display.exporter", string.Empty) == "exporter_display_ew_mk";
            }

            private static IDisposable SetSensitivity(object target, Action action, params string[] propertyNames)
            {
                // Targets that do not raise PropertyChanged get no subscription, and null is
                // returned instead of a handle.
                if (!(target is INotifyPropertyChanged observable))
                    return null;
                // The grid re-evaluates visibility whenever one of the named properties changes.
                // For example, toggling ScreenSaverEnabled refreshes the page, brightness and
                // interval rows.
                return observable.AddPropertyChangedHandler(x => action(), propertyNames);
            }

            [SuppressMessage("Microsoft.Performance", "CA1801:DoNotIgnoreMethodResults", MessageId = "RALROVO.Core.Extensions.DeepCloneSerialExtension.DeepClone<System.Object>(System.Object)")]
            private Action<object> CreateResetPropertyDelegate<T>(
                PropertyDefinitionBase<T> prop,
                Func<T, object, T> valueTransform = null)
            {
                return obj =>
                {
                    // All resets inside one click are grouped under a single change context.
                    using (new ChangeContext("HmiGraphicEditor-ResetPropertyValue"))
                    {
                        // The target may wrap several selected items, and each one is reset
                        // separately.
                        var items = SimplePropertyGrid.UnwrapTarget(obj);
                        
                        foreach (var item in items)
                        {
                            if (item is GadgetBase)
                            {
                                // Gadgets are reset to the gadget manager's default value. The
                                // value is written only when it differs from the current one, so
                                // no change is recorded when nothing changes.
                                var value = HmiGadgetManager.Current.GetDefaultValueForProperty<T>(prop, item, true);
                                var curr = prop.Get(item);
                                if (!EqualityComparer<T>.Default.Equals(curr, value))
                                {
                                    if (valueTransform != null)
                                    {
                                        // The optional transform can adapt the default value to
                                        // each item before it is stored.
                                        prop.Set(item, valueTransform(value, item));
                                    }
                                    else
                                    {
                                        prop.Set(item, value);
                                    }
                                }
                            }
                            else
                            {
                                // Items that are not gadgets have their local value cleared
                                // instead, so they fall back to whatever the property definition
                                // provides.
                                prop.Set(item, PropertyDefinitionBase.UnsetValue);
                            }
                        }
                    }
                };
            }
        }
        
#if PROPERTY_GRID_RULES_PIN_CODE // An older generation of the page rules (PinCode, PinType.PinPowerOff/PinVariable, which the page properties and 010 lack); PropertyGridRules.GraphicEditorPageRules.cs holds the page rules built
        private partial class GraphicEditorPageRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> property, object targetSource, object target)
            {
                if (property.Equals(EwMkGraphicEditorPageProperties.PinCodeProperty))
                {
                    return new SimplePropertyGridRules<string>()
                    {
                        VisibilityPredicate = x => IsEwMkTemplate(x as GraphicEditorPage) ? EwMkGraphicEditorPageProperties.PinTypeProperty.Get((x as GraphicEditorPage)) == PinType.PinPowerOff : false,
                        Sensitivity = (x, action) =>
                            SetSensitivity(
                                    x,
                                    action,
                                    EwMkGraphicEditorPageProperties.PinTypeProperty.Name),
                        Validator = (x, val) => (val?.Trim() != val) ? new ValidationException(GT._("Value contains leading or trailing whitespace characters")) :
                                        (val != null && !val.All(ch => char.IsNumber(ch))) ? new ValidationException(GT._("Only \"0\" to \"9\" characters are allowed")) :
                                        (((val?.Length > 0) && (val?.Length < 4)) || (val?.Length > 8)) ? new ValidationException(GT._("Expected numeric value with 4 to 8 digits")) :
                                        null
                    };
                }
                else if (property.Equals(EwMkGraphicEditorPageProperties.PinVariableProperty))
                {
                    var itemType = new SimplePropertyGridRules<string>()
                    {
                        Getter = (obj) => EwMkGraphicEditorPageProperties.PinVariableProperty.Get(obj) is HmiLinkBase variableLink ? variableLink.ToString() : "",
                        Setter = (obj, value) => { }, // Is null. To enable "..." button and to bind SelectHmiVariableDialog
                        VisibilityPredicate = x => IsEwMkTemplate(x as GraphicEditorPage) ? EwMkGraphicEditorPageProperties.PinTypeProperty.Get((x as GraphicEditorPage)) == PinType.PinVariable : false,
                        Sensitivity = (x, action) =>
                            SetSensitivity(
                                    x,
                                    action,
                                    EwMkGraphicEditorPageProperties.PinTypeProperty.Name)
                    };

                    itemType.View = new SingletonOpenDialogPropertyViewWrapper<string, RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableResult>(
                            viewModel: new EditablePropertyViewWrapper<string>(
                                viewModel: new SimplePropertyView<string>(target, property)
                                ),
                            dialogSingletonToken: false,
                            dialogLogicFactory: (wrappedItem, rules) => PropertyGridRules.GadgetRulesGenerator.SelectHmiVariableDialogFactory(wrappedItem, EwMkGraphicEditorPageProperties.PinVariableProperty),
                            dialogResultDelegate: (wrappedItem, rules, result) => PropertyGridRules.GadgetRulesGenerator.OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGraphicEditorPageProperties.PinVariableProperty),
                            dialogDenialDelegate: (obj, rules) => { },
                            title: GT._("Select Pin variable"),
                            parameters: new RALROVO.ApplicationModel.View.Dialog.WindowParameters()
                            {
                                Width = 600,
                                Height = 600,
                                SizeToContent = SizeToContent.Manual,
                                ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip
                            });
                    itemType.View = new ResetPropertyViewWrapper<string>(
                                itemType.View,
                                (obj) => { }
                            );
                    return itemType;
                }
                // Properties not handled above get empty rules from the base generator.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }
        }
#endif
    }
}
