/*
 * Builds the property-grid rules for widget properties in the HMI graphic editor, one branch per
 * property definition, each wrapping a SimplePropertyView in layers for dialogs, pick lists,
 * palettes and reset. Variable links are shown as text and change only through a shared
 * variable-selection dialog. Mapping, gauge-segment and bar-limit lists open a dialog seeded from
 * the first non-null value in the selection and write back through
 * SetPropertyValueWithInheritance. The text, icon and image rows follow ButtonType, and
 * sensitivity hooks on that property make the grid check their visibility again. Page links
 * translate between stored ids and page objects.
 */
#region Usings

using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.HmiData.EmbeddedWizard.MK;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Persistence;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    internal static partial class PropertyGridRules
    {
        internal partial class GadgetRulesGenerator : SimplePropertyGridRulesGenerator

        {
            /// <summary>
            /// Returns the property-grid rules for one widget property, or null when this method
            /// has no rule for it. Each branch checks for one property definition with Equals and
            /// returns at once, so the first matching branch wins and the order of the checks
            /// matters only if a definition could equal more than one of them. Every rule uses
            /// CommonWriteabilityPredicate, except the page selector, which sets none.
            /// </summary>
            private SimplePropertyGridRules GenerateRulesForImpl<T>(
                PropertyDefinitionBase<T> prop,
                object targetSource,
                object target)
            {

                // Variable-link properties are shown as text. The Getter turns a missing link into
                // an empty string, so the editor never receives null.
                if (prop.Equals(EwMkGadgetProperties.VisibilityVariableProperty))
                {
                    // The Setter is left empty, so typing in the editable field stores nothing on
                    // its own. The link changes only through the dialog callback below or through
                    // the reset wrapper.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj =>
                        {
                            // The value is read through the static property definition rather than
                            // the generic prop, so its result can be turned into text whatever T
                            // is.
                            var item = EwMkGadgetProperties.VisibilityVariableProperty.Get(obj);
                            // A null link is shown as an empty string, and any other value is
                            // shown through its ToString.
                            return item == null ? "" : item.ToString();
                        },
                        Setter = (obj, value) =>
                        {
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    new EditablePropertyViewWrapper<string>(
                                        new SimplePropertyView<string>(target, prop)), false, (wrappedItem, rules) =>
                                    {
                                        // The dialog is opened as a singleton, so repeated clicks
                                        // reuse one selection window. The property is passed
                                        // explicitly so the shared factory knows which link it is
                                        // filling.
                                        return SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.VisibilityVariableProperty);
                                    }, (wrappedItem, rules, result) =>
                                    {
                                        // The selected variable is applied through the shared
                                        // handler for this specific property.
                                        OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.VisibilityVariableProperty);
                                    }, (wrappedItem, rules) =>
                                    {
                                    }, GT._("Select Visibility variable"), null, null, false,
                                    new WindowParameters { Width = 600, Height = 600, SizeToContent = SizeToContent.Manual, ResizeMode = ResizeMode.CanResizeWithGrip }), obj =>
                                    {
                                    })
                    };
                }

                // This branch follows the same pattern as the visibility link, but for the base
                // variable: an empty Setter, and changes only through the dialog.
                if (prop.Equals(EwMkGadgetProperties.BaseVariableProperty))
                {
                    // The rule shape is the same as for the visibility link: a text Getter, a
                    // Setter that does nothing, the shared writeability check, and a reset-wrapped
                    // singleton variable dialog around an editable text view.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj =>
                        {
                            // Reads the base link from the object the grid passes in. An unlinked
                            // widget gives null here.
                            var item = EwMkGadgetProperties.BaseVariableProperty.Get(obj);
                            // With no base link the cell shows an empty string, so the editor
                            // never receives null.
                            return item == null ? "" : item.ToString();
                        },
                        Setter = (obj, value) =>
                        {
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    new EditablePropertyViewWrapper<string>(
                                        new SimplePropertyView<string>(target, prop)), false, (wrappedItem, rules) =>
                                {
                                    // The factory receives the base-variable definition, so the
                                    // dialog it builds fills this link and not the visibility
                                    // link.
                                    return SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.BaseVariableProperty);
                                }, (wrappedItem, rules, result) =>
                                {
                                    // The chosen variable is written to the base link through the
                                    // shared handler; the empty Setter above plays no part in
                                    // this.
                                    OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.BaseVariableProperty);
                                }, (wrappedItem, rules) =>
                                {
                                }, GT._("Select Base variable"), null, null, false,
                                new WindowParameters { Width = 600, Height = 600, SizeToContent = SizeToContent.Manual, ResizeMode = ResizeMode.CanResizeWithGrip }), obj =>
                                {
                                })
                    };
                }

                // This branch follows the same pattern as the visibility link, but for the minimum
                // variable.
                if (prop.Equals(EwMkGadgetProperties.MinVariableProperty))
                {
                    // The min-variable link differs from the base branch only in the definition it
                    // uses and the dialog title.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj =>
                        {
                            // Reads the stored min link for display; the next line turns null into
                            // an empty string.
                            var item = EwMkGadgetProperties.MinVariableProperty.Get(obj);
                            return item == null ? "" : item.ToString();
                        },
                        Setter = (obj, value) =>
                        {
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    new EditablePropertyViewWrapper<string>(
                                        new SimplePropertyView<string>(target, prop)), false, (wrappedItem, rules) =>
                                {
                                    // The dialog is built for MinVariableProperty, so the
                                    // selection is aimed at the min link.
                                    return SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.MinVariableProperty);
                                }, (wrappedItem, rules, result) =>
                                {
                                    // The dialog result is the only path that stores a new min
                                    // link.
                                    OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.MinVariableProperty);
                                }, (wrappedItem, rules) =>
                                {
                                }, GT._("Select Min variable"), null, null, false,
                                new WindowParameters { Width = 600, Height = 600, SizeToContent = SizeToContent.Manual, ResizeMode = ResizeMode.CanResizeWithGrip }), obj =>
                                {
                                })
                    };
                }

                // This branch follows the same pattern as the visibility link, but for the maximum
                // variable.
                if (prop.Equals(EwMkGadgetProperties.MaxVariableProperty))
                {
                    // The max-variable link has the same shape as the min link, with its own
                    // definition and title.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj =>
                        {
                            // Reads the stored max link; null becomes an empty cell on the next
                            // line.
                            var item = EwMkGadgetProperties.MaxVariableProperty.Get(obj);
                            return item == null ? "" : item.ToString();
                        },
                        Setter = (obj, value) =>
                        {
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    new EditablePropertyViewWrapper<string>(
                                        new SimplePropertyView<string>(target, prop)), false, (wrappedItem, rules) =>
                                {
                                    // The dialog is built for MaxVariableProperty, so it fills the
                                    // max link.
                                    return SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.MaxVariableProperty);
                                }, (wrappedItem, rules, result) =>
                                {
                                    // The selected variable reaches the max link only through this
                                    // handler.
                                    OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.MaxVariableProperty);
                                }, (wrappedItem, rules) =>
                                {
                                }, GT._("Select Max variable"), null, null, false,
                                new WindowParameters { Width = 600, Height = 600, SizeToContent = SizeToContent.Manual, ResizeMode = ResizeMode.CanResizeWithGrip }), obj =>
                                {
                                })
                    };
                }


                // Text, icon and image are alternative faces of a button, and each is shown only
                // for its matching ButtonType. A widget without ButtonType, or a null item, always
                // shows the property.
                if (prop.Equals(EwMkGadgetProperties.TextProperty))
                {
                    // Sensitivity names ButtonTypeProperty so the grid re-evaluates this row's
                    // visibility whenever the button type changes.
                    return new SimplePropertyGridRules<string>
                    {
                        VisibilityPredicate = wrappedItem => wrappedItem == null || !EwMkGadgetProperties.ButtonTypeProperty.IsDefinedFor(wrappedItem) || EwMkGadgetProperties.ButtonTypeProperty.Get(wrappedItem) == ButtonType.Text,
                        Sensitivity = (wrappedItem, action) => SetSensitivity(wrappedItem, action, new string[] { EwMkGadgetProperties.ButtonTypeProperty.Name }),
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new SimplePropertyView<string>(target, prop)
                    };
                }
                // Font size is picked from the enumeration values; it has no reset or dialog.
                if (prop.Equals(EwMkGadgetProperties.FontSizeProperty))
                {
                    // Only the writeability check and an enumerated view are set. There is no
                    // Getter, Setter, visibility rule or reset wrapper, unlike the link branches.
                    return new SimplePropertyGridRules<FontSize>
                    {
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new EnumeratedPropertyViewWrapper<FontSize>(
                                new SimplePropertyView<FontSize>(target, prop)
                            )
                    };
                }

                // The grid works with IconInfo objects while the widget stores only the icon id.
                // The Getter and Setter translate between the two through the current IconManager.
                if (prop.Equals(EwMkGadgetProperties.IconIdProperty))
                {
                    // The options come from every icon the IconManager knows, and the property is
                    // visible only for icon buttons.
                    return new SimplePropertyGridRules<IconInfo>
                    {
                        Getter = wrappedItem => IconManager.Current.GetIconInfo(EwMkGadgetProperties.IconIdProperty.Get(wrappedItem)),
                        Setter = (wrappedItem, value) => {
                            // A null selection is ignored, so clearing the combo box leaves the
                            // stored icon id unchanged instead of writing a null id.
                            if (value != null)
                            {
                                // Only the id is stored. The Getter looks the IconInfo up again
                                // from that id through IconManager.Current on every read.
                                EwMkGadgetProperties.IconIdProperty.Set(wrappedItem, value.Id);
                            }
                        },
                        OptionGenerator = wrappedItem => IconManager.Current.IconInfos,
                        Sensitivity = (wrappedItem, action) => SetSensitivity(wrappedItem, action, new string[] { EwMkGadgetProperties.ButtonTypeProperty.Name }),
                        VisibilityPredicate = wrappedItem => wrappedItem == null || !EwMkGadgetProperties.ButtonTypeProperty.IsDefinedFor(wrappedItem) || EwMkGadgetProperties.ButtonTypeProperty.Get(wrappedItem) == ButtonType.Icon,
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new EnumeratedPropertyViewWrapper<IconInfo>(
                                new SimplePropertyView<IconInfo>(target, prop)
                            )
                    };
                }
                // Icon state mappings use a dialog editor and a reset wrapper. Both the Setter and
                // the dialog result go through the inheritance helper.
                if (prop.Equals(EwMkGadgetProperties.StateMappingsProperty))
                {
                    // The icon state mappings use the property's own Get as the Getter, send both
                    // the Setter and the dialog result through the inheritance helper, and build
                    // the outer reset from this property's delegate.
                    return new SimplePropertyGridRules<StateMappings<IconIdStateMapping>>()
                    {
                        Getter = EwMkGadgetProperties.StateMappingsProperty.Get,
                        Setter = (obj, value) =>
                        {
                            // Edits made directly in the grid take the same inheritance path as
                            // the accepted dialog value, so both kinds of change are stored the
                            // same way.
                            SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.StateMappingsProperty, value);
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<StateMappings<IconIdStateMapping>>(
                            new OpenDialogPropertyViewWrapper<StateMappings<IconIdStateMapping>>(
                                new SimplePropertyView<StateMappings<IconIdStateMapping>>(target, prop),
                                (wrappedItem, rules) =>
                                {
                                    // This array of objects behind the grid item is what every
                                    // later step reads. It is unwrapped again each time the dialog
                                    // opens, so it reflects the current selection.
                                    object[] targetObjects = SimplePropertyGrid.UnwrapTarget(wrappedItem);

                                    // When several widgets are selected, the dialog opens on the
                                    // first non-null mapping in selection order. If none of them
                                    // has a mapping, the value is null and the dialog gets a new,
                                    // empty mapping.
                                    StateMappings<IconIdStateMapping> lastStateMappings = targetObjects
                                        .Select(item => EwMkGadgetProperties.StateMappingsProperty.Get(item))
                                        .Where(states => states != null).FirstOrDefault();

                                    // Starts false, and only the ExtractNumberRanges callbacks
                                    // below can turn it on.
                                    bool isVariableTypeBool = false;
                                    // Collects the number ranges of the variables bound to every
                                    // selected widget so the dialog can offer and check state
                                    // values inside them. Both callbacks only ever OR into
                                    // isVariableTypeBool, so one Boolean variable anywhere in a
                                    // multi-selection is enough to turn the flag on.
                                    TypeNumberRangeInfo[] variableNumberRanges = HmiTemplateValidationHelpers.ExtractNumberRanges(
                                        targetObjects.Select(item =>
                                            { return EwMkGadgetProperties.VariableProperty.Get(item); }),
                                        type => {
                                            // The flag stays true once set; later non-Boolean
                                            // types cannot clear it again.
                                            isVariableTypeBool = isVariableTypeBool || type.IsBoolVariableType();
                                        }, typeSection => {
                                            // A type section counts as Boolean only when it
                                            // resolves to an elementary kind and that kind is
                                            // Boolean. If TryGetElementaryTypeKind fails, the &&
                                            // short-circuits and kind.IsBoolKind is never
                                            // evaluated.
                                            isVariableTypeBool = isVariableTypeBool ||
                                                TypeExtensions.TryGetElementaryTypeKind(
                                                    typeSection, out Compiler.STLib.ElementaryType.Kind kind) &&
                                                kind.IsBoolKind();
                                        });

                                    /// get supported state mapping types
                                    StateMappingType[] enabledStateMappingTypes = new StateMappingType[] { StateMappingType.Value };

                                    // Only the widgets are needed here; the template item output
                                    // is discarded because the icon dialog does not take one.
                                    GadgetBase[] gadgets = ResolveGadgets(targetObjects, out _);

                                    // ValidationManager.Current is read when the dialog opens, not
                                    // when the rules are built, so the validation always uses the
                                    // manager that is current at that moment.
                                    ValidationManager validationManager = ValidationManager.Current;
                                    // The validation checks every resolved widget against the same
                                    // candidate value. If no validator is registered in the
                                    // default group, EmptyMultiValidation is used so validationFnc
                                    // is never null.
                                    var validationFnc = validationManager.BuildMultiValidation<StateMappings<IconIdStateMapping>>(gadgets, EwMkGadgetProperties.StateMappingsProperty, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup") ?? EmptyMultiValidation;

                                    // Both Boolean-dependent flags are the negation of
                                    // isVariableTypeBool, so a Boolean binding turns off the two
                                    // value-related options together.
                                    return new IconIdStateMappingsDialog<StateMappings<IconIdStateMapping>, IconIdStateMapping, IconIdStateMappingView>(
                                        lastStateMappings ?? new StateMappings<IconIdStateMapping>(),
                                        variableNumberRanges,
                                        enabledStateMappingTypes,
                                        dialogValue =>
                                        {
                                            // Each dialog edit is validated against all selected
                                            // widgets, and only the most severe result is shown.
                                            return validationFnc(dialogValue).PickHighestPriorityResult();
                                        }, !isVariableTypeBool, !isVariableTypeBool);
                                },
                                (wrappedItem, rules, result) =>
                                {
                                    // The dialog result is written through the inheritance helper
                                    // rather than the plain setter, so template inheritance is
                                    // respected and a template instance keeps its override
                                    // separate from the inherited value.
                                    SetPropertyValueWithInheritance(wrappedItem,
                                        EwMkGadgetProperties.StateMappingsProperty, result);
                                },
                                (wrappedItem, rules) =>
                                {
                                }, GT._("State mappings"))
                            , CreateResetPropertyDelegate(EwMkGadgetProperties.StateMappingsProperty))

                    };
                }
                // Image state mappings follow the same flow as icon mappings, with an
                // image-specific dialog.
                if (prop.Equals(EwMkGadgetProperties.ImageStateMappingsProperty))
                {
                    // The image state mappings have the same rule shape as the icon branch. Only
                    // the mapping type, the dialog class and the extra template item differ.
                    return new SimplePropertyGridRules<StateMappings<ImageStateMapping>>()
                    {
                        Getter = EwMkGadgetProperties.ImageStateMappingsProperty.Get,
                        Setter = (obj, value) =>
                        {
                            // Direct grid edits of the image mappings also go through the
                            // inheritance helper.
                            SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.ImageStateMappingsProperty, value);
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<StateMappings<ImageStateMapping>>(
                            new OpenDialogPropertyViewWrapper<StateMappings<ImageStateMapping>>(
                                new SimplePropertyView<StateMappings<ImageStateMapping>>(target, prop),
                                (wrappedItem, rules) =>
                                {
                                    // These objects are unwrapped from the grid item again on each
                                    // opening of the dialog.
                                    object[] targetObjects = SimplePropertyGrid.UnwrapTarget(wrappedItem);

                                    // This is the seed for the dialog: the first image mapping set
                                    // found in selection order, or null if no selected widget has
                                    // one.
                                    StateMappings<ImageStateMapping> lastStateMappings = targetObjects
                                        .Select(item => EwMkGadgetProperties.ImageStateMappingsProperty.Get(item))
                                        .Where(states => states != null).FirstOrDefault();

                                    // Shared by both callbacks below. It stays false unless some
                                    // bound variable or type section turns out to be Boolean.
                                    bool isVariableTypeBool = false;
                                    // The ranges and the Boolean flag come from each selected
                                    // widget's bound variable, read through VariableProperty, not
                                    // from the image mappings themselves.
                                    TypeNumberRangeInfo[] variableNumberRanges = HmiTemplateValidationHelpers.ExtractNumberRanges(
                                        targetObjects.Select(item =>
                                            { return EwMkGadgetProperties.VariableProperty.Get(item); }),
                                        type => {
                                            // A Boolean variable type sets the flag, and the OR
                                            // keeps it set for the rest of the selection.
                                            isVariableTypeBool = isVariableTypeBool || type.IsBoolVariableType();
                                        }, typeSection => {
                                            // A type section counts only when it resolves to an
                                            // elementary kind that is Boolean.
                                            isVariableTypeBool = isVariableTypeBool ||
                                                TypeExtensions.TryGetElementaryTypeKind(
                                                    typeSection, out Compiler.STLib.ElementaryType.Kind kind) &&
                                                kind.IsBoolKind();
                                        });

                                    /// get suported state mapping types
                                    StateMappingType[] enabledStateMappingTypes = new StateMappingType[] { StateMappingType.Value };

                                    // Unlike the icon mappings, the image dialog also receives the
                                    // template item that ResolveGadgets reports, so it can resolve
                                    // image resources relative to that template.
                                    GadgetBase[] gadgets = ResolveGadgets(targetObjects, out Item hmiTemplateItem);

                                    // Read at dialog-open time, like the icon branch.
                                    ValidationManager validationManager = ValidationManager.Current;
                                    // The image mappings are checked against every resolved widget
                                    // using the default validator group. EmptyMultiValidation
                                    // takes over when no validation is built, so validationFnc is
                                    // never null.
                                    var validationFnc = validationManager.BuildMultiValidation<StateMappings<ImageStateMapping>>(gadgets, EwMkGadgetProperties.ImageStateMappingsProperty, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup") ?? EmptyMultiValidation;

                                    // The arguments are the same as for the icon dialog, plus
                                    // hmiTemplateItem at the end. Both Boolean-dependent flags
                                    // become false when any bound variable is Boolean.
                                    return new ImageStateMappingsDialog<StateMappings<ImageStateMapping>, ImageStateMapping, ImageStateMappingView>(
                                        lastStateMappings ?? new StateMappings<ImageStateMapping>(),
                                        variableNumberRanges,
                                        enabledStateMappingTypes,
                                        dialogValue =>
                                        {
                                            // Runs on every dialog edit, so the shown result
                                            // refers to the value being edited, not the stored
                                            // one.
                                            return validationFnc(dialogValue).PickHighestPriorityResult();
                                        }, !isVariableTypeBool, !isVariableTypeBool, hmiTemplateItem);
                                },
                                (wrappedItem, rules, result) =>
                                {
                                    // The accepted image mappings are stored through the
                                    // inheritance helper, in the same way as a direct grid edit.
                                    SetPropertyValueWithInheritance(wrappedItem,
                                        EwMkGadgetProperties.ImageStateMappingsProperty, result);
                                },
                                (wrappedItem, rules) =>
                                {
                                }, GT._("State mappings"))
                            , CreateResetPropertyDelegate(EwMkGadgetProperties.ImageStateMappingsProperty))

                    };
                }
                // Button state mappings follow the same flow as icon mappings, with a
                // button-specific dialog.
                if (prop.Equals(EwMkGadgetProperties.ButtonStateMappingsProperty))
                {
                    // The button state mappings repeat the image-mapping shape, with
                    // ButtonStateMapping values and ButtonStateMappingsDialog.
                    return new SimplePropertyGridRules<StateMappings<ButtonStateMapping>>()
                    {
                        Getter = EwMkGadgetProperties.ButtonStateMappingsProperty.Get,
                        Setter = (obj, value) =>
                        {
                            // Direct grid edits of the button mappings take the inheritance path.
                            SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.ButtonStateMappingsProperty, value);
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<StateMappings<ButtonStateMapping>>(
                            new OpenDialogPropertyViewWrapper<StateMappings<ButtonStateMapping>>(
                                new SimplePropertyView<StateMappings<ButtonStateMapping>>(target, prop),
                                (wrappedItem, rules) =>
                                {
                                    // This is the selection behind the grid item, read again each
                                    // time the dialog opens.
                                    object[] targetObjects = SimplePropertyGrid.UnwrapTarget(wrappedItem);

                                    // The dialog opens on the first non-null button mapping set in
                                    // selection order, or on a new empty set if there is none.
                                    StateMappings<ButtonStateMapping> lastStateMappings = targetObjects
                                        .Select(item => EwMkGadgetProperties.ButtonStateMappingsProperty.Get(item))
                                        .Where(states => states != null).FirstOrDefault();

                                    // Set only by the range-extraction callbacks below.
                                    bool isVariableTypeBool = false;
                                    // The bound variables of all selected widgets decide the
                                    // offered ranges, whichever mapping kind is being edited.
                                    TypeNumberRangeInfo[] variableNumberRanges = HmiTemplateValidationHelpers.ExtractNumberRanges(
                                        targetObjects.Select(item =>
                                        { return EwMkGadgetProperties.VariableProperty.Get(item); }),
                                        type => {
                                            // One Boolean variable type anywhere in the selection
                                            // keeps the flag on.
                                            isVariableTypeBool = isVariableTypeBool || type.IsBoolVariableType();
                                        }, typeSection => {
                                            // Type sections that do not resolve to an elementary
                                            // kind leave the flag as it was.
                                            isVariableTypeBool = isVariableTypeBool ||
                                                TypeExtensions.TryGetElementaryTypeKind(
                                                    typeSection, out Compiler.STLib.ElementaryType.Kind kind) &&
                                                kind.IsBoolKind();
                                        });

                                    /// get suported state mapping types
                                    StateMappingType[] enabledStateMappingTypes = new StateMappingType[] { StateMappingType.Value };

                                    // As with image mappings, the template item is passed on so
                                    // the button dialog can resolve resources against the
                                    // template.
                                    GadgetBase[] gadgets = ResolveGadgets(targetObjects, out Item hmiTemplateItem);

                                    // Taken when the dialog opens, not when the rules are built.
                                    ValidationManager validationManager = ValidationManager.Current;
                                    // The validation is keyed to ButtonStateMappingsProperty, so
                                    // only validators for that property in the default group take
                                    // part.
                                    var validationFnc = validationManager.BuildMultiValidation<StateMappings<ButtonStateMapping>>(gadgets, EwMkGadgetProperties.ButtonStateMappingsProperty, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup") ?? EmptyMultiValidation;

                                    // hmiTemplateItem from ResolveGadgets is passed last, as in
                                    // the image branch.
                                    return new ButtonStateMappingsDialog<StateMappings<ButtonStateMapping>, ButtonStateMapping, ButtonStateMappingView>(
                                        lastStateMappings ?? new StateMappings<ButtonStateMapping>(),
                                        variableNumberRanges,
                                        enabledStateMappingTypes,
                                        dialogValue =>
                                        {
                                            // Every edit is checked across all resolved widgets,
                                            // and only the highest-priority result comes back.
                                            return validationFnc(dialogValue).PickHighestPriorityResult();
                                        }, !isVariableTypeBool, !isVariableTypeBool, hmiTemplateItem);
                                },
                                (wrappedItem, rules, result) =>
                                {
                                    // The dialog result is written with the inheritance helper, so
                                    // a template instance keeps its own override.
                                    SetPropertyValueWithInheritance(wrappedItem,
                                        EwMkGadgetProperties.ButtonStateMappingsProperty, result);
                                },
                                (wrappedItem, rules) =>
                                {
                                }, GT._("State mappings"))
                            , CreateResetPropertyDelegate(EwMkGadgetProperties.ButtonStateMappingsProperty))

                    };
                }
                // Integer mappings for a typed graphic use a fixed INT range instead of the bound
                // variable's range.
                if (prop.Equals(EwMkGadgetProperties.IntTpgStateMappingsProperty))
                {
                    // The integer typed-graphic mappings use HmiGraphicStateMappings and
                    // TpgStateMappingsDialog. The Bool and Real branches below differ only in the
                    // property and the elementary type.
                    return new SimplePropertyGridRules<HmiGraphicStateMappings>()
                    {
                        Getter = EwMkGadgetProperties.IntTpgStateMappingsProperty.Get,
                        Setter = (obj, value) =>
                        {
                            // Direct edits of the INT mappings go through the inheritance helper.
                            SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.IntTpgStateMappingsProperty, value);
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<HmiGraphicStateMappings>(
                            new OpenDialogPropertyViewWrapper<HmiGraphicStateMappings>(
                                new SimplePropertyView<HmiGraphicStateMappings>(target, prop),
                                (wrappedItem, rules) =>
                                {
                                    // Unwrapped here only to find the seed value and the widgets
                                    // to validate; no bound variable is read in this branch.
                                    object[] targetObjects = SimplePropertyGrid.UnwrapTarget(wrappedItem);

                                    // This is the first non-null INT mapping set in the selection.
                                    // A new HmiGraphicStateMappings is used below when there is
                                    // none.
                                    HmiGraphicStateMappings lastStateMappings = targetObjects
                                        .Select(item => EwMkGadgetProperties.IntTpgStateMappingsProperty.Get(item))
                                        .Where(states => states != null).FirstOrDefault();

                                    // isVariableTypeBool is never changed in this branch, so
                                    // !isVariableTypeBool below is always true here.
                                    bool isVariableTypeBool = false;
                                    // The typed state-mapping properties do not read the bound
                                    // variable. The range is fixed to the elementary INT range.
                                    // The return value of TryGetNumberRangeInfo is not checked, so
                                    // numberRange keeps whatever the out parameter holds on
                                    // failure.
                                    TypeExtensions.TryGetNumberRangeInfo(ElementaryType.Int, out TypeNumberRangeInfo numberRange);
                                    // A one-element array, so the dialog always receives exactly
                                    // one range: the one reported for INT.
                                    TypeNumberRangeInfo[] variableNumberRanges = new[] { numberRange };

                                    /// get suported state mapping types
                                    StateMappingType[] enabledStateMappingTypes = new StateMappingType[] { StateMappingType.Value };

                                    // The template item is discarded, because
                                    // TpgStateMappingsDialog receives none.
                                    GadgetBase[] gadgets = ResolveGadgets(targetObjects, out _);

                                    // Read at the moment the dialog opens.
                                    ValidationManager validationManager = ValidationManager.Current;
                                    // Every resolved widget is validated against the same
                                    // candidate INT mappings, with EmptyMultiValidation as the
                                    // fallback.
                                    var validationFnc = validationManager.BuildMultiValidation<HmiGraphicStateMappings>(gadgets, EwMkGadgetProperties.IntTpgStateMappingsProperty, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup") ?? EmptyMultiValidation;

                                    // The first and last flags are passed as constant false for
                                    // every typed mapping variant; only the middle flag follows
                                    // isVariableTypeBool.
                                    return new TpgStateMappingsDialog(
                                        lastStateMappings ?? new HmiGraphicStateMappings(),
                                        variableNumberRanges,
                                        enabledStateMappingTypes,
                                        dialogValue =>
                                        {
                                            // Only the most severe validation result is handed to
                                            // the dialog.
                                            return validationFnc(dialogValue).PickHighestPriorityResult();
                                        }, false, !isVariableTypeBool, false);
                                },
                                (wrappedItem, rules, result) =>
                                {
                                    // The accepted INT mappings are stored through the inheritance
                                    // helper.
                                    SetPropertyValueWithInheritance(wrappedItem,
                                        EwMkGadgetProperties.IntTpgStateMappingsProperty, result);
                                },
                                (wrappedItem, rules) =>
                                {
                                }, GT._("State mappings"))
                            , CreateResetPropertyDelegate(EwMkGadgetProperties.IntTpgStateMappingsProperty))

                    };
                }

                // Boolean mappings for a typed graphic use a fixed BOOL range.
                if (prop.Equals(EwMkGadgetProperties.BoolTpgStateMappingsProperty))
                {
                    // The Boolean typed-graphic mappings mirror the INT branch, with
                    // BoolTpgStateMappingsProperty.
                    return new SimplePropertyGridRules<HmiGraphicStateMappings>()
                    {
                        Getter = EwMkGadgetProperties.BoolTpgStateMappingsProperty.Get,
                        Setter = (obj, value) =>
                        {
                            // Direct edits of the BOOL mappings take the inheritance path.
                            SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.BoolTpgStateMappingsProperty, value);
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<HmiGraphicStateMappings>(
                            new OpenDialogPropertyViewWrapper<HmiGraphicStateMappings>(
                                new SimplePropertyView<HmiGraphicStateMappings>(target, prop),
                                (wrappedItem, rules) =>
                                {
                                    // The selection objects serve for the seed value and for
                                    // validation only.
                                    object[] targetObjects = SimplePropertyGrid.UnwrapTarget(wrappedItem);

                                    // This is the seed for the dialog: the first non-null BOOL
                                    // mapping set in selection order.
                                    HmiGraphicStateMappings lastStateMappings = targetObjects
                                        .Select(item => EwMkGadgetProperties.BoolTpgStateMappingsProperty.Get(item))
                                        .Where(states => states != null).FirstOrDefault();

                                    // Never changed below, so the middle dialog flag is always
                                    // true in this branch.
                                    bool isVariableTypeBool = false;
                                    // The range is fixed to the elementary BOOL range and does not
                                    // depend on the bound variable.
                                    TypeExtensions.TryGetNumberRangeInfo(ElementaryType.Bool, out TypeNumberRangeInfo numberRange);
                                    // A single BOOL range is the only range offered.
                                    TypeNumberRangeInfo[] variableNumberRanges = new[] { numberRange };

                                    /// get suported state mapping types
                                    StateMappingType[] enabledStateMappingTypes = new StateMappingType[] { StateMappingType.Value };

                                    // Only the widgets are kept; the template item is dropped.
                                    GadgetBase[] gadgets = ResolveGadgets(targetObjects, out _);

                                    // Read when the dialog opens.
                                    ValidationManager validationManager = ValidationManager.Current;
                                    // The BOOL mappings are validated against every widget with
                                    // the default validator group, and EmptyMultiValidation is
                                    // used when none is built.
                                    var validationFnc = validationManager.BuildMultiValidation<HmiGraphicStateMappings>(gadgets, EwMkGadgetProperties.BoolTpgStateMappingsProperty, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup") ?? EmptyMultiValidation;

                                    // Same flag pattern as the INT branch: false, then true, then
                                    // false.
                                    return new TpgStateMappingsDialog(
                                        lastStateMappings ?? new HmiGraphicStateMappings(),
                                        variableNumberRanges,
                                        enabledStateMappingTypes,
                                        dialogValue =>
                                        {
                                            // Each edit is reduced to its highest-priority
                                            // validation result.
                                            return validationFnc(dialogValue).PickHighestPriorityResult();
                                        }, false, !isVariableTypeBool, false);
                                },
                                (wrappedItem, rules, result) =>
                                {
                                    // The result is written through the inheritance helper for
                                    // BoolTpgStateMappingsProperty.
                                    SetPropertyValueWithInheritance(wrappedItem,
                                        EwMkGadgetProperties.BoolTpgStateMappingsProperty, result);
                                },
                                (wrappedItem, rules) =>
                                {
                                }, GT._("State mappings"))
                            , CreateResetPropertyDelegate(EwMkGadgetProperties.BoolTpgStateMappingsProperty))

                    };
                }

                // Real mappings for a typed graphic use a fixed REAL range.
                if (prop.Equals(EwMkGadgetProperties.RealTpgStateMappingsProperty))
                {
                    // The real-number typed-graphic mappings mirror the INT branch, with
                    // RealTpgStateMappingsProperty.
                    return new SimplePropertyGridRules<HmiGraphicStateMappings>()
                    {
                        Getter = EwMkGadgetProperties.RealTpgStateMappingsProperty.Get,
                        Setter = (obj, value) =>
                        {
                            // Direct edits of the REAL mappings go through the inheritance helper.
                            SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.RealTpgStateMappingsProperty, value);
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<HmiGraphicStateMappings>(
                            new OpenDialogPropertyViewWrapper<HmiGraphicStateMappings>(
                                new SimplePropertyView<HmiGraphicStateMappings>(target, prop),
                                (wrappedItem, rules) =>
                                {
                                    // Objects behind the grid item, used for the seed value and
                                    // validation.
                                    object[] targetObjects = SimplePropertyGrid.UnwrapTarget(wrappedItem);

                                    // This is the first non-null REAL mapping set, or null, in
                                    // which case a new empty set is passed to the dialog.
                                    HmiGraphicStateMappings lastStateMappings = targetObjects
                                        .Select(item => EwMkGadgetProperties.RealTpgStateMappingsProperty.Get(item))
                                        .Where(states => states != null).FirstOrDefault();

                                    // Stays false here, so the middle flag passed to the dialog is
                                    // true.
                                    bool isVariableTypeBool = false;
                                    // The range is fixed to the elementary REAL range and does not
                                    // depend on the bound variable.
                                    TypeExtensions.TryGetNumberRangeInfo(ElementaryType.Real, out TypeNumberRangeInfo numberRange);
                                    // The dialog receives the REAL range as its only range.
                                    TypeNumberRangeInfo[] variableNumberRanges = new[] { numberRange };

                                    /// get suported state mapping types
                                    StateMappingType[] enabledStateMappingTypes = new StateMappingType[] { StateMappingType.Value };

                                    // The template item output is not used.
                                    GadgetBase[] gadgets = ResolveGadgets(targetObjects, out _);

                                    // Read at dialog-open time.
                                    ValidationManager validationManager = ValidationManager.Current;
                                    // Validation is keyed to RealTpgStateMappingsProperty in the
                                    // default validator group, with EmptyMultiValidation as the
                                    // fallback.
                                    var validationFnc = validationManager.BuildMultiValidation<HmiGraphicStateMappings>(gadgets, EwMkGadgetProperties.RealTpgStateMappingsProperty, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup") ?? EmptyMultiValidation;

                                    // The same TpgStateMappingsDialog class serves all three typed
                                    // variants; only the seed value and the range change.
                                    return new TpgStateMappingsDialog(
                                        lastStateMappings ?? new HmiGraphicStateMappings(),
                                        variableNumberRanges,
                                        enabledStateMappingTypes,
                                        dialogValue =>
                                        {
                                            // Only the most severe result of each edit's
                                            // validation reaches the dialog.
                                            return validationFnc(dialogValue).PickHighestPriorityResult();
                                        }, false, !isVariableTypeBool, false);
                                },
                                (wrappedItem, rules, result) =>
                                {
                                    // The REAL mappings result is stored through the inheritance
                                    // helper.
                                    SetPropertyValueWithInheritance(wrappedItem,
                                        EwMkGadgetProperties.RealTpgStateMappingsProperty, result);
                                },
                                (wrappedItem, rules) =>
                                {
                                }, GT._("State mappings"))
                            , CreateResetPropertyDelegate(EwMkGadgetProperties.RealTpgStateMappingsProperty))

                    };
                }

                // Changing the button type triggers the sensitivity hooks above, which switch
                // which of text, icon or image is visible.
                if (prop.Equals(EwMkGadgetProperties.ButtonTypeProperty))
                {
                    // A plain enumerated editor. Its Name is the key that the text, icon and image
                    // rows list in their Sensitivity.
                    return new SimplePropertyGridRules<ButtonType>
                    {
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new EnumeratedPropertyViewWrapper<ButtonType>(
                                new SimplePropertyView<ButtonType>(target, prop)
                            )
                    };
                }

                // The pattern match both narrows prop to the ItemReference type and checks its
                // identity, so sourceProperty can be used as a typed property in the lambdas
                // below.
                if (prop is PropertyDefinitionBase<ItemReference> sourceProperty && prop.Equals(EwMkGadgetProperties.ImageSourceProperty))
                {
                    // The image source's Getter and Setter use the narrowed sourceProperty. The
                    // view stacks reset, clear-value, a singleton resource dialog and an editable
                    // view, from outermost to innermost.
                    return new SimplePropertyGridRules<ItemReference>
                    {
                        Getter = sourceProperty.Get,
                        Setter = (obj, value) =>
                        {
                            // Direct edits of the source are stored through the inheritance helper
                            // with the typed property.
                            SetPropertyValueWithInheritance(obj, sourceProperty, value);
                        },
                        Sensitivity = (wrappedItem, action) => SetSensitivity(wrappedItem, action, new string[] { EwMkGadgetProperties.ButtonTypeProperty.Name }),
                        VisibilityPredicate = wrappedItem => wrappedItem == null || !EwMkGadgetProperties.ButtonTypeProperty.IsDefinedFor(wrappedItem) || EwMkGadgetProperties.ButtonTypeProperty.Get(wrappedItem) == ButtonType.Image,
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<ItemReference>(
                                new ClearValuePropertyViewWrapper<ItemReference>(
                                    new SingletonOpenDialogPropertyViewWrapper<ItemReference, SelectHmiResourceResult>(
                                        new EditablePropertyViewWrapper<ItemReference>(new SimplePropertyView<ItemReference>(target, prop)),
                                        false,
                                        (wrappedItem, rules) =>
                                        {
                                            // The resource dialog is opened for this source
                                            // property, so it knows which kind of resource to
                                            // offer.
                                            return CreateSelectHmiResourceDialog(wrappedItem, sourceProperty);
                                        }, (wrappedItem, rules, result) =>
                                        {
                                            // If the result is null or empty, selectedItem is null
                                            // and the value passed on comes from GetRefSafe called
                                            // on that null item.
                                            Item selectedItem = result?.FirstOrDefault();
                                            ItemReference source = selectedItem.GetRefSafe();
                                            // The reference is stored through the inheritance
                                            // helper, like a direct grid edit, so template
                                            // overrides stay separate.
                                            SetPropertyValueWithInheritance(wrappedItem, sourceProperty,
                                                source);
                                        }, (wrappedItem, rules) => { }, GT._("Select Image"))
                                    , (ItemReference)null)
                            , CreateResetPropertyDelegate(sourceProperty))
                    };
                }
                //Indicator Graph
                if (prop.Equals(EwMkGadgetProperties.Data0_ValueVariableProperty))
                {
                    // The data set 0 value link has the same rule shape as the visibility link.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj =>
                        {
                            // Indicator-graph data links use the same pattern as the other
                            // variable links, here for data set 0's value.
                            var item = EwMkGadgetProperties.Data0_ValueVariableProperty.Get(obj);
                            // An unlinked data value shows as an empty string.
                            return item == null ? "" : item.ToString();
                        },
                        Setter = (obj, value) =>
                        {
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    new EditablePropertyViewWrapper<string>(
                                        new SimplePropertyView<string>(target, prop)), false, (wrappedItem, rules) =>
                                    {
                                        // The dialog is built for the data set 0 value link.
                                        return SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.Data0_ValueVariableProperty);
                                    }, (wrappedItem, rules, result) =>
                                    {
                                        // The dialog result is the only path that changes this
                                        // link; the Setter above ignores typed text.
                                        OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.Data0_ValueVariableProperty);
                                    }, (wrappedItem, rules) =>
                                    {
                                    }, GT._("Select Data 0 Value variable"), null, null, false,
                                    new WindowParameters { Width = 600, Height = 600, SizeToContent = SizeToContent.Manual, ResizeMode = ResizeMode.CanResizeWithGrip }), obj =>
                                    {
                                    })
                    };
                }

                // This is data set 0's minimum link, using the same pattern.
                if (prop.Equals(EwMkGadgetProperties.Data0_MinVariableProperty))
                {
                    // Data set 0's min link differs from the value link only in its definition and
                    // title.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj =>
                        {
                            // Reads the stored min link of data set 0.
                            var item = EwMkGadgetProperties.Data0_MinVariableProperty.Get(obj);
                            // A null link becomes an empty cell.
                            return item == null ? "" : item.ToString();
                        },
                        Setter = (obj, value) =>
                        {
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    new EditablePropertyViewWrapper<string>(
                                        new SimplePropertyView<string>(target, prop)), false, (wrappedItem, rules) =>
                                    {
                                        // The factory is told that the data set 0 min link is the
                                        // one being filled.
                                        return SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.Data0_MinVariableProperty);
                                    }, (wrappedItem, rules, result) =>
                                    {
                                        // The selection is stored on Data0_MinVariableProperty
                                        // through the shared handler.
                                        OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.Data0_MinVariableProperty);
                                    }, (wrappedItem, rules) =>
                                    {
                                    }, GT._("Select Data 0 Min variable"), null, null, false,
                                    new WindowParameters { Width = 600, Height = 600, SizeToContent = SizeToContent.Manual, ResizeMode = ResizeMode.CanResizeWithGrip }), obj =>
                                    {
                                    })
                    };
                }

                // This is data set 0's maximum link, using the same pattern.
                if (prop.Equals(EwMkGadgetProperties.Data0_MaxVariableProperty))
                {
                    // Data set 0's max link has the same shape as its min link.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj =>
                        {
                            // Reads the stored max link of data set 0.
                            var item = EwMkGadgetProperties.Data0_MaxVariableProperty.Get(obj);
                            // Null is shown as an empty string.
                            return item == null ? "" : item.ToString();
                        },
                        Setter = (obj, value) =>
                        {
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    new EditablePropertyViewWrapper<string>(
                                        new SimplePropertyView<string>(target, prop)), false, (wrappedItem, rules) =>
                                    {
                                        // Builds the dialog for the data set 0 max link.
                                        return SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.Data0_MaxVariableProperty);
                                    }, (wrappedItem, rules, result) =>
                                    {
                                        // The chosen variable is applied to
                                        // Data0_MaxVariableProperty.
                                        OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.Data0_MaxVariableProperty);
                                    }, (wrappedItem, rules) =>
                                    {
                                    }, GT._("Select Data 0 Max variable"), null, null, false,
                                    new WindowParameters { Width = 600, Height = 600, SizeToContent = SizeToContent.Manual, ResizeMode = ResizeMode.CanResizeWithGrip }), obj =>
                                    {
                                    })
                    };
                }

                // Data set 1 repeats the data set 0 links, starting here with its value variable.
                if (prop.Equals(EwMkGadgetProperties.Data1_ValueVariableProperty))
                {
                    // The data set 1 value link uses the same pattern as data set 0, with Data1
                    // definitions.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj =>
                        {
                            // Reads data set 1's value link.
                            var item = EwMkGadgetProperties.Data1_ValueVariableProperty.Get(obj);
                            // An unlinked value shows an empty cell.
                            return item == null ? "" : item.ToString();
                        },
                        Setter = (obj, value) =>
                        {
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    new EditablePropertyViewWrapper<string>(
                                        new SimplePropertyView<string>(target, prop)), false, (wrappedItem, rules) =>
                                    {
                                        // The dialog targets the data set 1 value link.
                                        return SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.Data1_ValueVariableProperty);
                                    }, (wrappedItem, rules, result) =>
                                    {
                                        // The selection is stored on Data1_ValueVariableProperty.
                                        OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.Data1_ValueVariableProperty);
                                    }, (wrappedItem, rules) =>
                                    {
                                    }, GT._("Select Data 1 Value variable"), null, null, false,
                                    new WindowParameters { Width = 600, Height = 600, SizeToContent = SizeToContent.Manual, ResizeMode = ResizeMode.CanResizeWithGrip }), obj =>
                                    {
                                    })
                    };
                }

                // This is data set 1's minimum link.
                if (prop.Equals(EwMkGadgetProperties.Data1_MinVariableProperty))
                {
                    // Data set 1's min link uses the same shape, with its own definition and
                    // title.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj =>
                        {
                            // Reads data set 1's min link.
                            var item = EwMkGadgetProperties.Data1_MinVariableProperty.Get(obj);
                            // Null becomes an empty string for display.
                            return item == null ? "" : item.ToString();
                        },
                        Setter = (obj, value) =>
                        {
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    new EditablePropertyViewWrapper<string>(
                                        new SimplePropertyView<string>(target, prop)), false, (wrappedItem, rules) =>
                                    {
                                        // The dialog targets the data set 1 min link.
                                        return SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.Data1_MinVariableProperty);
                                    }, (wrappedItem, rules, result) =>
                                    {
                                        // The selection is stored on Data1_MinVariableProperty
                                        // through the shared handler.
                                        OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.Data1_MinVariableProperty);
                                    }, (wrappedItem, rules) =>
                                    {
                                    }, GT._("Select Data 1 Min variable"), null, null, false,
                                    new WindowParameters { Width = 600, Height = 600, SizeToContent = SizeToContent.Manual, ResizeMode = ResizeMode.CanResizeWithGrip }), obj =>
                                    {
                                    })
                    };
                }

                // This is data set 1's maximum link.
                if (prop.Equals(EwMkGadgetProperties.Data1_MaxVariableProperty))
                {
                    // Data set 1's max link is the last of the indicator-graph links handled here.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj =>
                        {
                            // Reads data set 1's max link.
                            var item = EwMkGadgetProperties.Data1_MaxVariableProperty.Get(obj);
                            // An unlinked max shows as empty text.
                            return item == null ? "" : item.ToString();
                        },
                        Setter = (obj, value) =>
                        {
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View =
                            new ResetPropertyViewWrapper<string>(
                                new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    new EditablePropertyViewWrapper<string>(
                                        new SimplePropertyView<string>(target, prop)), false, (wrappedItem, rules) =>
                                    {
                                        // The dialog targets the data set 1 max link.
                                        return SelectHmiVariableDialogFactory(wrappedItem, EwMkGadgetProperties.Data1_MaxVariableProperty);
                                    }, (wrappedItem, rules, result) =>
                                    {
                                        // The chosen variable is written to
                                        // Data1_MaxVariableProperty.
                                        OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGadgetProperties.Data1_MaxVariableProperty);
                                    }, (wrappedItem, rules) =>
                                    {
                                    }, GT._("Select Data 1 Max variable"), null, null, false,
                                    new WindowParameters { Width = 600, Height = 600, SizeToContent = SizeToContent.Manual, ResizeMode = ResizeMode.CanResizeWithGrip }), obj =>
                                    {
                                    })
                    };
                }

                // All colour properties share one editor: a palette picker built from the current
                // composed palette, plus a reset. Adding a new colour property here is enough to
                // give it the same editor.
                if (prop.Equals(EwMkGadgetProperties.ColorProperty) || prop.Equals(EwMkGadgetProperties.BackgroundColorProperty) || prop.Equals(EwMkGadgetProperties.GraphColorProperty) || prop.Equals(EwMkGadgetProperties.TextColorProperty) || prop.Equals(EwMkGadgetProperties.Data0_ColorProperty) || prop.Equals(EwMkGadgetProperties.Data1_ColorProperty))
                {
                    // A new rule object is built for each call. The reset delegate is made from
                    // prop itself, so each colour property resets its own value. There is no
                    // Getter or Setter, unlike the mapping branches.
                    return new SimplePropertyGridRules<Color>
                    {
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<Color>(
                                new ColorPalettePropertyViewWrapper(
                                    new SimplePropertyView<Color>(target, prop),
                                    ColorPaletteManager.Current.ComposedPalette),
                                CreateResetPropertyDelegate(prop))
                    };
                }
                
                // Gauge segments are edited as a whole list in a dialog. When several widgets are
                // selected, the dialog opens on the first non-null list, which may be null if none
                // has one.
                if (prop.Equals(EwMkGadgetProperties.GaugeSegmentsProperty))
                {
                    // The gauge segments are a whole list, with the property's Get as Getter, the
                    // inheritance helper as Setter, and a reset around a dialog.
                    return new SimplePropertyGridRules<IEnumerable<GaugeSegment>>()
                    {
                        Getter = EwMkGadgetProperties.GaugeSegmentsProperty.Get,
                        Setter = (obj, value) =>
                        {
                            // Direct edits of the list go through the inheritance helper.
                            SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.GaugeSegmentsProperty, value);
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<IEnumerable<GaugeSegment>>(
                            new OpenDialogPropertyViewWrapper<IEnumerable<GaugeSegment>>(
                                new SimplePropertyView<IEnumerable<GaugeSegment>>(target, prop),
                                (wrappedItem, rules) =>
                                {
                                    // The selection behind the grid item, used only to find the
                                    // list to open.
                                    object[] targetObjects = SimplePropertyGrid.UnwrapTarget(wrappedItem);

                                    // This is the first non-null segment list in selection order.
                                    IEnumerable<GaugeSegment> gaugeSegments = targetObjects
                                        .Select(item => EwMkGadgetProperties.GaugeSegmentsProperty.Get(item))
                                        .Where(gaugeSegments => gaugeSegments != null).FirstOrDefault();

                                    // The template item is looked up from the wrapped item here,
                                    // not through ResolveGadgets, because no validation is built
                                    // for these lists.
                                    Item hmiTemplateItem = GetHmiTemplateItem(wrappedItem);

                                    // The dialog gets the list as found, with no fallback to a new
                                    // empty list as the mapping dialogs have, plus the template
                                    // item.
                                    return new GaugeSegmentsDialog(gaugeSegments, hmiTemplateItem);
                                },
                                (wrappedItem, rules, result) =>
                                {
                                    // The edited list is stored through the inheritance helper.
                                    SetPropertyValueWithInheritance(wrappedItem,
                                        EwMkGadgetProperties.GaugeSegmentsProperty, result);
                                },
                                (wrappedItem, rules) =>
                                {
                                }, GT._("Gauge Segments"))
                            , CreateResetPropertyDelegate(EwMkGadgetProperties.GaugeSegmentsProperty))

                    };
                }

                // The under-limit and over-limit properties share BarGraphLimitsDialog. Only the
                // property and the title tell them apart.
                if (prop.Equals(EwMkGadgetProperties.BarGraphUnderLimitsProperty))
                {
                    // The under-limit list has the same rule shape as the gauge segments, with
                    // BarGraphLimit values.
                    return new SimplePropertyGridRules<IEnumerable<BarGraphLimit>>
                    {
                        Getter = EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get,
                        Setter = (obj, value) =>
                        {
                            // Direct edits of the under-limit list take the inheritance path.
                            SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.BarGraphUnderLimitsProperty, value);
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<IEnumerable<BarGraphLimit>>(
                            new OpenDialogPropertyViewWrapper<IEnumerable<BarGraphLimit>>(
                                new SimplePropertyView<IEnumerable<BarGraphLimit>>(target, prop),
                                (wrappedItem, rules) =>
                                {
                                    // The objects behind the grid item, read again each time the
                                    // dialog opens.
                                    object[] targetObjects = SimplePropertyGrid.UnwrapTarget(wrappedItem);

                                    // The dialog opens on the first non-null list of the
                                    // selection; if there is none, it receives null.
                                    IEnumerable<BarGraphLimit> barGraphLimits = targetObjects
                                        .Select(item => EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get(item))
                                        .Where(barGraphLimits => barGraphLimits != null).FirstOrDefault();

                                    // The template item comes from the wrapped item, as for the
                                    // gauge segments.
                                    Item hmiTemplateItem = GetHmiTemplateItem(wrappedItem);

                                    // BarGraphLimitsDialog receives the list, which may be null,
                                    // and the template item.
                                    return new BarGraphLimitsDialog(barGraphLimits, hmiTemplateItem);
                                },
                                (wrappedItem, rules, result) =>
                                {
                                    // The accepted under-limit list is stored through the
                                    // inheritance helper.
                                    SetPropertyValueWithInheritance(wrappedItem,
                                        EwMkGadgetProperties.BarGraphUnderLimitsProperty, result);
                                },
                                (wrappedItem, rules) =>
                                {
                                }, GT._("Bar Graph Under Limits"))
                            , CreateResetPropertyDelegate(EwMkGadgetProperties.BarGraphUnderLimitsProperty))

                    };
                }
                // This branch mirrors the under-limit branch for the over-limit list.
                if (prop.Equals(EwMkGadgetProperties.BarGraphOverLimitsProperty))
                {
                    // The over-limit rules differ from the under-limit ones only in the property
                    // and the dialog title.
                    return new SimplePropertyGridRules<IEnumerable<BarGraphLimit>>
                    {
                        Getter = EwMkGadgetProperties.BarGraphOverLimitsProperty.Get,
                        Setter = (obj, value) =>
                        {
                            // Direct edits of the over-limit list go through the inheritance
                            // helper.
                            SetPropertyValueWithInheritance(obj, EwMkGadgetProperties.BarGraphOverLimitsProperty, value);
                        },
                        WriteabilityPredicate = CommonWriteabilityPredicate,
                        View = new ResetPropertyViewWrapper<IEnumerable<BarGraphLimit>>(
                            new OpenDialogPropertyViewWrapper<IEnumerable<BarGraphLimit>>(
                                new SimplePropertyView<IEnumerable<BarGraphLimit>>(target, prop),
                                (wrappedItem, rules) =>
                                {
                                    // Selection objects for the over-limit list.
                                    object[] targetObjects = SimplePropertyGrid.UnwrapTarget(wrappedItem);

                                    // This is the first non-null over-limit list, or null.
                                    IEnumerable<BarGraphLimit> barGraphLimits = targetObjects
                                        .Select(item => EwMkGadgetProperties.BarGraphOverLimitsProperty.Get(item))
                                        .Where(barGraphLimits => barGraphLimits != null).FirstOrDefault();

                                    // The same template lookup as the under-limit branch.
                                    Item hmiTemplateItem = GetHmiTemplateItem(wrappedItem);

                                    // The dialog class is shared with the under-limit list.
                                    return new BarGraphLimitsDialog(barGraphLimits, hmiTemplateItem);
                                },
                                (wrappedItem, rules, result) =>
                                {
                                    // The accepted over-limit list is stored on
                                    // BarGraphOverLimitsProperty.
                                    SetPropertyValueWithInheritance(wrappedItem,
                                        EwMkGadgetProperties.BarGraphOverLimitsProperty, result);
                                },
                                (wrappedItem, rules) =>
                                {
                                }, GT._("Bar Graph Over Limits"))
                            , CreateResetPropertyDelegate(EwMkGadgetProperties.BarGraphOverLimitsProperty))

                    };
                }
                // The page link is stored as a page id, but the grid offers page objects. The
                // Getter and Setter translate between the two using the template's pages.
                if (prop.Equals(EwMkGadgetProperties.PageIdProperty))
                {
                    // The options are the pages that PageRules reports for each target, and the
                    // reset is built from PageIdProperty's delegate rather than from prop.
                    var page = new SimplePropertyGridRules<GraphicEditorPageBase>()
                    {
                        OptionGenerator = o =>
                        {
                            // The pages of the gadget's template that a link can open (PropertyGridRules.PageAndStateMappingsRules's PageRules)
                            return new PageRules<GraphicEditorPageBase>().GetSourceValues(o);
                        },
                        Setter = (x, value) =>
                        {
                            // Non-widget targets are ignored, so no id is ever written to them.
                            if (!(x is GadgetBase g))
                            {
                                return;
                            }

                            // Selecting no page stores a null id.
                            EwMkGadgetProperties.PageIdProperty.Set(g, value?.Id);
                        },
                        Getter = x =>
                        {
                            // A non-widget target shows no page.
                            if (!(x is GadgetBase g))
                            {
                                return null;
                            }

                            // A stored id with no matching visible page, or a null id, shows as no
                            // selection.
                            Guid? id = EwMkGadgetProperties.PageIdProperty.Get(g);
                            // A fresh PageRules lists the widget's pages on every read. The ?.
                            // gives null when GetSourceValues returns null, so the cell then shows
                            // no selection.
                            return new PageRules<GraphicEditorPageBase>().GetSourceValues(g)?.FirstOrDefault(p => p.Id == id);
                        },
                        OptionGeneratorResultsOperation = ApplicationModel.View.SimplePropertyGrid.OptionGeneratorResultsOperation.Intersect,
                        View = new ResetPropertyViewWrapper<GraphicEditorPageBase>(
                            new EnumeratedPropertyViewWrapper<GraphicEditorPageBase>(
                                new SimplePropertyView<GraphicEditorPageBase>(target, prop) ),
                            this.CreateResetPropertyDelegate(
                                EwMkGadgetProperties.PageIdProperty ))
                    };
                    // Unlike the other branches, this one builds the rules into a local variable
                    // before returning them.
                    return page;
                }

                
                // Null tells the caller that this generator has no rule for the property.
                return null;
            }
        }

    }
}
