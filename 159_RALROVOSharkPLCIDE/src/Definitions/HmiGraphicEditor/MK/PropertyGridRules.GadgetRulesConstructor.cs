/*
 * Registers how the HMI property grid shows and edits gadget and page properties. Each
 * AddPropertyRule call ties one named property to a rules object. That object sets the editor
 * kind, how a display value is read from the wrapped item, how an edited value is written back,
 * and, for some properties, a dialog whose result goes through a constraint handler. Variable
 * links are read as text but stored only through a selection dialog. The icon and icon-state rules
 * are switched on and off by the gadget's button type. Collections such as gauge segments and bar
 * graph limits are read-only in the grid and replaced through their own dialogs.
 */
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using MG = RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK {
    internal static partial class PropertyGridRules {
        internal partial class GadgetRulesGenerator : SimplePropertyGridRulesGenerator {
            /// <summary>
            /// Registration happens once per generator. Three rules below use the same
            /// "StateMappings" property name and differ only in the value type of their rules
            /// object: icon, image and button mappings.
            /// </summary>
            public GadgetRulesGenerator() {
                // Variable link rule: the grid shows the link as text, and a dialog button picks a
                // new variable.
                this.AddPropertyRule<string>(GetMkGadgetProperty("VisibilityVariable"), (rules, _) => {
                    rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithDialogButton;
                    rules.ConverterFromPropertyValue = (obj) => {
                        var link = EwMkGadgetProperties.VisibilityVariableProperty.Get(obj);
                        // A missing link shows as an empty string rather than null, so the text
                        // box always gets a string. Otherwise the link's ToString result is
                        // displayed.
                        return link == null ? "" : link.ToString();
                    };
                    // The empty setter throws away typed text. The link changes only when the
                    // selection dialog returns and the constraint handler runs.
                    rules.ConverterToPropertyValue = (obj, value) => { };
                    // The dialog factory gets the same property that is read above, so the dialog
                    // and the display refer to one link.
                    rules.DialogLogicFactory = (wrappedItem, _) => SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.VisibilityVariableProperty);
                    // The dialog result goes to OnSelectHmiVariableDialogResult with that same
                    // property, so each of the four variable rules writes only its own link.
                    rules.ConstraintHandler = (wrappedItem, subRules, result) => OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.VisibilityVariableProperty);
                });
                // Same pattern as the visibility rule, bound to the base variable link.
                this.AddPropertyRule<string>(GetMkGadgetProperty("BaseVariable"), (rules, _) => {
                    rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithDialogButton;
                    rules.ConverterFromPropertyValue = (obj) => {
                        var link = EwMkGadgetProperties.BaseVariableProperty.Get(obj);
                        return link == null ? "" : link.ToString();
                    };
                    rules.ConverterToPropertyValue = (obj, value) => { };
                    rules.DialogLogicFactory = (wrappedItem, _) => SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.BaseVariableProperty);
                    rules.ConstraintHandler = (wrappedItem, subRules, result) => OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.BaseVariableProperty);
                });
                // Same pattern, bound to the minimum variable link.
                this.AddPropertyRule<string>(GetMkGadgetProperty("MinVariable"), (rules, _) => {
                    rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithDialogButton;
                    rules.ConverterFromPropertyValue = (obj) => {
                        var link = EwMkGadgetProperties.MinVariableProperty.Get(obj);
                        return link == null ? "" : link.ToString();
                    };
                    rules.ConverterToPropertyValue = (obj, value) => { };
                    rules.DialogLogicFactory = (wrappedItem, _) => SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.MinVariableProperty);
                    rules.ConstraintHandler = (wrappedItem, subRules, result) => OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.MinVariableProperty);
                });
                // Same pattern, bound to the maximum variable link.
                this.AddPropertyRule<string>(GetMkGadgetProperty("MaxVariable"), (rules, _) => {
                    rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithDialogButton;
                    rules.ConverterFromPropertyValue = (obj) => {
                        var link = EwMkGadgetProperties.MaxVariableProperty.Get(obj);
                        return link == null ? "" : link.ToString();
                    };
                    rules.ConverterToPropertyValue = (obj, value) => { };
                    rules.DialogLogicFactory = (wrappedItem, _) => SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.MaxVariableProperty);
                    rules.ConstraintHandler = (wrappedItem, subRules, result) => OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.MaxVariableProperty);
                });
                this.AddPropertyRule<IconInfo>(GetMkGadgetProperty("IconId"), (rules, item) => {
                    rules.IsSensitive = (wrappedItem) => {
                        // Sensitive when there is no item, when the item has no button type, or
                        // when the type is Text. For example, an item whose ButtonType is Icon
                        // returns false here. The StateMappings icon rule below returns true for
                        // the same item.
                        if (wrappedItem == null || !EwMkGadgetProperties.ButtonTypeProperty.IsDefinedFor(wrappedItem) || EwMkGadgetProperties.ButtonTypeProperty.Get(wrappedItem) == ButtonType.Text) {
                            return true;
                        }

                        return false;
                    };
                    // SetSensitivity gets the name of the ButtonType property, which is the
                    // property that IsSensitive reads.
                    rules.SetSensitivity = (wrappedItem, action) => SetSensitivity(wrappedItem, action, EwMkGadgetProperties.ButtonTypeProperty.Name);
                    rules.PropertyValueEditorType = PropertyValueEditorType.IconList;
                    rules.ConverterFromPropertyValue = (wrappedItem) => {
                        var iconId = EwMkGadgetProperties.IconIdProperty.Get(wrappedItem);
                        // The stored value is only an icon id. It is resolved through
                        // IconManager.Current to the IconInfo that the icon list editor works
                        // with.
                        var iconInfo = IconManager.Current.GetIconInfo(iconId);
                        return iconInfo;
                    };
                    rules.ConverterToPropertyValue = (wrappedItem, value) => {
                        // A null selection is ignored, so the previously stored icon id stays in
                        // place. Only a non-null IconInfo writes its Id back.
                        if (value != null) {
                            EwMkGadgetProperties.IconIdProperty.Set(wrappedItem, value.Id);
                        }
                    };
                    rules.IconProvider = (wrappedItem) => {
                        // The list offers every icon known to IconManager.Current. It does not
                        // depend on the wrapped item.
                        return IconManager.Current.IconInfos;
                    };
                });
                this.AddPropertyRule(GetMkGadgetProperty("StateMappings"), (SimplePropertyGridRules<StateMappings<IconIdStateMapping>> rules) => {
                    rules.IsExpanded = true;
                    rules.SetSensitivity = (wrappedItem, action) => SetSensitivity(wrappedItem, action, EwMkGadgetProperties.ButtonTypeProperty.Name);
                    // The reverse of the IconId rule on button type. It is true for Icon, false
                    // for Text, and true when the item is null or has no button type. In that last
                    // case both icon rules are sensitive at once.
                    rules.IsSensitive = wrappedItem => wrappedItem == null || !EwMkGadgetProperties.ButtonTypeProperty.IsDefinedFor(wrappedItem) || EwMkGadgetProperties.ButtonTypeProperty.Get(wrappedItem) == ButtonType.Icon;
                    rules.ConverterToPropertyValue = (obj, value) => {
                        // Direct edits and dialog results both go through
                        // SetPropertyValueWithInheritance with HmiInheritance.Flags, so the two
                        // paths store mappings the same way.
                        SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.StateMappingsProperty, value, HmiInheritance.Flags);
                    };
                    rules.ConverterFromPropertyValue = (ut) => EwMkGadgetProperties.StateMappingsProperty.Get(ut);
                    // Sub-properties are hidden while the item has no mappings (null).
                    rules.IsSubPropsVisible = states => states != null;
                    rules.ConstraintHandler = (obj, subRules, result) => {
                        SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.StateMappingsProperty, result, HmiInheritance.Flags);
                    };
                    rules.PropertyValueEditorType = PropertyValueEditorType.MkObjectStateEditor;
                });
                // Image mappings have no IsSensitive or SetSensitivity rule, so the button type
                // does not gate them. Writes use the same inheritance call as the icon mappings.
                this.AddPropertyRule(GetMkGadgetProperty("StateMappings"), (SimplePropertyGridRules<StateMappings<ImageStateMapping>> rules) => {
                    rules.IsExpanded = true;
                    rules.ConverterToPropertyValue = (obj, value) => {
                        SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.StateMappingsProperty, value, HmiInheritance.Flags);
                    };
                    rules.ConverterFromPropertyValue = (ut) => EwMkGadgetProperties.StateMappingsProperty.Get(ut);
                    rules.IsSubPropsVisible = states => states != null;
                    rules.ConstraintHandler = (obj, subRules, result) => {
                        SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.StateMappingsProperty, result, HmiInheritance.Flags);
                    };
                    rules.PropertyValueEditorType = PropertyValueEditorType.MkObjectStateEditor;
                });
                // Button mappings follow the image mapping rule exactly, with ButtonStateMapping
                // as the element type.
                this.AddPropertyRule(GetMkGadgetProperty("StateMappings"), (SimplePropertyGridRules<StateMappings<ButtonStateMapping>> rules) => {
                    rules.IsExpanded = true;
                    rules.ConverterToPropertyValue = (obj, value) => {
                        SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.StateMappingsProperty, value, HmiInheritance.Flags);
                    };
                    rules.ConverterFromPropertyValue = (ut) => EwMkGadgetProperties.StateMappingsProperty.Get(ut);
                    rules.IsSubPropsVisible = states => states != null;
                    rules.ConstraintHandler = (obj, subRules, result) => {
                        SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.StateMappingsProperty, result, HmiInheritance.Flags);
                    };
                    rules.PropertyValueEditorType = PropertyValueEditorType.MkObjectStateEditor;
                });
                // Page event mapping. The converter writes with plain SetPropertyValue, but the
                // constraint handler writes with inheritance flags and a false last argument. The
                // two write paths therefore differ.
                this.AddPropertyRule(GetHmiGraphicProperty("EnterPage"), (SimplePropertyGridRules<HmiGraphicStateMappings> rules) => {
                    rules.ConverterFromPropertyValue = (obj) => {
                        var states = EwHmiGraphicProperties.EnterPage.Get(obj);
                        return states;
                    };
                    rules.ConverterToPropertyValue = (obj, value) => {
                        // Setter used for direct grid edits. It does not apply inheritance.
                        SetPropertyValue(obj, EwHmiGraphicProperties.EnterPage, value);
                    };
                    rules.IsSubPropsVisible = states => states != null;
                    rules.ConstraintHandler = (obj, subRules, result) => {
                        // The dialog or editor result is stored with HmiInheritance.Flags and the
                        // extra false argument.
                        SetPropertyValueWithInheritance(obj, EwHmiGraphicProperties.EnterPage, result, HmiInheritance.Flags, false);
                    };
                    rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithCombobox;
                });
                // Same two write paths as EnterPage, bound to EnterTransition.
                this.AddPropertyRule(GetHmiGraphicProperty("EnterTransition"), (SimplePropertyGridRules<HmiGraphicStateMappings> rules) => {
                    rules.ConverterFromPropertyValue = (obj) => {
                        var states = EwHmiGraphicProperties.EnterTransition.Get(obj);
                        return states;
                    };
                    rules.ConverterToPropertyValue = (obj, value) => {
                        SetPropertyValue(obj, EwHmiGraphicProperties.EnterTransition, value);
                    };
                    rules.IsSubPropsVisible = states => states != null;
                    rules.ConstraintHandler = (obj, subRules, result) => {
                        SetPropertyValueWithInheritance(obj, EwHmiGraphicProperties.EnterTransition, result, HmiInheritance.Flags, false);
                    };
                    rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithCombobox;
                });
                // Same two write paths as EnterPage, bound to LeavePage.
                this.AddPropertyRule(GetHmiGraphicProperty("LeavePage"), (SimplePropertyGridRules<HmiGraphicStateMappings> rules) => {
                    rules.ConverterFromPropertyValue = (obj) => {
                        var states = EwHmiGraphicProperties.LeavePage.Get(obj);
                        return states;
                    };
                    rules.ConverterToPropertyValue = (obj, value) => {
                        SetPropertyValue(obj, EwHmiGraphicProperties.LeavePage, value);
                    };
                    rules.IsSubPropsVisible = states => states != null;
                    rules.ConstraintHandler = (obj, subRules, result) => {
                        SetPropertyValueWithInheritance(obj, EwHmiGraphicProperties.LeavePage, result, HmiInheritance.Flags, false);
                    };
                    rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithCombobox;
                });

                //Gauge
                this.AddPropertyRule(GetMkGadgetProperty("Segments"), (SimplePropertyGridRules<IEnumerable<GaugeSegment>> rules) => {
                    // Collapsed by default and read-only, so the segment list is not edited inline
                    // in the grid. It is replaced through the dialog button.
                    rules.IsExpanded = false;
                    rules.IsReadOnly = true;
                    rules.ConverterToPropertyValue = (obj, value) => {
                        EwMkGadgetProperties.SegmentsProperty.Set(obj, value);
                    };
                    rules.ConverterFromPropertyValue = (obj) => EwMkGadgetProperties.SegmentsProperty.Get(obj);
                    rules.IsSubPropsVisible = el => el != null;
                    // The dialog factory ignores both arguments. It builds the segment dialog
                    // without reference to the current item.
                    rules.DialogLogicFactory = (_, __) => SetGaugeSegmentsDialog();
                    rules.ConstraintHandler = (obj, subRules, result) => {
                        // The dialog result replaces the whole segment collection directly,
                        // without inheritance handling.
                        EwMkGadgetProperties.SegmentsProperty.Set(obj, result);
                    };
                    rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithDialogButton;
                });

                // Bar graph limits follow the gauge segment pattern: read-only, collapsed, and
                // replaced as a whole by the dialog result.
                this.AddPropertyRule(GetMkGadgetProperty("Limits"), (SimplePropertyGridRules<IEnumerable<BarGraphLimit>> rules) => {
                    rules.IsExpanded = false;
                    rules.IsReadOnly = true;
                    rules.ConverterToPropertyValue = (obj, value) => {
                        EwMkGadgetProperties.LimitsProperty.Set(obj, value);
                    };
                    rules.ConverterFromPropertyValue = (obj) => EwMkGadgetProperties.LimitsProperty.Get(obj);
                    rules.IsSubPropsVisible = el => el != null;
                    // Uses the same SetBarGraphLimitsDialog as TextStateLimits below. Only the
                    // property written in the constraint handler differs.
                    rules.DialogLogicFactory = (_, __) => SetBarGraphLimitsDialog();
                    rules.ConstraintHandler = (obj, subRules, result) => {
                        EwMkGadgetProperties.LimitsProperty.Set(obj, result);
                    };
                    rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithDialogButton;
                });

                // Shares the limits dialog and element type with Limits but stores into
                // TextStateLimitsProperty.
                this.AddPropertyRule(GetMkGadgetProperty("TextStateLimits"), (SimplePropertyGridRules<IEnumerable<BarGraphLimit>> rules) => {
                    rules.IsExpanded = false;
                    rules.IsReadOnly = true;
                    rules.ConverterToPropertyValue = (obj, value) => {
                        EwMkGadgetProperties.TextStateLimitsProperty.Set(obj, value);
                    };
                    rules.ConverterFromPropertyValue = (obj) => EwMkGadgetProperties.TextStateLimitsProperty.Get(obj);
                    rules.IsSubPropsVisible = el => el != null;
                    rules.DialogLogicFactory = (_, __) => SetBarGraphLimitsDialog();
                    rules.ConstraintHandler = (obj, subRules, result) => {
                        EwMkGadgetProperties.TextStateLimitsProperty.Set(obj, result);
                    };
                    rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithDialogButton;
                });

                //EntryFadeEffect
                this.AddPropertyRule(GetMkGadgetProperty("HmiPageTransition"),
                    (SimplePropertyGridRules<GraphicEditorPageBase> rules) => {
                        // Only candidates that implement IGraphicEditorEntryPage pass the filter.
                        // Other GraphicEditorPageBase values are left out.
                        rules.Filter = (entryPage) => { return entryPage is IGraphicEditorEntryPage; };
                        rules.PropertyValueEditorType = PropertyValueEditorType.TextBoxWithCombobox;
                        // These rules explicitly set SubPropsFactory, ConstraintHandler and
                        // IsSensitive to null. With no constraint handler, the only write path
                        // defined here is ConverterToPropertyValue.
                        rules.SubPropsFactory = null;
                        // Sub-properties are shown only when a page is selected.
                        rules.IsSubPropsVisible = (entryPage) => entryPage != null;
                        rules.ConstraintHandler = null;
                        rules.ConverterFromPropertyValue = (ut) => EwMkGadgetProperties.HmiPageTransition.Get(ut);
                        rules.ConverterToPropertyValue = (ut, value) => {
                            // The chosen page object is stored as it is, without inheritance
                            // handling.
                            EwMkGadgetProperties.HmiPageTransition.Set(ut,value);
                        };
                        rules.IsSensitive = null;
                        // Candidate pages come from PropertyGridRules.GetEntryPagesInList for the
                        // current item, and the filter above is applied to them.
                        rules.StandardValuesListProvider = (obj) => { return PropertyGridRules.GetEntryPagesInList(obj); };
                    });
            }
        }
    }
}
