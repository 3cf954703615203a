/*
 * Builds the property-grid rules for one gadget property. A fixed chain of checks tests the
 * property against GadgetProperties in order, and the first match returns, choosing the setter,
 * getter, options, validation, predicates and dialog. Rules assembles a rules object around a view
 * that can be reset. WithDialog swaps that view for one that also opens a dialog and routes its
 * result or cancel to handlers. The states dialog factory gathers the selected gadgets, their
 * current or default mapping, validation and a formatter into the dialog it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;

using StType = RALROVO.SharkPLC.Compiler.STLib.Type;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    static partial class PropertyGridRulesHmiGraphicEditor
    {
        private partial class GadgetRulesGenerator
        {
            /// <summary>
            /// The gadget properties' rules, put together from the generator's own pieces (each property's
            /// setter, options, predicates, sensitivity and dialog): every value goes through the setter that marks it
            /// as set on the gadget, a property resets to the gadget manager's default, a mirror is read-only, position
            /// and size follow group membership and auto size, the link-action properties show with their action, the
            /// popup size and value limits with their variable's type. A property without pieces gets no rules (its
            /// metadata's default view).
            /// </summary>
            private SimplePropertyGridRules GenerateRulesForImpl<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // common
                if (prop.Equals(GadgetProperties.NameProperty))
                    return Rules<string, T>(prop, target, OnNamePropertyChanged);
                if (prop.Equals(GadgetProperties.TooltipProperty))
                    return Rules<string, T>(prop, target, OnTooltipPropertyChanged);
                // Width and height get a reset delegate built with AdjustWidth or AdjustHeight,
                // instead of the reset that Rules builds from the property alone. Their
                // writeability and sensitivity come from the size predicates rather than the
                // common one.
                if (prop.Equals(GadgetProperties.WidthProperty))
                    return Rules<int, T>(prop, target, OnWidthPropertyChanged, writeability: SizePropertyWriteabilityPredicate,
                        sensitivity: SizePropertySensitivity, reset: CreateResetPropertyDelegate(GadgetProperties.WidthProperty, AdjustWidth));
                if (prop.Equals(GadgetProperties.HeightProperty))
                    return Rules<int, T>(prop, target, OnHeightPropertyChanged, writeability: SizePropertyWriteabilityPredicate,
                        sensitivity: SizePropertySensitivity, reset: CreateResetPropertyDelegate(GadgetProperties.HeightProperty, AdjustHeight));
                // Left and Top share the same writeability predicate and sensitivity source as
                // each other.
                if (prop.Equals(GadgetProperties.LeftProperty))
                    return Rules<int, T>(prop, target, OnLeftPropertyChanged, writeability: PositioningPropertyWriteabilityPredicate, sensitivity: PositioningPropertySensitivity);
                if (prop.Equals(GadgetProperties.TopProperty))
                    return Rules<int, T>(prop, target, OnTopPropertyChanged, writeability: PositioningPropertyWriteabilityPredicate, sensitivity: PositioningPropertySensitivity);
                if (prop.Equals(GadgetProperties.BorderThicknessProperty))
                    return Rules<int, T>(prop, target, OnBorderThicknessPropertyChanged);
                if (prop.Equals(GadgetProperties.CornerRadiusProperty))
                    return Rules<int, T>(prop, target, OnCornerRadiusPropertyChanged);
                if (prop.Equals(GadgetProperties.FormatProperty))
                    return Rules<string, T>(prop, target, OnFormatPropertyChanged);
                if (prop.Equals(GadgetProperties.UnitProperty))
                    return Rules<string, T>(prop, target, OnUnitPropertyChanged);
                if (prop.Equals(GadgetProperties.TextProperty))
                    return Rules<string, T>(prop, target, OnTextPropertyChanged);
                // The time zone, like the font family below, is picked from an option list
                // supplied by a generator method.
                if (prop.Equals(GadgetProperties.TimeZoneProperty))
                    return Rules<string, T>(prop, target, OnTimeZonedPropertyChanged, options: GetTimeZoneOptions);
                if (prop.Equals(GadgetProperties.ConfirmAlarmAcknowledgeProperty))
                    return Rules<string, T>(prop, target, OnConfirmAlarmAcknowledgePropertyChanged);
                if (prop.Equals(GadgetProperties.ConfirmAlarmResetProperty))
                    return Rules<string, T>(prop, target, OnConfirmAlarmResetPropertyChanged);
                if (prop.Equals(GadgetProperties.FontFamilyProperty))
                    return Rules<string, T>(prop, target, OnFontFamilyPropertyChanged, options: GetFontFamilyNames);
                if (prop.Equals(GadgetProperties.FontSizeProperty))
                    return Rules<int, T>(prop, target, OnFontSizePropertyChanged);
                if (prop.Equals(GadgetProperties.SeparatorThicknessProperty))
                    return Rules<int, T>(prop, target, OnSeparatorThicknessPropertyChanged);
                if (prop.Equals(GadgetProperties.TrackThicknessProperty))
                    return Rules<int, T>(prop, target, OnTrackThicknessPropertyChanged);
                if (prop.Equals(GadgetProperties.InteractiveValueProperty))
                    return Rules<bool, T>(prop, target, OnInteractiveValuePropertyChanged);
                if (prop.Equals(GadgetProperties.ShowTicksProperty))
                    return Rules<bool, T>(prop, target, OnShowTicksChanged);
                if (prop.Equals(GadgetProperties.SnapToTicksProperty))
                    return Rules<bool, T>(prop, target, OnSnapToTicksChanged);
                if (prop.Equals(GadgetProperties.FlowProperty))
                    return Rules<Flow, T>(prop, target, OnFlowPropertyChanged);
                if (prop.Equals(GadgetProperties.SourceMirrorProperty))
                    return Rules<ImageMirror, T>(prop, target, OnSourceMirrorChanged);
                if (prop.Equals(GadgetProperties.SourceRotationProperty))
                    return Rules<ImageRotation, T>(prop, target, SetRotation);
                // Popup width and height are shown only while PopupRulesPredicate holds, and they
                // take their sensitivity from VariableSensitivitySource, the same source the value
                // limits use.
                if (prop.Equals(GadgetProperties.PopupWidthProperty))
                    return Rules<int, T>(prop, target, OnPopupWidthChanged, visibility: PopupRulesPredicate, sensitivity: VariableSensitivitySource);
                if (prop.Equals(GadgetProperties.PopupHeightProperty))
                    return Rules<int, T>(prop, target, OnPopupHeightChanged, visibility: PopupRulesPredicate, sensitivity: VariableSensitivitySource);
                // Whether the target device's clock is used has its own visibility predicate and
                // sensitivity source.
                if (prop.Equals(GadgetProperties.UseTargetDeviceRTCProperty))
                    return Rules<bool, T>(prop, target, OnUseTargetDeviceRTCChanged, visibility: UseTargetDeviceRTCPredicate, sensitivity: UseDeviceRTCSensitivitySource);

                // alignments
                if (prop.Equals(GadgetProperties.ImageHorizontalAlignmentProperty))
                    return Rules<HorizontalAlignment, T>(prop, target, OnImageHorizontalAlignmentPropertyChanged, options: GetImageHorizontalAlignmentValue);
                if (prop.Equals(GadgetProperties.ImageVerticalAlignmentProperty))
                    return Rules<VerticalAlignment, T>(prop, target, OnImageVerticalAlignmentPropertyChanged, options: GetImageVerticalAlignmentValue);
                // Content alignment is a separate property from the image alignment above, and
                // each has its own option list.
                if (prop.Equals(GadgetProperties.HorizontalAlignmentProperty))
                    return Rules<HorizontalAlignment, T>(prop, target, OnHorizontalAlignmentPropertyChanged, options: GetHorizontalAlignmentValue);
                if (prop.Equals(GadgetProperties.VerticalAlignmentProperty))
                    return Rules<VerticalAlignment, T>(prop, target, OnVerticalAlignmentPropertyChanged, options: GetVerticalAlignmentValue);

                // the shared kinds: colours, stretch modes, flags, images
                if (prop is PropertyDefinitionBase<Color> colorProp)
                    return Rules<Color, T>(prop, target, (obj, value) => OnColorPropertyChanged<T>(obj, value, colorProp));
                // The colour check above and this stretch check match by value type rather than by
                // identity, so any property of these types not caught earlier lands here. The
                // captured property lets one handler serve them all.
                if (prop is PropertyDefinitionBase<GadgetImageStretch> stretchProp)
                    return Rules<GadgetImageStretch, T>(prop, target, (obj, value) => OnStretchPropertyChanged<T>(obj, value, stretchProp), options: GetStretchModes);
                if (prop.Equals(GadgetProperties.BoldTextProperty) || prop.Equals(GadgetProperties.ItalicTextProperty)
                    || prop.Equals(GadgetProperties.ShowGadgetBorderProperty) || prop.Equals(GadgetProperties.AutomatedSpacesProperty)
                    || prop.Equals(GadgetProperties.ValueVisibleProperty) || prop.Equals(GadgetProperties.ReversedProperty)
                    || prop.Equals(GadgetProperties.AnimatedOverStaticProperty) || prop.Equals(GadgetProperties.AnalogMeterModeProperty))
                    return Rules<bool, T>(prop, target, (obj, value) => OnMirrorPropertyChanged<T>(obj, value, (PropertyDefinitionBase<bool>)(object)prop));
                if (prop.Equals(GadgetProperties.SourceProperty) || prop.Equals(GadgetProperties.DecreaseButtonSourceProperty)
                    || prop.Equals(GadgetProperties.IncreaseButtonSourceProperty) || prop.Equals(GadgetProperties.StaticImageSourceProperty)
                    || prop.Equals(GadgetProperties.AnimatedImageSourceProperty))
                {
                    // This cast runs at once, so a property that is not an ItemReference property
                    // fails while the rules are built. The image can be picked from GetSourceRefs
                    // or in the image dialog, and cancelling that dialog runs UpdateTypedSource.
                    var sourceProp = (PropertyDefinitionBase<ItemReference>)(object)prop;
                    return WithDialog(Rules<ItemReference, T>(prop, target, (obj, value) => SourceSetter(obj, value, sourceProp), options: GetSourceRefs),
                        target, prop, (obj, rules) => SourceDialogFactory(obj, rules, sourceProp),
                        (obj, rules, result) => OnSourceDialogResult(obj, rules, result, sourceProp), UpdateTypedSource, GT._("Select image"));
                }

                // values, given as text (a linked integer or bool variable takes whole values); shown for a variable
                // that isn't a bool
                if (prop.Equals(GadgetProperties.MinValueProperty) || prop.Equals(GadgetProperties.MaxValueProperty) || prop.Equals(GadgetProperties.StepValueProperty))
                    return Rules<string, T>(prop, target, (obj, value) => ValueSetter(obj, value, prop), getter: obj => ValueGetter(obj, prop),
                        validation: (obj, value) => ValueValidation(obj, value, prop), visibility: NonBoolVariablePredicate, sensitivity: VariableSensitivitySource);

                // variables: the link's text, set through the variable dialog
                if (prop.Equals(GadgetProperties.VariableProperty))
                    return WithDialog(Rules<string, T>(prop, target, VariableSetter, getter: VariableGetter),
                        target, prop, VariableDialogFactory, OnVariableDialogResult, UpdateTypedVariable, GT._("Select variable"));
                // Like VariableProperty above, the alarm status, reset and acknowledge variables
                // are each edited as text through their own getter and setter. A dialog offers a
                // second way in, and cancelling it runs the matching Update handler.
                if (prop.Equals(GadgetProperties.AlarmStatusVariableProperty))
                    return WithDialog(Rules<string, T>(prop, target, AlarmVariableSetter, getter: AlarmVariableGetter),
                        target, prop, AlarmVariableDialogFactory, OnAlarmVariableDialogResult, UpdateTypedAlarmVariable, GT._("Select alarm status variable"));
                if (prop.Equals(GadgetProperties.ResetVariableProperty))
                    return WithDialog(Rules<string, T>(prop, target, ResetVariableSetter, getter: ResetVariableGetter),
                        target, prop, ResetVariableDialogFactory, OnResetVariableDialogResult, UpdateTypedResetVariable, GT._("Select reset variable"));
                if (prop.Equals(GadgetProperties.AcknowledgeVariableProperty))
                    return WithDialog(Rules<string, T>(prop, target, AcknowledgeVariableSetter, getter: AcknowledgeVariableGetter),
                        target, prop, AcknowledgeVariableDialogFactory, OnAcknowledgeVariableDialogResult, UpdateTypedAcknowledgeVariable, GT._("Select acknowledge variable"));

                // link action: a page of the template or a URL, each shown with its action
                if (prop.Equals(GadgetProperties.LinkActionTypeProperty))
                    return Rules<LinkActionType, T>(prop, target, OnLinkActionTypePropertyChanged, options: GetLinkActionOptions);
                // The page link is chosen from GetPages and checked by PageLinkValidation. The
                // page, the URL and the URL target each have their own visibility predicate and
                // sensitivity source.
                if (prop.Equals(GadgetProperties.PageIdProperty))
                    return Rules<PageReference, T>(prop, target, PageLinkSetter, getter: PageLinkGetter, options: GetPages, validation: PageLinkValidation,
                        visibility: PageLinkPredicate, sensitivity: PageLinkSensitivitySource);
                if (prop.Equals(GadgetProperties.UrlProperty))
                    return Rules<string, T>(prop, target, UrlLinkSetter, visibility: UrlLinkPredicate, sensitivity: UrlLinkSensitivitySource);
                if (prop.Equals(GadgetProperties.UrlTargetProperty))
                    return Rules<OpenUrlTarget, T>(prop, target, UrlTargetSetter, options: GetUrlTargets, visibility: UrlTargetPredicate, sensitivity: UrlTargetSensitivitySource);

                // state mappings, edited in the states dialog
                if (prop.Equals(GadgetProperties.StatesMappingProperty))
                    return WithDialog(Rules<HmiGraphicStateMappings, T>(prop, target, OnStatesMappingPropertyChanged, getter: GetStateMappings),
                        target, prop, StatesMappingDialogFactory, OnStatesMappingDialogResult, UpdateStatesMapping, GT._("States"));
                // Each kind of state mapping opens its own dialog, and the IntTpg and BoolTpg
                // variants use their own mapping types.
                if (prop.Equals(GadgetProperties.AlarmStatesMappingProperty))
                    return WithDialog(Rules<HmiGraphicStateMappings, T>(prop, target, OnAlarmStatesMappingPropertyChanged, getter: GetAlarmStateMappings),
                        target, prop, AlarmStatesMappingDialogFactory, OnAlarmStatesMappingDialogResult, UpdateAlarmStatesMapping, GT._("Alarm states"));
                if (prop.Equals(GadgetProperties.IntTpgStatesMappingProperty))
                    return WithDialog(Rules<HmiGraphicIntTPGStateMappings, T>(prop, target, OnIntTpgStatesMappingPropertyChanged, getter: GetIntTpgStateMappings),
                        target, prop, IntTpgStatesMappingDialogFactory, OnIntTpgStatesMappingDialogResult, UpdateIntTpgStatesMapping, GT._("States"));
                if (prop.Equals(GadgetProperties.BoolTpgStatesMappingProperty))
                    return WithDialog(Rules<HmiGraphicBoolTPGStateMappings, T>(prop, target, OnBoolTpgStatesMappingPropertyChanged, getter: GetBoolTpgStateMappings),
                        target, prop, BoolTpgStatesMappingDialogFactory, OnBoolTpgStatesMappingDialogResult, UpdateBoolTpgStatesMapping, GT._("States"));

                // style, template, chart, orientation
                if (prop.Equals(GadgetProperties.GadgetStylesProperty))
                    return Rules<ItemView, T>(prop, target, StyleSetter, getter: StyleGetter, options: GetStyles);
                // Styles are edited as ItemView and templates as TemplateLinkView, so their
                // getters and setters translate between these views and the stored values;
                // template links are also validated.
                if (prop.Equals(GadgetProperties.TemplateProperty))
                    return Rules<TemplateLinkView, T>(prop, target, TemplateLinkSetter, getter: TemplateLinkGetter, options: GetTemplates, validation: TemplateLinkValidation);
                if (prop.Equals(GadgetProperties.ChartTypeProperty))
                    return Rules<ChartTypes, T>(prop, target, OnChartTypeChanged, options: GetChartTypes);
                // Sample rate and duration are edited as TimeSpanValue through their own getters.
                if (prop.Equals(GadgetProperties.SampleRateProperty))
                    return Rules<TimeSpanValue, T>(prop, target, OnSampleRateChanged, getter: GetSampleRate);
                if (prop.Equals(GadgetProperties.DurationProperty))
                    return Rules<TimeSpanValue, T>(prop, target, OnDurationChanged, getter: GetDuration);
                if (prop.Equals(GadgetProperties.ChartLegendProperty))
                    return Rules<ChartLegendSettings, T>(prop, target, OnChartLegendPropertyChanged, options: GetChartLegendOptions);
                // The chart mappings object is edited as a whole in the chart mapping dialog, and
                // cancelling it calls UpdateChartMapping.
                if (prop.Equals(GadgetProperties.ChartMappingsProperty))
                    return WithDialog(Rules<ChartMappings, T>(prop, target, OnChartMappingPropertyChanged, getter: GetChartMapping),
                        target, prop, ChartMappingDialogFactory, OnChartMappingDialogResult, UpdateChartMapping, GT._("Chart mappings"));
                if (prop.Equals(GadgetProperties.OrientationProperty))
                    return Rules<GadgetOrientation, T>(prop, target, OnOrientationPropertyChanged, getter: OnOrientationPropertyRequested,
                        options: OnOrientationPropertyEnumeration, validation: OnOrientationPropertyValidating);

                return null;
            }

            /// <summary>
            /// One property's rules shown in the type <typeparamref name="TValue"/>, writable unless the target is a
            /// mirror (or as given), reset to the property's default (or as given).
            /// </summary>
            private SimplePropertyGridRules<TValue> Rules<TValue, T>(PropertyDefinitionBase<T> prop, object target, Action<object, TValue> setter,
                Func<object, TValue> getter = null, Func<object, IEnumerable<TValue>> options = null, Func<object, TValue, Exception> validation = null,
                Func<object, bool> writeability = null, Func<object, bool> visibility = null, Func<object, Action, IDisposable> sensitivity = null,
                Action<object> reset = null)
            {
                // TValue is the type the grid edits, and it can differ from the property's own T;
                // such cases supply a getter, as VariableProperty does with VariableGetter. A
                // writeability argument replaces CommonWriteabilityPredicate entirely, so the
                // common check does not apply to the size and positioning properties.
                return new SimplePropertyGridRules<TValue>
                {
                    Getter = getter,
                    Setter = setter,
                    OptionGenerator = options,
                    Validation = validation,
                    WriteabilityPredicate = writeability ?? CommonWriteabilityPredicate,
                    VisibilityPredicate = visibility,
                    Sensitivity = sensitivity,
                    View = new ResetPropertyViewWrapper<TValue>(new SimplePropertyView<TValue>(target, prop), reset ?? CreateResetPropertyDelegate(prop)),
                };
            }

            /// <summary>
            /// The rules' value is (also) chosen in a dialog: its result goes to the given handler, a cancel to the other;
            /// the property resets to its default.
            /// </summary>
            private SimplePropertyGridRules<TValue> WithDialog<TValue, TResult, T>(SimplePropertyGridRules<TValue> rules, object target, PropertyDefinitionBase<T> prop,
                Func<object, SimplePropertyGridRules<TValue>, IDialogLogic<TResult>> dialogFactory, Action<object, SimplePropertyGridRules<TValue>, TResult> onResult,
                Action<object, SimplePropertyGridRules<TValue>> onCancel, string title)
            {
                // The view built by Rules is thrown away, including any reset that was passed to
                // it. The new reset wrapper always uses CreateResetPropertyDelegate(prop), and the
                // dialog wrapper sits between it and the simple view, so reset still works while
                // the dialog can be opened.
                rules.View = new ResetPropertyViewWrapper<TValue>(
                    new OpenDialogPropertyViewWrapper<TValue, TResult>(new SimplePropertyView<TValue>(target, prop), false, dialogFactory, onResult, onCancel, title),
                    CreateResetPropertyDelegate(prop));
                // The same rules object is changed and returned, so the caller's rules and the
                // result are one instance.
                return rules;
            }

            /// <summary>
            /// The digital states dialog, as the alarm states': the gadgets' mappings, else the gadget manager's default
            /// for the first gadget; a button set's new state takes the buttons' background, another gadget's the default
            /// mapping's foreground.
            /// </summary>
            private IDialogLogic<HmiGraphicStateMappings> StatesMappingDialogFactory(object x, SimplePropertyGridRules<HmiGraphicStateMappings> rules)
            {
                // With several gadgets selected, the target unwraps into all of them. The dialog
                // starts from the first non-null mapping found, so differing mappings on later
                // gadgets are not shown.
                object[] unwrappedTargets = SimplePropertyGrid.UnwrapTarget(x);
                HmiGraphicStateMappings mappings = unwrappedTargets.Select(ut => GadgetProperties.StatesMappingProperty.Get(ut)).FirstOrDefault(val => val != null);

                // The Int type's number range is passed as the dialog's only range info.
                TypeNumberRangeInfo rangeInfo;
                ((StType)ElementaryType.Int).TryGetNumberRangeInfo(out rangeInfo);

                Item resourcesFolder;
                // ResolveGadgets also yields the resources folder that the dialog uses for images.
                GadgetBase[] gadgets = ResolveGadgets(unwrappedTargets, out resourcesFolder);
                GadgetBase firstGadget = gadgets.FirstOrDefault();

                // Validation covers all resolved gadgets with the default validator group. When
                // BuildMultiValidation returns null, EmptyMultiValidation stands in, so the
                // dialog's check can always be called.
                Func<HmiGraphicStateMappings, IEnumerable<ValidationResult>> validation =
                    ValidationManager.Current.BuildMultiValidation<HmiGraphicStateMappings>(gadgets, GadgetProperties.StatesMappingProperty, new[] { DefaultValidatorGroup })
                    ?? EmptyMultiValidation<HmiGraphicStateMappings>;

                // The gadget manager's default is used only when no selected gadget has a mapping,
                // and it is taken for the first gadget alone.
                if (mappings == null && firstGadget != null)
                    mappings = HmiGadgetManager.Current.GetDefaultValueForProperty(GadgetProperties.StatesMappingProperty, firstGadget, false);

                // The formatter is chosen from the first gadget only, so a mixed selection follows
                // whichever gadget comes first.
                Action<HmiGraphicStateMapping> formatter = firstGadget != null && PredicateGadgetForButtons(firstGadget)
                    ? FormatDigitalDefaultButtonMapping
                    : CreateMappingFormatter(unwrappedTargets, GadgetProperties.StatesMappingProperty);

                // The dialog allows single values and ranges, and each edit is checked by the
                // multi-validation and reduced to its highest-priority result. The image lookup
                // reads mappings after any default was put in, returning the ImageSource of the
                // first mapping whose Value equals the state, or null when there is none.
                return new RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.HmiGraphicStateMappingsDialog<HmiGraphicStateMappings>(
                    mappings, new[] { rangeInfo }, new[] { StateMappingType.Value, StateMappingType.Range },
                    dialogValue => validation(dialogValue).PickHighestPriorityResult(),
                    true, false, resourcesFolder, firstGadget,
                    state => mappings?.FirstOrDefault(m => m.Value == state)?.ImageSource,
                    formatter);
            }
        }
    }
}
