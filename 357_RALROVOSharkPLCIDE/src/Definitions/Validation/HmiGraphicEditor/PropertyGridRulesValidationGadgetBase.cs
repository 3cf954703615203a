/*
 * Checks the values a user sets on HMI graphic-editor gadgets and returns OK, a warning, an error
 * or Ignored for each one. Each static ValidatorImplementation field pairs a gadget property
 * definition with a check delegate. MEF exports each field as a PropertyValueValidatorBase, and
 * its metadata names GadgetBase, a gadget kind string (null where the check covers every kind) and
 * a group key. Geometry and format checks read sibling properties of the same gadget.
 * Linked-variable checks share per-kind type predicates, and each predicate feeds both an
 * offset-data validator and a link-dialog filter. IsCorrectCheck and TryGetArray are small helpers
 * that many of the checks call.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using Gadgets = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor;

public static partial class PropertyGridRulesValidationGadgetBase {
    /// <summary>
    /// Group key in the metadata of every validator here that checks the resolved offset data of a
    /// LinkedVariable. The link-dialog filters use a different key, so one type predicate can be
    /// registered under both groups without the two kinds of check being mixed.
    /// </summary>
    public const string OffsetDataValidatorKey =
        "RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor.OffsetDataTarget";

    /// <summary>
    /// A single shared error result for an invalid variable type. It is built once with the
    /// translated message, and any code in the class can return this instance instead of creating a
    /// new result.
    /// </summary>
    internal static ValidationResult m_InvalidVariableTypeError { get; } =
        ValidationResult.CreateError(GT.@_("Invalid variable type"));

    #region GadgetBase common

    /// <summary>
    /// Registered for both the gadgetTemplate and popup kinds. It reads TemplateProperty and passes
    /// the GraphicTemplateLink it finds to DisallowMirroringCycles.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "gadgetTemplate", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "popup", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    static readonly
        ValidatorImplementation<GraphicTemplateLink> s_DisallowMirroringCycles
            = new(Gadgets.TemplateProperty, DisallowMirroringCycles, true);

    /// <summary>
    /// A template or pop-up gadget may not show, directly or through the gadgets of the template it
    /// links, the template that holds it (its mirror would contain itself).
    /// </summary>
    private static ValidationResult DisallowMirroringCycles(object target, GraphicTemplateLink link) {
        // A gadget that is not on a page inside a template, or that has no link, has nothing that
        // could close a cycle, so it passes at once.
        var ownTemplate = (target as GadgetBase)?.ParentPage?.ParentTemplate;
        if (ownTemplate == null || link == null) {
            return ValidationResult.OK;
        }

        // Iterative depth-first walk over linked templates. The pending stack holds templates
        // still to inspect. The visited set stops a template that is reached along several paths
        // from being expanded more than once.
        var visited = new HashSet<HmiGraphicTemplate>();
        var pending = new Stack<HmiGraphicTemplate>();
        if (link.Template is HmiGraphicTemplate linked) {
            pending.Push(linked);
        }

        while (pending.Count > 0) {
            var template = pending.Pop();
            // This test comes before the visited test, so the own template is reported whenever
            // the walk reaches it. Example: own template A links B, a gadget on B links C, and a
            // gadget on C links A. Popping A returns the error.
            if (template == ownTemplate) {
                return ValidationResult.CreateError(GT._("The template shows itself through its template gadgets."));
            }

            // HashSet.Add returns false for a template already seen. Skipping that template keeps
            // the walk finite when other templates link each other in a loop that leaves out the
            // own template, for example B links C and C links B.
            if (!visited.Add(template)) {
                continue;
            }

            // Only pages of type GraphicEditorPageImpl are scanned. Every gadget on those pages
            // whose TemplateProperty resolves to an HmiGraphicTemplate pushes that template,
            // whatever the gadget's kind.
            foreach (var gadget in template.EditorPages.OfType<GraphicEditorPageImpl>().SelectMany(page => page.Gadgets)) {
                if (Gadgets.TemplateProperty.Get(gadget)?.Template is HmiGraphicTemplate next) {
                    pending.Push(next);
                }
            }
        }

        return ValidationResult.OK;
    }

    /// <summary>
    /// Popup size validators for width and height. Zero and any positive value pass, and only a
    /// negative number gives the ValueCantBeNegative error.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "popup", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_PopupWidth
            = new(Gadgets.PopupWidthProperty, PopupWidthValidation, true);

    private static ValidationResult PopupWidthValidation(object target, int value) {
        // No upper bound is applied here, so a popup wider than its page is not reported by this
        // rule.
        return value >= 0 ? ValidationResult.OK : ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "popup", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_PopupHeight
            = new(Gadgets.PopupHeightProperty, PopupHeightValidation, true);

    private static ValidationResult PopupHeightValidation(object target, int value) {
        // Same rule as the popup width: zero passes and only a negative height is an error.
        return value >= 0 ? ValidationResult.OK : ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
    }

    /// <summary>
    /// Registered only for digitalsetterbuttons gadgets. Their state mapping decides how many
    /// separators appear between the buttons.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetterbuttons", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_SeparatorThickness
            = new(Gadgets.SeparatorThicknessProperty, SeparatorThicknessValidation, true);

    private static ValidationResult SeparatorThicknessValidation(object target, int value) {
        // A negative thickness is an error and stops the check before any geometry is read.
        if (value < 0) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
        }

        // Space is measured along Width when OrientationProperty is true and along Height
        // otherwise. The reserved part is the smallest of twice the border, the width and the
        // height, so a thick border can never reserve more than the gadget's own size.
        var orientation = Gadgets.OrientationProperty.Get(target);
        var stateGadgetCount = Gadgets.StatesMappingProperty.Get(target).Count;
        var dimension = Math.Min(2 * Gadgets.BorderThicknessProperty.Get(target),
                                 Math.Min(Gadgets.WidthProperty.Get(target),
                                          Gadgets.HeightProperty.Get(target)));
        // The available space is clamped at zero. It is compared with the space the separators
        // need between neighbouring states.
        var availableSpace = Math.Max(0, (orientation ? Gadgets.WidthProperty : Gadgets.HeightProperty).Get(target) - dimension);
        // The number of gaps is the state count minus one, never below zero. Example: width 100,
        // height 40, border 5, orientation true and 4 states give a reserve of min(10, 40) = 10
        // and 90 available. Value 30 needs 90 and passes. Value 31 needs 93 and warns that it
        // looks like 90 / 3 = 30.
        var reductionWidth = Math.Max(0, stateGadgetCount - 1);
        var separatorSpace = reductionWidth * value;
        // With zero or one mapped state the gap count is zero, so the separator space is zero and
        // the available space is at least zero. For those counts this branch, and its division by
        // the gap count, is never reached.
        if (availableSpace - separatorSpace < 0) {
            return ValidationResult.CreateWarning(SH.Format(GT.@_("Separator thickness of {0} will look the same as {1}."),
                                                            value, availableSpace / reductionWidth));
        }

        return ValidationResult.OK;
    }

    /// <summary>
    /// Chart duration check. Unlike the popup checks, this registration passes no third constructor
    /// argument.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "chart", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<TimeSpan> m_Duration
            = new(Gadgets.DurationProperty, DurationValidation);

    private static ValidationResult DurationValidation(object target, TimeSpan value) {
        // A negative span is an error and is tested before precision, so a negative value never
        // gets the millisecond warning.
        if (value < TimeSpan.Zero) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
        }

        // TimeSpan.Milliseconds is the millisecond component (0 to 999), not the total. Example:
        // 1.5 seconds gives 500 and a precision warning, and whole seconds give 0 and pass. Ticks
        // finer than a millisecond leave this component at zero.
        if (value.Milliseconds != 0) {
            return ValidationResult.CreateWarning(HmiTemplateValidationErrors.TimespanPrecisionTooHigh_Milliseconds);
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "chart", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<TimeSpan> m_SampleRate
            = new(Gadgets.SampleRateProperty, SampleRateValidation);

    private static ValidationResult SampleRateValidation(object target, TimeSpan value) {
        // Sample rate accepts zero and only rejects a negative span. It has no
        // millisecond-precision warning, unlike DurationValidation.
        return value >= TimeSpan.Zero ? ValidationResult.OK : ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_TrackThickness
            = new(Gadgets.TrackThicknessProperty, TrackThicknessValidation, true);

    private static ValidationResult TrackThicknessValidation(object target, int value) {
        // The geometry comparison runs only for a GadgetBase target. Any other target gets only
        // the sign test further down.
        if (target is GadgetBase gadget) {
            var flow = Gadgets.FlowProperty.Get(gadget);
            int dimension;

            // The track runs along the flow. Vertical flows measure the inner height and
            // horizontal flows the inner width, each minus a border on both sides. Example: height
            // 60, border 4 and flow TopToBottom give 52, so a thickness of 55 warns that it looks
            // like 52.
            if (flow is Flow.TopToBottom or Flow.BottomToTop) {
                dimension = Gadgets.HeightProperty.Get(gadget) - 2 * Gadgets.BorderThicknessProperty.Get(gadget);
            } else if (flow is Flow.LeftToRight or Flow.RightToLeft) {
                dimension = Gadgets.WidthProperty.Get(gadget) - 2 * Gadgets.BorderThicknessProperty.Get(gadget);
            } else {
                // A flow outside the four handled directions makes the whole rule Ignored. This
                // skips even the negative check below.
                return ValidationResult.Ignored;
            }

            // When the dimension itself is negative, because the borders exceed the size, any
            // non-negative thickness also lands in this warning.
            if (value > dimension) {
                return ValidationResult.CreateWarning(SH.Format(
                                                          GT.@_("Track thickness of {0} will look the same as {1}."), value, dimension));
            }
        }

        // Reached for a non-gadget target, or when the thickness fits the dimension. A negative
        // value fits any non-negative dimension, so it is rejected only here.
        if (value < 0) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_GadgetWidth
            = new(Gadgets.WidthProperty, GadgetWidthValidation, true);

    private static ValidationResult GadgetWidthValidation(object target, int value) {
        if (target is GadgetBase gadget) {
            var page = gadget.ParentItem;
            // The page bound is applied only when the parent item has a page resolution defined.
            // Otherwise only the positive-width rule below applies.
            if (page != null && HmiGraphicTemplateItemProperties.PageResolution.IsDefinedFor(page)) {
                var pageWidth = HmiGraphicTemplateItemProperties.PageWidth.Get(page);
                var left = Gadgets.LeftProperty.Get(gadget);
                // The allowed range is 1 to the page width minus Left. Example: page width 800 and
                // Left 700 let a width of 100 pass. A width of 101 fails with the range 1 to 100.
                // A zero or negative width also fails here, with the same range message.
                if (left + value > pageWidth || value <= 0) {
                    return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NumberRangeError, 1, pageWidth - left));
                }
            }
        }

        // Without a page or a page resolution, zero is rejected together with negative values, so
        // a width must be at least 1.
        if (value <= 0) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_GadgetHeight
            = new(Gadgets.HeightProperty, GadgetHeightValidation, true);

    private static ValidationResult GadgetHeightValidation(object target, int value) {
        if (target is GadgetBase gadget) {
            var page = gadget.ParentItem;
            if (page != null && HmiGraphicTemplateItemProperties.PageResolution.IsDefinedFor(page)) {
                var pageHeight = HmiGraphicTemplateItemProperties.PageHeight.Get(page);
                // The usable height excludes the page header. Example: PageHeight 600, header 40
                // and Top 500 leave 60. A height of 60 passes, and 61 fails with the range 1 to
                // 60.
                pageHeight -= HmiGraphicTemplateItemProperties.PageHeaderHeight.Get(page);
                var top = Gadgets.TopProperty.Get(gadget);
                if (top + value > pageHeight || value <= 0) {
                    return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NumberRangeError, 1, pageHeight - top));
                }
            }
        }

        // Fallback when there is no page or resolution: zero and negative heights are errors, as
        // for width.
        if (value <= 0) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_GadgetLeftPosition
            = new(Gadgets.LeftProperty, GadgetLeftValidation, true);

    private static ValidationResult GadgetLeftValidation(object target, int value) {
        if (target is GadgetBase gadget) {
            var page = gadget.ParentItem;
            if (page != null) {
                // This check uses PageWidth whenever the gadget has a parent item, without testing
                // for a page resolution, unlike the width and height checks. The allowed range is
                // 0 to the page width minus the gadget's Width. Example: page width 800 and width
                // 200 allow Left from 0 to 600.
                var pageWidth = HmiGraphicTemplateItemProperties.PageWidth.Get(page);

                var width = Gadgets.WidthProperty.Get(gadget);
                if (width + value > pageWidth || value < 0) {
                    return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NumberRangeError, 0, pageWidth - width));
                }
            }
        }

        // For targets without a parent item, only a negative Left is rejected, and zero is a valid
        // position.
        if (value < 0) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_GadgetTopPosition
            = new(Gadgets.TopProperty, GadgetTopValidation, true);

    private static ValidationResult GadgetTopValidation(object target, int value) {
        if (target is GadgetBase gadget) {
            var page = gadget.ParentItem;
            if (page != null) {
                var pageHeight = HmiGraphicTemplateItemProperties.PageHeight.Get(page);
                // Top is limited by the page height minus the header minus the gadget's own
                // height. Example: 600, 40 and a height of 100 allow Top from 0 to 460. Both
                // values are read from the page, again without a resolution test.
                pageHeight -= HmiGraphicTemplateItemProperties.PageHeaderHeight.Get(page);

                var height = Gadgets.HeightProperty.Get(gadget);
                if (height + value > pageHeight || value < 0) {
                    return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NumberRangeError, 0, pageHeight - height));
                }
            }
        }

        // Without a parent item, only a negative Top is rejected.
        if (value < 0) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
        }

        return ValidationResult.OK;
    }

    /// <summary>
    /// Registered for every gadget kind (null kind). A second validator below registers a half-size
    /// limit on the same BorderThicknessProperty for a list of kinds, so those kinds get both
    /// checks.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_GadgetBorderThickness_NonNegative
            = new(Gadgets.BorderThicknessProperty, BorderNonNegativeValidation, true);

    private static ValidationResult BorderNonNegativeValidation(object target, int value) {
        // Only the sign matters here. The visual size limit is handled by GadgetBorderValidation.
        return value >= 0 ? ValidationResult.OK : ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
    }

    /// <summary>
    /// Same pairing as the border: this one applies to all kinds and rejects negative radii, while
    /// CornerRadiusValidation adds the size warning for the listed kinds.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_GadgetCornerRadius_NonNegative
            = new(Gadgets.CornerRadiusProperty, CornerRadiusNonNegativeValidation, true);

    private static ValidationResult CornerRadiusNonNegativeValidation(object target, int value) {
        return value >= 0 ? ValidationResult.OK : ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
    }

    /// <summary>
    /// Half-size border warning, registered for the twenty listed gadget kinds. Note that the list
    /// includes popup and chart but not gadgetTemplate or analogMeter.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "text", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "button", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "valueindicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalindicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsettercombobox", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetterbuttons", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgbool", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgint", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarmpoint", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeIndicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "chart", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "textSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "progressBar", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "popup", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_GadgetBorderThickness
            = new(Gadgets.BorderThicknessProperty, GadgetBorderValidation, true);

    private static ValidationResult GadgetBorderValidation(object target, int value) {
        var width = Gadgets.WidthProperty.Get(target);
        var height = Gadgets.HeightProperty.Get(target);
        // The limit is half the smaller side, using integer division. Example: width 50 and height
        // 31 give 15, so a border of 16 warns that it will look like 15. A border of 15 passes.
        // Only a warning is raised, and negative values are left to the non-negative validator.
        int limit = Math.Min(width, height) / 2;
        if (value > limit) {
            return ValidationResult.CreateWarning(SH.Format(GT.@_("Border Thickness {0} will look same as {1} since its limit is half of smaller dimension."), value, limit));
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "text", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "button", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "valueindicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalindicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsettercombobox", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetterbuttons", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgbool", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgint", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarmpoint", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeIndicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "chart", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "textSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "progressBar", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "popup", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_GadgetCornerRadius
            = new(Gadgets.CornerRadiusProperty, CornerRadiusValidation, true);

    private static ValidationResult CornerRadiusValidation(object target, int value) {
        var width = Gadgets.WidthProperty.Get(target);
        var height = Gadgets.HeightProperty.Get(target);
        // The corner radius is capped the same way as the border. Example: width 20 and height 80
        // give 10, so a radius of 12 warns that it looks like 10.
        int limit = Math.Min(width, height) / 2;
        if (value > limit) {
            return ValidationResult.CreateWarning(SH.Format(GT.@_("Corner Radius {0} will look same as {1} since its limit is half of smaller dimension."), value, limit));
        }

        return ValidationResult.OK;
    }

    /// <summary>
    /// Font size range check for the same set of kinds. This registration passes no third
    /// constructor argument.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "text", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "button", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "valueindicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalindicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsettercombobox", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetterbuttons", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgbool", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgint", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeIndicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "textSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarmpoint", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "popup", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "progressBar", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<int> m_FontSize
            = new(Gadgets.FontSizeProperty, FontSizeValidation);

    private static ValidationResult FontSizeValidation(object target, int value) {
        // Inclusive range from 1 to 35791. Both 0 and 35792 fail with the same range message.
        return value >= 1 && value <= 35791
                   ? ValidationResult.OK
                   : ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NumberRangeError,
                                                            1, 35791));
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<bool> m_InteractiveValueValidation
            = new(Gadgets.InteractiveValueProperty, InteractiveValueValidation);

    private static ValidationResult InteractiveValueValidation(object target, bool value) {
        // A warning only for the combination of an interactive value and ValueVisible false. A
        // non-interactive value passes whatever its visibility.
        if (!value || Gadgets.ValueVisibleProperty.Get(target)) {
            return ValidationResult.OK;
        }

        return ValidationResult.CreateWarning(GT.@_("Value can't be interactive if it's invisible."));
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "button", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<Guid> m_PageId
            = new(Gadgets.PageIdProperty, PageIdValidation);

    private static ValidationResult PageIdValidation(object target, Guid value) {
        // The page id matters only when the button's link action is Page. For any other action the
        // rule is Ignored, so an id left over from an earlier choice raises nothing.
        if (Gadgets.LinkActionTypeProperty.Get(target) != LinkActionType.Page) {
            return ValidationResult.Ignored;
        }

        // Guid.Empty counts as no page chosen and gives a missing-value warning, not an error.
        if (value.Equals(Guid.Empty)) {
            return ValidationResult.CreateWarning(HmiTemplateValidationErrors.ValueEmptyOrMissing);
        }

        if (target is GadgetBase gadget) {
            var page = gadget.ParentPage;
            if (page != null) {
                var pageId = ItemProperties.IdProperty.Get(page);
                // A button that links to the page it sits on gets its own warning.
                if (pageId.Equals(value)) {
                    return ValidationResult.CreateWarning(GraphicalTemplateValidationErrors.ButtonPageId_SamePage);
                }

                var template = page.ParentTemplate;
                if (template != null) {
                    // The other pages of the same template are searched by id, and the first match
                    // decides: a visible page passes and a hidden page is reported as unknown.
                    foreach (var otherPage in template.EditorPages) {
                        if (otherPage != page) {
                            pageId = ItemProperties.IdProperty.Get(otherPage);
                            if (pageId.Equals(value)) {
                                return GraphicEditorPageBaseProperties.VisibleProperty.Get(otherPage)
                                           ? ValidationResult.OK
                                           : ValidationResult.CreateWarning(GraphicalTemplateValidationErrors.ButtonPageId_UnknownPage);
                            }
                        }
                    }
                }

                // Reached when no other page carries the id, or when the page has no parent
                // template to search.
                return ValidationResult.CreateWarning(GraphicalTemplateValidationErrors.ButtonPageId_UnknownPage);
            }
        }

        // Targets that are not gadgets, and gadgets with no parent page, pass without any lookup.
        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "button", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<string> m_Url
            = new(Gadgets.UrlProperty, UrlValidation);

    private static ValidationResult UrlValidation(object target, string value) {
        // The URL is checked only when the link action is Url. Otherwise the rule is Ignored.
        if (Gadgets.LinkActionTypeProperty.Get(target) != LinkActionType.Url) {
            return ValidationResult.Ignored;
        }

        // A null URL gives a missing-value warning. An empty string is passed on to Uri.TryCreate.
        if (value == null) {
            return ValidationResult.CreateWarning(HmiTemplateValidationErrors.ValueEmptyOrMissing);
        }

        // Values that parse as a relative or absolute URI pass. A value that fails to parse still
        // passes when its first Uri.SchemeDelimiter ends the string. Example: a six-character
        // value with the delimiter at index 3 gives 3 + 3 = 6, the length, so it passes. A value
        // with text after the delimiter, or with no delimiter, gets the UnsupportedValue warning
        // naming the value.
        if (!Uri.TryCreate(value, UriKind.RelativeOrAbsolute, out _)) {
            var schemeIndex = value.IndexOf(Uri.SchemeDelimiter, StringComparison.Ordinal);
            if (schemeIndex == -1 || schemeIndex + Uri.SchemeDelimiter.Length != value.Length) {
                return ValidationResult.CreateWarning(SH.Format(HmiTemplateValidationErrors.UnsupportedValue, value));
            }
        }
        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "chart", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<ChartMappings> m_ChartMappingsValidation
            = new(Gadgets.ChartMappingsProperty, ChartMappingsValidation);

    private static ValidationResult ChartMappingsValidation(object target, ChartMappings value) {
        // A null mapping object is only a warning, while a present object with no axes or no
        // series is an error further down.
        if (value == null) {
            return ValidationResult.CreateWarning(HmiTemplateValidationErrors.ValueEmptyOrMissing);
        }

        // Both collections are copied once into arrays by TryGetArray because they are read
        // several times below (length, loop, and Any for each series). A null collection counts as
        // empty.
        var isEmptyAxisCollection = !TryGetArray(value.AxisCollection, out ChartAxisDefinition[] axisDefinitions) ||
                                    axisDefinitions.Length == 0;
        var isEmptySeriesCollection = !TryGetArray(value.SeriesCollection, out ChartSeriesDefinition[] seriesDefinitions) ||
                                      seriesDefinitions.Length == 0;

        if (!isEmptyAxisCollection) {
            foreach (var axis in axisDefinitions) {
                // Min and Max are strings parsed with the invariant culture. An axis whose two
                // bounds do not both parse is skipped, and equal bounds pass. Example: Min "10"
                // with Max "2.5" gives max < min and an error naming axis.Id. The first failing
                // axis ends the check.
                if (double.TryParse(axis.Min, NumberStyles.Float, CultureInfo.InvariantCulture, out double min) &&
                    double.TryParse(axis.Max, NumberStyles.Float, CultureInfo.InvariantCulture, out double max)) {
                    if (max < min) {
                        return ValidationResult.CreateError(SH.Format(HmiGraphicTemplateExportErrors.InvalidMinMaxOnAxis, axis.Id));
                    }
                }
            }
        }

        if (!isEmptySeriesCollection) {
            foreach (var serie in seriesDefinitions) {
                // Each series must name an existing axis Id, compared with
                // StringComparison.InvariantCulture. A null reference fails, and so does every
                // series when there are no axes. So a mapping with series but no axes reports the
                // unknown-axis error before the empty-collection error.
                if (serie.YAxisRef == null ||
                    isEmptyAxisCollection ||
                    axisDefinitions.Any(a => string.Equals(a.Id, serie.YAxisRef,
                                                           StringComparison.InvariantCulture)) == false) {
                    return ValidationResult.CreateError(
                        SH.Format(HmiGraphicTemplateExportErrors.UnknownYAxisReferenceOnSeries, serie.YAxisRef, serie.Name));
                }
            }
        }

        // Emptiness is reported only after the earlier checks pass. A missing axis list or series
        // list gives NoChartAxisOrSeriesMappings.
        if (isEmptyAxisCollection || isEmptySeriesCollection) {
            return ValidationResult.CreateError(HmiGraphicTemplateExportErrors.NoChartAxisOrSeriesMappings);
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "textSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<double?> m_Step
            = new(Gadgets.StepValueProperty, StepValidation, true);

    private static ValidationResult StepValidation(object target, double? value) {
        // The lifted comparison on double? is false for null. A missing step skips this error and
        // goes on to the shared helper, and only a present negative value is rejected here.
        // Example: -0.5 is an error, while 0 and null continue.
        if (value < 0) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
        }

        // The helper receives the property being checked and then the variable, min, max and step
        // properties. This lets one implementation serve the step, min and max validators, each
        // naming itself in the third argument.
        return HmiTemplateValidationHelpers.MinMaxStepValidationImplementation(target,
                                                                               value,
                                                                               Gadgets.StepValueProperty,
                                                                               Gadgets.VariableProperty,
                                                                               Gadgets.MinValueProperty,
                                                                               Gadgets.MaxValueProperty,
                                                                               Gadgets.StepValueProperty,
                                                                               true);
    }

    /// <summary>
    /// Min validator for five kinds. Unlike step, it adds no sign check of its own, because
    /// negative minimums are legitimate.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogMeter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "textSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<double?> m_Min
            = new(Gadgets.MinValueProperty, MinValidation, true);

    private static ValidationResult MinValidation(object target, double? value) {
        return HmiTemplateValidationHelpers.MinMaxStepValidationImplementation(target,
                                                                               value,
                                                                               Gadgets.MinValueProperty,
                                                                               Gadgets.VariableProperty,
                                                                               Gadgets.MinValueProperty,
                                                                               Gadgets.MaxValueProperty,
                                                                               Gadgets.StepValueProperty,
                                                                               true);
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogMeter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "textSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<double?> m_Max
            = new(Gadgets.MaxValueProperty, MaxValidation, true);

    private static ValidationResult MaxValidation(object target, double? value) {
        return HmiTemplateValidationHelpers.MinMaxStepValidationImplementation(target,
                                                                               value,
                                                                               Gadgets.MaxValueProperty,
                                                                               Gadgets.VariableProperty,
                                                                               Gadgets.MinValueProperty,
                                                                               Gadgets.MaxValueProperty,
                                                                               Gadgets.StepValueProperty,
                                                                               true);
    }

    /// <summary>
    /// Sliders get these whole-step validators on Min, Max and Step in addition to the shared
    /// min/max/step validators above, so a slider value is checked twice by different rules.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly ValidatorImplementation<double?> m_SliderMin
        = new(Gadgets.MinValueProperty, SliderMinValidation, true);

    private static ValidationResult SliderMinValidation(object target, double? min) {
        return CheckIfMaxReachableFromMinByWholeSteps(target, min, Gadgets.MinValueProperty);
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly ValidatorImplementation<double?> m_SliderMax
        = new(Gadgets.MaxValueProperty, SliderMaxValidation, true);

    private static ValidationResult SliderMaxValidation(object target, double? max) {
        return CheckIfMaxReachableFromMinByWholeSteps(target, max, Gadgets.MaxValueProperty);
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly ValidatorImplementation<double?> m_SliderStep
        = new(Gadgets.StepValueProperty, SliderStepValidation, true);

    private static ValidationResult SliderStepValidation(object target, double? step) {
        return CheckIfMaxReachableFromMinByWholeSteps(target, step, Gadgets.StepValueProperty);
    }

    private static ValidationResult CheckIfMaxReachableFromMinByWholeSteps(object target,
                                                                           double? value,
                                                                           PropertyDefinitionBase<double?> property) {
        double? min, max, step;
        // Properties are matched by Name. The value under validation takes the place of the
        // matching property, and the other two are read from the target, so the check sees the
        // pending value rather than the stored one. Any other property is Ignored.
        if (property.Name == Gadgets.MinValueProperty.Name) {
            min = value;
            max = Gadgets.MaxValueProperty.Get(target);
            step = Gadgets.StepValueProperty.Get(target);
        } else if (property.Name == Gadgets.MaxValueProperty.Name) {
            min = Gadgets.MinValueProperty.Get(target);
            max = value;
            step = Gadgets.StepValueProperty.Get(target);
        } else if (property.Name == Gadgets.StepValueProperty.Name) {
            min = Gadgets.MinValueProperty.Get(target);
            max = Gadgets.MaxValueProperty.Get(target);
            step = value;
        } else {
            return ValidationResult.Ignored;
        }

        // If any of min, max or step is unset, reachability cannot be judged, so the rule is
        // Ignored instead of warning.
        if (min == null || step == null || max == null) {
            return ValidationResult.Ignored;
        }

        if (IsMaxReachableFromMinByWholeSteps(min.Value, max.Value, step.Value)) {
            return ValidationResult.OK;
        }

        return ValidationResult.CreateWarning(GT.@_("Max is not reachable from min by whole steps."));
    }

    private static bool IsMaxReachableFromMinByWholeSteps(double min, double max, double step) {
        var distance = max - min;
        // Max below min, or a difference that overflows to infinity (for example max =
        // double.MaxValue and min = -double.MaxValue), counts as unreachable.
        if (double.IsInfinity(distance) || distance < 0) {
            return false;
        }

        var division = distance / step;
        // A zero step gives infinity for a positive distance and NaN when min equals max. Both
        // cases count as unreachable.
        if (double.IsInfinity(division) ||
            double.IsNaN(division)) {
            return false;
        }

        // Reachable means distance / step is a whole number within 10e-11, which is 1e-10, so
        // floating-point rounding is absorbed. Example: min 0, max 1 and step 0.1 give a quotient
        // at or near 10 and pass. Step 0.3 gives about 3.333, whose delta of 0.333 fails.
        var delta = Math.Abs(division - Math.Round(division));
        const double allowedError = 10e-11;
        return delta < allowedError;
    }

    private static bool TryGetTypeRange(object target,
                                        out Tuple<double, double> range,
                                        out bool isInt) {
        range = null;
        isInt = false;

        // When the linked variable's type cannot be resolved, or is a real or a real TPG, the real
        // range is used. The null-coalesce supplies ElementaryType.Real when no type was produced,
        // and short-circuiting keeps the type methods from being called after a failed lookup.
        if (!LinkHelpers.TryGetVariableType(Gadgets.VariableProperty.Get(target), out Type elementType) ||
            elementType.IsRealVariableType() || elementType.IsDoubleTPG()) {
            range = (elementType ?? ElementaryType.Real).GetRealVariableTypeRange();
        }
        else if (elementType.IsIntegerVariableType() || elementType.IsBoolVariableType()) {
            isInt = true;
            range = elementType.GetIntegerVariableTypeRange();
        }

        return range != null;
    }

    #endregion GadgetBase common

    #region Gadgets common

    private static ValidationResult MinValidation_ProgressBar(object target, double? value) {
        // Unlike the shared min validator, the progress bar requires a min value: null is an
        // error.
        if (value == null) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueEmptyOrMissing);
        }

        var maxProp = Gadgets.MaxValueProperty.Get(target);
        // Without a max there is nothing to compare against, so any present min passes.
        if (maxProp == null) {
            return ValidationResult.OK;
        }

        double min = value.Value;
        double max = maxProp.Value;

        if (TryGetTypeRange(target, out var range, out _)) {
            // Item1 is held in hardMax and Item2 in hardMin. The test treats Item1 as the lowest
            // allowed min, and Item2, lowered to max when max is smaller, as the bound min must
            // stay below. Example: range (0, 255) and max 100: min 99 passes, while min 100 or -1
            // fails with the range 0 to 100 excluding the upper end.
            var hardMax = range.Item1;
            var hardMin = range.Item2;
            if (max < hardMin) {
                hardMin = max;
            }

            if (min >= hardMin || min < hardMax) {
                return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NumberRangeErrorExclMax,
                                                      hardMax,
                                                      hardMin));
            }
        }
        else {
            // For types with no known range, the only rule is that min stays strictly below max.
            // Equal values fail.
            if (min >= max) {
                return ValidationResult.CreateError(HmiTemplateValidationErrors.UnsupportedValue);
            }
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "progressBar", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<double?> m_Min_ProgressBar
            = new(Gadgets.MinValueProperty, MinValidation_ProgressBar, true);

    private static ValidationResult MaxValidation_ProgressBar(object target, double? value) {
        // The progress bar also requires a max value, and null is an error.
        if (value == null) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueEmptyOrMissing);
        }

        var minProp = Gadgets.MinValueProperty.Get(target);
        if (minProp == null) {
            return ValidationResult.OK;
        }

        double min = minProp.Value;
        double max = value.Value;

        if (TryGetTypeRange(target, out var range, out _)) {
            var hardMax = range.Item1;
            var hardMin = range.Item2;
            // Mirror of the min rule. Item1, held in hardMax, is raised to min when min is larger,
            // and max must be above it and no larger than Item2. Example: range (0, 255) and min
            // 20: max from 21 to 255 passes, while 20 or 256 fails with the range 20 to 255
            // excluding the lower end.
            if (min > hardMax) {
                hardMax = min;
            }

            if (max <= hardMax || max > hardMin) {
                return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NumberRangeErrorExclMin,
                                                      hardMax,
                                                      hardMin));
            }
        }
        else {
            if (min >= max) {
                return ValidationResult.CreateError(HmiTemplateValidationErrors.UnsupportedValue);
            }
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "progressBar", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<double?> m_Max_ProgressBar
            = new(Gadgets.MaxValueProperty, MaxValidation_ProgressBar, true);

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<string> m_Unit
            = new(Gadgets.UnitProperty, UnitValidation, true);

    private static ValidationResult UnitValidation(object target, string value) {
        // Null or empty passes, as does any text with at least one non-whitespace character. Only
        // a value made entirely of whitespace, such as two spaces, warns. This warning's message
        // is not passed through GT, unlike the others.
        return string.IsNullOrEmpty(value) || !string.IsNullOrWhiteSpace(value)
                   ? ValidationResult.OK
                   : ValidationResult.CreateWarning("property value is/are some whitespace character(s)");
    }

    #endregion Gadgets common

    #region Gadgets format strings

    /// <summary>
    /// Separators allowed any number of times in date/time format strings. This array supplies the
    /// list shown in error messages, while IsCommonDTFormatChar performs the actual test with the
    /// same eight characters, so the two must be changed together.
    /// </summary>
    private static readonly
        char[] m_CommonDTFormatCharacters
            = {
                  ' ',
                  '.',
                  ',',
                  '-',
                  '_',
                  ':',
                  '/',
                  '\\'
              };

    /// <summary>
    /// Letters that may appear at most once when the linked type is a date-and-time kind. The date,
    /// time-of-day and time arrays below are subsets chosen by the linked type, and the time-of-day
    /// and time arrays hold the same three letters. Matching is case-sensitive, so 'm' and 'M' are
    /// distinct letters.
    /// </summary>
    private static readonly
        char[] m_DtSingleOccurenceCharacters
            = {
                  'Y',
                  'm',
                  'd',
                  'H',
                  'M',
                  'S'
              };

    private static readonly
        char[] m_DateSingleOccurenceCharacters
            = {
                  'Y',
                  'm',
                  'd'
              };

    private static readonly
        char[] m_TodSingleOccurenceCharacters
            = {
                  'H',
                  'M',
                  'S'
              };

    private static readonly
        char[] m_TimeSingleOccurenceCharacters
            = {
                  'H',
                  'M',
                  'S'
              };

    /// <summary>
    /// Numeric format check for six kinds whose values are shown or entered as numbers, or as text
    /// for string links.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "valueindicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "progressBar", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "textSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<string> m_GadgetFormatString_Analog
            = new(Gadgets.FormatProperty, GadgetFormatStringValidation_Analog, true);

    private static ValidationResult GadgetFormatStringValidation_Analog(object target, string value) {
        // An empty format is accepted. Otherwise surrounding whitespace is trimmed before any
        // comparison, so " # " counts as "#".
        if (string.IsNullOrEmpty(value)) {
            return ValidationResult.OK;
        }

        value = value.Trim();
        var link = Gadgets.VariableProperty.Get(target);

        // The linked type comes from the offset-data type section when one is available, and
        // otherwise from the variable type. For a string variable the only accepted format is
        // exactly "#".
        if (LinkHelpers.TryGetTypeSection(link, out var typeSection, null)) {
            if (typeSection.IsStringType()) {
                return string.Equals(value, "#")
                           ? ValidationResult.OK
                           : ValidationResult.CreateError(GT.@_("Only single '#' is allowed as FormatString."));
            }
        }
        else {
            if (LinkHelpers.TryGetVariableType(link, out Type type) && type.IsStringType()) {
                return string.Equals(value, "#")
                           ? ValidationResult.OK
                           : ValidationResult.CreateError(GT.@_("Only single '#' is allowed as FormatString."));
            }
        }

        bool commaOrDotOccurred = false;
        // Numeric formats may contain any number of '#' and at most one separator in total, either
        // ',' or '.'. Example: "##.##" passes, "#,###.##" fails at the '.', and "0.00" fails at
        // '0' with the message listing the allowed characters.
        for (int i = 0; i < value.Length; i++) {
            switch (value[i]) {
            case '#':
                continue;
            case ',':
            case '.':  {
                               if (!commaOrDotOccurred) {
                                   commaOrDotOccurred = true;
                                   continue;
                               }

                               return
                                   ValidationResult.CreateError(SH.Format(GT.@_("More than one occurence of: {0} is not allowed"),
                                                                      string.Join(" ", value[i])));
                           }
            default: {
                         return ValidationResult.CreateError(SH.Format(GT.@_("Only \"{0}\" characters are allowed."),
                                                               string.Join("\", \"", "#", ",", ".")));
                     }
            }
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeIndicator", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeSetter", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly
        ValidatorImplementation<string> m_GadgetFormatString_DateTime
            = new(Gadgets.FormatProperty, GadgetFormatStringValidation_DateTime);

    private static ValidationResult GadgetFormatStringValidation_DateTime(object target, string value) {
        if (string.IsNullOrEmpty(value)) {
            return ValidationResult.OK;
        }
        var link = Gadgets.VariableProperty.Get(target);
        char[] singleOccuranceChars = null;

        // The set of single-use letters is chosen from the type section kind when offset data
        // gives one. Otherwise it comes from the variable type. For a link with neither, a device
        // RTC link, or a link whose exact runtime type is DeviceLink (subclasses excluded), gets
        // the full date-and-time set.
        if (LinkHelpers.TryGetTypeSection(link, out var typeSection, null)) {
            if (typeSection.TryGetElementaryTypeKind(out var elementaryTypeKind)) {
                if (elementaryTypeKind.IsDateKind()) {
                    singleOccuranceChars = m_DateSingleOccurenceCharacters;
                } else if (elementaryTypeKind.IsDateTimeKind()) {
                    singleOccuranceChars = m_DtSingleOccurenceCharacters;
                } else if (elementaryTypeKind.IsTimeOfDayKind()) {
                    singleOccuranceChars = m_TodSingleOccurenceCharacters;
                } else if (elementaryTypeKind.IsTimeKind()) {
                    singleOccuranceChars = m_TimeSingleOccurenceCharacters;
                }
            }
        } else {
            if (LinkHelpers.TryGetVariableType(link, out Type type)) {
                if (type.IsDateVariableType()) {
                    singleOccuranceChars = m_DateSingleOccurenceCharacters;
                } else if (type.IsDateTimeVariableType()) {
                    singleOccuranceChars = m_DtSingleOccurenceCharacters;
                } else if (type.IsTimeOfDayVariableType()) {
                    singleOccuranceChars = m_TodSingleOccurenceCharacters;
                } else if (type.IsTimeVariableType()) {
                    singleOccuranceChars = m_TimeSingleOccurenceCharacters;
                }
            } else if (link is DeviceRTCLink || (link is DeviceLink && link.GetType().Equals(typeof(DeviceLink)))) {
                singleOccuranceChars = m_DtSingleOccurenceCharacters;
            }
        }

        // No matching type leaves the set null and the rule Ignored, so any format passes for
        // other types.
        if (singleOccuranceChars == null) {
            return ValidationResult.Ignored;
        }

        // Holds one flag for each allowed letter, recording whether that letter has been seen.
        // Example for a date-only link: "d.m.Y" passes, "Y-m-d-Y" fails on the second Y, and
        // "d.m.Y H" fails on H because it is outside the date set. That last message lists the
        // allowed letters followed by the separators.
        var charOccurrences = new bool[singleOccuranceChars.Length];

        for (int i = 0; i < value.Length; i++) {
            if (IsCommonDTFormatChar(value[i])) {
                continue;
            }
            int index = Array.IndexOf(singleOccuranceChars, value[i]);

            if (index != -1) {
                if (charOccurrences[index] == false) {
                    charOccurrences[index] = true;
                } else {
                    return ValidationResult.CreateError(SH.Format(GT.@_("More than one occurence of: {0} is not allowed"),
                                                               string.Join(" ", value[i])));
                }
            } else {
                return ValidationResult.CreateError(
                    SH.Format(GT.@_("Only \"{0}\" characters are allowed."),
                              string.Join("\", \"", singleOccuranceChars.Concat(m_CommonDTFormatCharacters))));
            }
        }

        return ValidationResult.OK;
    }

    private static bool IsCommonDTFormatChar(char value) {
        // Tests the same eight characters as m_CommonDTFormatCharacters, which is used only to
        // build the error message.
        return value switch {
                   ' ' => true,
                   '.' => true,
                   ',' => true,
                   '-' => true,
                   '_' => true,
                   ':' => true,
                   '/' => true,
                   '\\' => true,
                   _ => false,
               };
    }

    #endregion Gadgets format strings

    #region Value indicator gadget

    public static bool ValueIndicatorGadgetTypePredicate(Type type) {
        // The type is first mapped through GetTypeBaseType. Accepted types are strings, bool,
        // integer, real and enumerated types.
        type = type.GetTypeBaseType();
        return type is StringType ||
            type.IsBoolVariableType() ||
            type.IsIntegerVariableType() ||
            type.IsRealVariableType() ||
            type.IsEnumeratedType();
    }

    public static bool ValueIndicatorGadgetTypePredicate(DataTypeSection typeSection) {
        // The same set for type sections: strings, enum types and the elementary kinds bool,
        // integer and real. Any other section fails.
        if (typeSection.IsStringType()) {
            return true;
        }

        if (typeSection.IsEnumType()) {
            return true;
        }

        if (typeSection.TryGetElementaryTypeKind(out var kind) &&
            (kind.IsBoolKind() || kind.IsIntegerKind() || kind.IsRealKind())) {
            return true;
        }

        return false;
    }

    public static bool ValueIndicatorGadgetTypePredicate(RuntimeType runtimeType) {
        // For runtime types the test is only whether the base type is an enum or any
        // IPrimitiveType, with no per-kind check.
        var baseType = runtimeType.GetBaseType();
        return baseType is IEnumType || baseType is IPrimitiveType;
    }

    public static bool ValueIndicatorGadgetTypePredicate(ITypeDefinition definition) {
        // Dispatches an ITypeDefinition to the RuntimeType overload first and then to the
        // DataTypeSection overload. Any other definition fails.
        if (definition is RuntimeType runtimeType) {
            return ValueIndicatorGadgetTypePredicate(runtimeType);
        }

        if (definition is DataTypeSection typeSection) {
            return ValueIndicatorGadgetTypePredicate(typeSection);
        }

        return false;
    }

    /// <summary>
    /// Offset-data validator for the value indicator's linked variable. The lambda built by
    /// CreateDefaultLinkedVariableValidator requires correct offset data whose type section passes
    /// this predicate.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "valueindicator", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_ValueIndicatorGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(ValueIndicatorGadgetTypePredicate));

    /// <summary>
    /// Filters what the link dialog offers for the same property, using the shared helper with two
    /// forms of the same predicate.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "valueindicator", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_ValueIndicatorGadgetDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(ValueIndicatorGadgetTypePredicate, ValueIndicatorGadgetTypePredicate));

    #endregion Value indicator gadget

    #region Analog setter gadget

    public static bool AnalogSetterGadgetTypePredicate(Type type) {
        // Same as the value indicator predicate but without strings: bool, integer, real and
        // enumerated types.
        type = type.GetTypeBaseType();
        return type.IsBoolVariableType() ||
            type.IsIntegerVariableType() ||
            type.IsRealVariableType() ||
            type.IsEnumeratedType();
    }

    public static bool AnalogSetterGadgetTypePredicate(DataTypeSection typeSection) {
        // Type-section form: enum types, or the elementary kinds bool, integer and real.
        if (typeSection.IsEnumType()) {
            return true;
        }

        if (typeSection.TryGetElementaryTypeKind(out var kind) &&
            (kind.IsBoolKind() || kind.IsIntegerKind() || kind.IsRealKind())) {
            return true;
        }

        return false;
    }

    public static bool AnalogSetterGadgetTypePredicate(RuntimeType type) {
        // The runtime form accepts an enum or any primitive base type, like the value indicator's
        // runtime form.
        type = type.GetBaseType();
        return type is IEnumType || type is IPrimitiveType;
    }

    public static bool AnalogSetterGadgetTypePredicate(ITypeDefinition typeDefinition) {
        // Tests DataTypeSection before RuntimeType, the opposite order from the value indicator
        // dispatcher. Any other definition fails.
        if (typeDefinition is DataTypeSection dt) {
            return AnalogSetterGadgetTypePredicate(dt);
        }

        if (typeDefinition is RuntimeType runtimeType) {
            return AnalogSetterGadgetTypePredicate(runtimeType);
        }

        return false;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_AnalogSetterGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(AnalogSetterGadgetTypePredicate));

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_AnalogSetterGadgetDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(AnalogSetterGadgetTypePredicate, AnalogSetterGadgetTypePredicate));

    #endregion Analog setter gadget

    #region Slider gadget

    public static bool SliderGadgetTypePredicate(Type type) {
        // Sliders exclude bool as well as strings, leaving integer, real and enumerated types.
        type = type.GetTypeBaseType();
        return type.IsIntegerVariableType() ||
            type.IsRealVariableType() ||
            type.IsEnumeratedType();
    }

    public static bool SliderGadgetTypePredicate(DataTypeSection typeSection) {
        if (typeSection.IsEnumType()) {
            return true;
        }

        if (typeSection.TryGetElementaryTypeKind(out var kind) &&
            (kind.IsIntegerKind() || kind.IsRealKind())) {
            return true;
        }

        return false;
    }

    public static bool SliderGadgetTypePredicate(RuntimeType type) {
        // At runtime, an enum or a numeric type other than bool is accepted, as decided by
        // IsNumericExcludeBool.
        type = type.GetBaseType();
        return type is IEnumType || type.IsNumericExcludeBool();
    }

    public static bool SliderGadgetTypePredicate(ITypeDefinition definition) {
        if (definition is DataTypeSection dt) {
            return SliderGadgetTypePredicate(dt);
        }

        if (definition is RuntimeType runtimeType) {
            return SliderGadgetTypePredicate(runtimeType);
        }

        return false;
    }

    /// <summary>
    /// Offset-data validator for the slider's linked variable. A separate min/max/step validator
    /// further down also checks the same property.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_SliderGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(SliderGadgetTypePredicate));

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_SlierGadgetDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(SliderGadgetTypePredicate, SliderGadgetTypePredicate));

    #endregion Slider gadget

    #region Progress bar gadget

    public static bool ProgressBarGadgetTypePredicate(Type type) {
        // The progress bar accepts the same set as the slider: integer, real and enumerated types.
        type = type.GetTypeBaseType();
        return type.IsIntegerVariableType() ||
            type.IsRealVariableType() ||
            type.IsEnumeratedType();
    }

    public static bool ProgressBarGadgetTypePredicate(DataTypeSection typeSection) {
        if (typeSection.IsEnumType()) {
            return true;
        }

        if (typeSection.TryGetElementaryTypeKind(out var kind) &&
            (kind.IsIntegerKind() || kind.IsRealKind())) {
            return true;
        }

        return false;
    }

    public static bool ProgressBarGadgetTypePredicate(RuntimeType type) {
        type = type.GetBaseType();
        return type is IEnumType || type.IsNumericExcludeBool();
    }

    public static bool ProgressBarGadgetTypePredicate(ITypeDefinition definition) {
        if (definition is DataTypeSection dt) {
            return ProgressBarGadgetTypePredicate(dt);
        }

        if (definition is RuntimeType runtimeType) {
            return ProgressBarGadgetTypePredicate(runtimeType);
        }

        return false;
    }

    /// <summary>
    /// Pairs the progress bar predicate with the default offset-data validator. The min and max
    /// validators above depend on this linked type through TryGetTypeRange.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "progressBar", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_ProgressBarGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(ProgressBarGadgetTypePredicate));

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "progressBar", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_ProgressBarGadgetDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(ProgressBarGadgetTypePredicate, ProgressBarGadgetTypePredicate));

    #endregion ProgressBar gadget

    #region Digital gadgets

    public static bool DigitalGadgetTypePredicate(Type type) {
        // Digital gadgets accept bool, integer and enumerated types but not real types.
        type = type.GetTypeBaseType();
        return type.IsBoolVariableType() ||
            type.IsIntegerVariableType() ||
            type.IsEnumeratedType();
    }

    public static bool DigitalGadgetTypePredicate(DataTypeSection typeSection) {
        if (typeSection.IsEnumType()) {
            return true;
        }

        if (typeSection.TryGetElementaryTypeKind(out var kind) &&
            (kind.IsBoolKind() || kind.IsIntegerKind())) {
            return true;
        }

        return false;
    }

    public static bool DigitalGadgetTypePredicate(RuntimeType type) {
        // At runtime, an enum or an INumericType whose IsInteger is true is accepted.
        type = type.GetBaseType();
        return type is IEnumType || type is INumericType {IsInteger: true};
    }

    public static bool DigitalGadgetTypePredicate(ITypeDefinition typeDefinition) {
        if (typeDefinition is DataTypeSection dt) {
            return DigitalGadgetTypePredicate(dt);
        }

        if (typeDefinition is RuntimeType runtimeType) {
            return DigitalGadgetTypePredicate(runtimeType);
        }

        return false;
    }

    /// <summary>
    /// A single validator instance serves all four digital kinds, through four metadata attributes.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalindicator", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetter", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsettercombobox", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetterbuttons", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_DigitalGadgetsLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(DigitalGadgetTypePredicate));

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalindicator", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetter", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsettercombobox", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "digitalsetterbuttons", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_DigitalGadgetsDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(DigitalGadgetTypePredicate, DigitalGadgetTypePredicate));

    #endregion Digital gadgets

    #region Boolean basic text gadget

    public static bool BoolTpgGadgetTypePredicate(Type type) {
        type = type.GetTypeBaseType();
        // Only base types for which IsBoolTPG holds pass.
        return type.IsBoolTPG();
    }

    public static bool BoolTpgGadgetTypePredicate(ITypeDefinition definition) {
        // Only DataTypeSection definitions are tested. Runtime types and other definitions are
        // always rejected for TPG links.
        if (definition is DataTypeSection dt) {
            return dt.IsBoolTPG();
        }

        return false;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgbool", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_BoolTpgGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(BoolTpgGadgetTypePredicate));

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgbool", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_BoolTpgGadgetDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(BoolTpgGadgetTypePredicate, BoolTpgGadgetTypePredicate));

    #endregion Boolean basic text gadget

    #region Integer basic text gadget

    public static bool IntTpgGadgetTypePredicate(Type type) {
        type = type.GetTypeBaseType();
        // Integer TPG test on the base type. The definition form below again accepts only
        // DataTypeSection.
        return type.IsIntTPG();
    }

    public static bool IntTpgGadgetTypePredicate(ITypeDefinition definition) {
        if (definition is DataTypeSection dt) {
            return dt.IsIntTPG();
        }

        return false;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgint", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_IntTpgGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(IntTpgGadgetTypePredicate));

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgint", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_IntTpgGadgetDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(IntTpgGadgetTypePredicate, IntTpgGadgetTypePredicate));

    #endregion Integer basic text gadget

    #region Real basic text gadget

    public static bool RealTpgGadgetTypePredicate(Type type) {
        type = type.GetTypeBaseType();
        // Real TPG test on the base type. TryGetTypeRange uses the same IsDoubleTPG test to pick
        // the real range.
        return type.IsDoubleTPG();
    }

    public static bool RealTpgGadgetTypePredicate(ITypeDefinition definition) {
        if (definition is DataTypeSection dt) {
            return dt.IsDoubleTPG();
        }

        return false;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_RealTpgGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(RealTpgGadgetTypePredicate));

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_RealTpgGadgetDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(RealTpgGadgetTypePredicate, RealTpgGadgetTypePredicate));

    #endregion Real basic text gadget

    #region GadgetTemplate

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "gadgetTemplate", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "popup", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_HmiTemplateGadgetDialogItemValidator_Invariant
            = new(Gadgets.VariableProperty,
                  HmiGadgetDialogItemValidation);

    private static ValidationResult HmiGadgetDialogItemValidation(object target, IDialogItemWrapper value) {
        // Program and data-source program wrappers always pass for template and popup gadgets,
        // whatever type they carry.
        if (value is DataSourceProgramWrapper || value is ProgramWrapper) {
            return ValidationResult.OK;
        }

        // Other items must be function blocks that are not TPGs. The two local functions express
        // that rule for the Type form and the ITypeDefinition form.
        bool DefaultProgramVariablePredicate(Type type) =>
            type is FunctionBlockType && type.IsTPG() == false;

        bool DefaultDataSourceProgramVariablePredicate(ITypeDefinition definition) =>
            definition is FBSection fb && !fb.IsTPG();

        // Any other item gets the generic invalid-type error, returned as a result object rather
        // than thrown.
        if (HmiTemplateValidationHelpers.EvaluateIDialogItemVariableTypePredicate(value, DefaultProgramVariablePredicate,
                                                              DefaultDataSourceProgramVariablePredicate)) {
            return ValidationResult.OK;
        }

        return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "gadgetTemplate", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "popup", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_HmiTemplateGadgetDialogItemValidator_TemplateSpecific
            = new(Gadgets.VariableProperty,
                  HmiGadgetDialogItemValidation_TemplateSpecific,
                  true);

    private static ValidationResult HmiGadgetDialogItemValidation_TemplateSpecific(object target, IDialogItemWrapper value) {
        // The rule depends on the type of the template the gadget links to. With no link or
        // reference there is nothing to narrow, so the item passes.
        var templateReference = Gadgets.TemplateProperty.Get(target)?.TemplateReference;
        if (templateReference == null) {
            return ValidationResult.OK;
        }

        // A reference whose element gives no HmiGraphicTemplate document also passes.
        var currentTemplate = templateReference.Element?.GetDocument() as HmiGraphicTemplate;
        if (currentTemplate == null) {
            return ValidationResult.OK;
        }

        switch (currentTemplate.TemplateType) {
        // Program templates accept only non-TPG function blocks, the same test as the invariant
        // validator. Other items fall through to the error after the switch.
        case HmiTemplateType.Program:
            if (HmiTemplateValidationHelpers.EvaluateIDialogItemVariableTypePredicate(value, type =>
                                                                   type is FunctionBlockType && type.IsTPG() == false,
                                                               definition =>
                                                                   definition is FBSection fb && !fb.IsTPG())) {
                return ValidationResult.OK;
            }
            break;
        case HmiTemplateType.DataProgram:
            // Data-program templates accept only program wrappers. Function block variables that
            // pass the invariant check are rejected here.
            if (value is DataSourceProgramWrapper or ProgramWrapper) {
                return ValidationResult.OK;
            }
            break;
        // Any other template type adds no restriction.
        default:
            return ValidationResult.OK;
        }

        return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
    }

    #endregion GadgetTemplate

    #region AlarmPoint gadget

    public static bool AlarmPointGadgetTypePredicate(Type type) {
        type = type.GetTypeBaseType();
        // The alarm point predicate is tested on the base type, and its definition form accepts
        // only DataTypeSection.
        return type.IsAlarmPoint();
    }

    public static bool AlarmPointGadgetTypePredicate(ITypeDefinition definition) {
        if (definition is DataTypeSection dt) {
            return dt.IsAlarmPoint();
        }

        return false;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarmpoint", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_AlarmPointGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(AlarmPointGadgetTypePredicate));

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarmpoint", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_AlarmPointGadgetDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(AlarmPointGadgetTypePredicate, AlarmPointGadgetTypePredicate));

    #endregion AlarmPoint gadget

    #region Alarm gadget

    public static bool AlarmGadgetTypePredicate(Type type) {
        type = type.GetTypeBaseType();
        // The alarm predicate follows the same pattern, using IsAlarm.
        return type.IsAlarm();
    }

    public static bool AlarmGadgetTypePredicate(ITypeDefinition definition) {
        if (definition is DataTypeSection dt) {
            return dt.IsAlarm();
        }

        return false;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_AlarmGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(AlarmGadgetTypePredicate));

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_AlarmGadgetDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(AlarmGadgetTypePredicate, AlarmGadgetTypePredicate));

    public static bool AlarmStatusVariableTypePredicate(Type type) {
        type = type.GetTypeBaseType();
        // The Type form accepts integer types only.
        return type.IsIntegerVariableType();
    }

    public static bool AlarmStatusVariableTypePredicate(ITypeDefinition definition) {
        // The definition form also accepts enum sections besides elementary integer kinds, so the
        // dialog form and the offset-data form can accept different variables.
        if (definition is DataTypeSection dt && (dt.IsEnumType() || dt.TryGetElementaryTypeKind(out var kind) && kind.IsIntegerKind())) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// ignoreEmptyLink is true, so an alarm with no status variable linked at all is Ignored. A
    /// link whose offset data is present but incorrect is still an error.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_AlarmGadgetAlarmStatusVariableLinkedVariableValidator
            = new(Gadgets.AlarmStatusVariableProperty,
                  CreateDefaultLinkedVariableValidator(AlarmStatusVariableTypePredicate, true),
                  true);

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_AlarmGadgetAlarmStatusVariableDialogItemValidator
            = new(Gadgets.AlarmStatusVariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(AlarmStatusVariableTypePredicate, AlarmStatusVariableTypePredicate));

    public static bool ResetVariableTypePredicate(Type type) {
        type = type.GetTypeBaseType();
        // The reset variable must be bool in both forms.
        return type.IsBoolVariableType();
    }

    public static bool ResetVariableTypePredicate(ITypeDefinition definition) {
        if (definition is DataTypeSection dt && dt.TryGetElementaryTypeKind(out var kind) && kind.IsBoolKind()) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The reset link is optional in the same way as the status link: missing offset data is
    /// Ignored.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_AlarmGadgetResetVariableLinkedVariableValidator
            = new(Gadgets.ResetVariableProperty,
                  CreateDefaultLinkedVariableValidator(ResetVariableTypePredicate, true),
                  true);

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_AlarmGadgetResetVariableDialogItemValidator
            = new(Gadgets.ResetVariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(ResetVariableTypePredicate, ResetVariableTypePredicate));

    public static bool AcknowledgeVariableTypePredicate(Type type) {
        type = type.GetTypeBaseType();
        // The acknowledge variable is also bool-only, and its link is optional through
        // ignoreEmptyLink.
        return type.IsBoolVariableType();
    }

    public static bool AcknowledgeVariableTypePredicate(ITypeDefinition definition) {
        if (definition is DataTypeSection dt && dt.TryGetElementaryTypeKind(out var kind) && kind.IsBoolKind()) {
            return true;
        }

        return false;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_AlarmGadgetAcknowledgeVariableLinkedVariableValidator
            = new(Gadgets.AcknowledgeVariableProperty,
                  CreateDefaultLinkedVariableValidator(AcknowledgeVariableTypePredicate, true),
                  true);

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "alarm", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_AlarmGadgetAcknowledgeVariableDialogItemValidator
            = new(Gadgets.AcknowledgeVariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(AcknowledgeVariableTypePredicate, AcknowledgeVariableTypePredicate));
    #endregion AlarmGadget

    #region DateTimeGadget

    public static bool DateTimeGadgetTypePredicate(Type type) {
        type = type.GetTypeBaseType();
        // Date/time gadgets accept date, date-and-time, time-of-day and time types.
        return type.IsDateVariableType() ||
            type.IsDateTimeVariableType() ||
            type.IsTimeOfDayVariableType() ||
            type.IsTimeVariableType();
    }

    public static bool DateTimeGadgetTypePredicate(ITypeDefinition definition) {
        if (definition is DataTypeSection typeSection) {
            // For type sections, only the elementary kinds of those four families pass. Any other
            // section fails.
            return typeSection.TryGetElementaryTypeKind(out var kind) && (kind.IsDateKind() || kind.IsDateTimeKind() ||
                kind.IsTimeOfDayKind() || kind.IsTimeKind());
        }

        return false;
    }

    /// <summary>
    /// Uses OffsetDataValidation instead of the default lambda, so some device links without offset
    /// data are still accepted.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeSetter", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeIndicator", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_DateTimeGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  OffsetDataValidation);

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeSetter", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "dateTimeIndicator", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_DateTimeGadgetConnectionDialogItemValidator
            = new(Gadgets.VariableProperty,
                  LinkDialogItemValidation);

    private static ValidationResult OffsetDataValidation(object target, LinkedVariable value) {
        // When offset data is missing or incorrect, device connections are accepted first.
        // Everything else gets the invalid-offset error, with the offset data passed in (it may be
        // null).
        if (!IsCorrectCheck(value, out var offsetData)) {
            if (IsDeviceConnection(value, offsetData, target)) {
                return ValidationResult.OK;
            }

            return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(offsetData);
        }

        var type = offsetData.TypeSection;
        // With correct offset data, the type section must pass the date/time predicate. A null
        // section is reported with a null type name.
        if (type != null && DateTimeGadgetTypePredicate(type)) {
            return ValidationResult.OK;
        }

        return HmiTemplateValidationErrors.CreateInvalidVariableTypeError(type?.GetFullNameIdentifier());
    }

    private static ValidationResult LinkDialogItemValidation(object target, IDialogItemWrapper value) {
        // Items of the controller or dataSource kind pass without any type test.
        if (value is IDialogItemWrapperWithItem validItemWrapper &&
            validItemWrapper.Item.IsAnyItemOf("controller", "dataSource")) {
            return ValidationResult.OK;
        }

        // All other items must hold a date/time variable in either the Type form or the definition
        // form.
        if (!HmiTemplateValidationHelpers.EvaluateIDialogItemVariableTypePredicate(value, DateTimeGadgetTypePredicate, DateTimeGadgetTypePredicate)) {
            return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
        }

        return ValidationResult.OK;
    }

    #endregion DateTimeGadget

    #region String and DT links

    // The string and DT link predicates other gadget sets (159) pass for both the type and the type-definition form

    public static bool StringGadgetTypePredicate(Type type) {
        // True when the base type is a StringType.
        return type.GetTypeBaseType() is StringType;
    }

    /// <summary>
    /// Accepts only DataTypeSection definitions that are string types.
    /// </summary>
    public static bool StringGadgetTypePredicate(ITypeDefinition definition) {
        return definition is DataTypeSection typeSection && typeSection.IsStringType();
    }

    public static bool DtGadgetTypePredicate(Type type) {
        // Only date-and-time base types pass. Plain date, time-of-day and time do not.
        return type.GetTypeBaseType().IsDateTimeVariableType();
    }

    public static bool DtGadgetTypePredicate(ITypeDefinition definition) {
        // The definition form requires a DataTypeSection with an elementary date-and-time kind.
        return definition is DataTypeSection typeSection && typeSection.TryGetElementaryTypeKind(out var kind) && kind.IsDateTimeKind();
    }

    #endregion String and DT links

    #region TextSetter gadget

    public static bool TextGadgetTypePredicate(Type type) {
        type = type.GetTypeBaseType();
        // Text setters accept strings, integer, real and enumerated types, but not bool.
        return type is StringType || type.IsIntegerVariableType() || type.IsRealVariableType() ||
            type.IsEnumeratedType();
    }

    public static bool TextGadgetTypePredicate(DataTypeSection typeSection) {
        if (typeSection.IsStringType()) {
            return true;
        }

        if (typeSection.IsEnumType()) {
            return true;
        }

        if (typeSection.TryGetElementaryTypeKind(out var kind) && (kind.IsIntegerKind() || kind.IsRealKind())) {
            return true;
        }

        return false;
    }

    public static bool TextGadgetTypePredicate(RuntimeType type) {
        var baseType = type.GetBaseType();
        // The runtime form accepts an enum or a numeric type other than bool. A string runtime
        // type does not pass.
        return baseType is IEnumType || baseType.IsNumericExcludeBool();
    }

    public static bool TextGadgetTypePredicate(ITypeDefinition definition) {
        // Tests RuntimeType before DataTypeSection. Any other definition fails.
        if (definition is RuntimeType runtimeType) {
            return TextGadgetTypePredicate(runtimeType);
        }

        if (definition is DataTypeSection typeSection) {
            return TextGadgetTypePredicate(typeSection);
        }

        return false;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "textSetter", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_TextSetterGadgetLinkedVariableValidator
            = new(Gadgets.VariableProperty,
                  CreateDefaultLinkedVariableValidator(TextGadgetTypePredicate));

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "textSetter", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_TextSetterGadgetDialogItemValidator
            = new(Gadgets.VariableProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(TextGadgetTypePredicate, TextGadgetTypePredicate));

    #endregion TextSetter gadget

    #region Chart gadget

    /// <summary>
    /// The chart's variables are validated as a collection of LinkedVariable taken from
    /// ChartMappingsProperty. The dialog filter below uses the value indicator predicates for each
    /// series variable.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "chart", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<IEnumerable<LinkedVariable>> m_ChartMappingsVariableLinkedVariableValidator
            = new(Gadgets.ChartMappingsProperty,
                  ChartVariableValidation,
                  true);

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "chart", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly
        ValidatorImplementation<IDialogItemWrapper> m_ChartMappingsVariableDialogItemValidator
            = new(Gadgets.ChartMappingsProperty,
                  HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(ValueIndicatorGadgetTypePredicate,
                                                                                ValueIndicatorGadgetTypePredicate),
                  true);

    private static ValidationResult ChartVariableValidation(object target, IEnumerable<LinkedVariable> values) {
        // Reads the mappings from the target rather than from the values argument. Without
        // mappings or series there is nothing to pair the variables with, so the rule is Ignored.
        var chartMappings = Gadgets.ChartMappingsProperty.Get(target);
        if (chartMappings == null) {
            return ValidationResult.Ignored;
        }

        if (!TryGetArray(chartMappings.SeriesCollection, out ChartSeriesDefinition[] series) || series.Length == 0) {
            return ValidationResult.Ignored;
        }

        int index = 0;
        ValidationResult result = ValidationResult.OK;
        foreach (var value in values) {
            // The index counts the variables seen, starting at 1, and pairs the i-th variable with
            // series[i - 1] in the warning text.
            index++;
            // The first variable with missing or incorrect offset data stops the check with an
            // error.
            if (!IsCorrectCheck(value, out var offset)) {
                return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(offset);
            }

            var type = offset.TypeSection;
            if (type != null && ValueIndicatorGadgetTypePredicate(type)) {
                // A zero HistoryId gives a warning naming the variable path and its series, or an
                // empty name when the index is past the series list. A later variable with a zero
                // history id replaces that warning whenever the stored result's level is below
                // Error.
                if (value.HistoryId == 0 && result.Level < ValidationResult.Levels.Error) {
                    result = ValidationResult.CreateWarning(SH.Format(
                                                                HmiGraphicTemplateExportErrors.NoVariableHistoryIdOnSeries,
                                                                value.GetVariablePath(),
                                                                index <= series.Length ? series[index - 1].Name : string.Empty));
                }

                // A variable with a valid type moves on to the next one. A type that fails the
                // predicate returns the invalid-type error at once.
                continue;
            }

            return HmiTemplateValidationErrors.CreateInvalidVariableTypeError(type?.GetFullNameIdentifier());
        }

        // Fewer variables than series is an invalid-offset error with no offset data. Example: two
        // variables for three series fails, while more variables than series passes.
        if (index < series.Length) {
            return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(null);
        }

        return result;
    }

    #endregion Chart gadget

    /// <summary>
    /// For five analog kinds, the linked variable's type is checked against the stored min, max and
    /// step values.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogMeter", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "analogsetter", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "slider", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "textSetter", OffsetDataValidatorKey)]
    private static readonly
        ValidatorImplementation<LinkedVariable> m_AnalogGadgetOffsetDataValidator_MinMaxStep
            = new(Gadgets.VariableProperty,
                  MinMaxStepTypeRangeValidation,
                  true);

    private static ValidationResult MinMaxStepTypeRangeValidation(object target, LinkedVariable value) {
        // Missing or incorrect offset data is left to the linked-variable validators, so this rule
        // is Ignored.
        if (!IsCorrectCheck(value, out var offsetData)) {
            return ValidationResult.Ignored;
        }

        var type = offsetData.TypeSection;
        if (type != null) {
            // The type must pass at least one of the analog setter, real TPG or slider predicates.
            // Any other type is Ignored.
            if (AnalogSetterGadgetTypePredicate(type) ||
                RealTpgGadgetTypePredicate(type) ||
                SliderGadgetTypePredicate(type)) {
                // Bool sections pass the analog setter predicate but have no meaningful range, so
                // min, max and step are not checked for them.
                if (type.TryGetElementaryTypeKind(out var kind) &&
                    kind.IsBoolKind()) {
                    return ValidationResult.Ignored;
                }

                return HmiTemplateValidationHelpers.MinMaxStepOffsetTypeValidationImplementation(target,
                                                                                                 type,
                                                                                                 Gadgets.MinValueProperty,
                                                                                                 Gadgets.MaxValueProperty,
                                                                                                 Gadgets.StepValueProperty);
            }
        }

        return ValidationResult.Ignored;
    }

    #region TPG

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgbool", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgint", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", OffsetDataValidatorKey)]
    private static readonly ValidatorImplementation<IEnumerable<LinkedVariable>> m_TpgValueOffsetDataValidator
    = new(Gadgets.TpgValueLinkProperty, TpgValueOffsetDataValidation);

    private static ValidationResult TpgValueOffsetDataValidation(object target, IEnumerable<LinkedVariable> values) {
        // Passes when at least one link in the collection has correct offset data. A null
        // collection, an empty one (Any is false) or one with only incorrect links gives the TPG
        // inner-link error.
        if (values == null || !values.Any(v => IsCorrectCheck(v, out _))) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.UnableToWriteTPGInnerLinks);
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgbool", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgint", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", OffsetDataValidatorKey)]
    private static readonly ValidatorImplementation<IEnumerable<LinkedVariable>> m_TpgOutputOffsetDataValidator
        = new(Gadgets.TpgOutputLinkProperty, TpgOutputValueOffsetDataValidation);

    private static ValidationResult TpgOutputValueOffsetDataValidation(object target, IEnumerable<LinkedVariable> values) {
        // Same rule applied to the TPG output links.
        if (values == null || !values.Any(v => IsCorrectCheck(v, out _))) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.UnableToWriteTPGInnerLinks);
        }

        return ValidationResult.OK;
    }

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgbool", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgint", OffsetDataValidatorKey)]
    [PropertyValueValidatorMetadata(typeof(GadgetBase), "tpgreal", OffsetDataValidatorKey)]
    private static readonly ValidatorImplementation<IEnumerable<LinkedVariable>> m_TpgDefaultValueOffsetDataValidator
        = new(Gadgets.TpgDefaultValueLinkProperty, TpgDefaultValueOffsetDataValidation);

    private static ValidationResult TpgDefaultValueOffsetDataValidation(object target, IEnumerable<LinkedVariable> values) {
        // Same rule applied to the TPG default-value links.
        if (values == null || !values.Any(v => IsCorrectCheck(v, out _))) {
            return ValidationResult.CreateError(HmiTemplateValidationErrors.UnableToWriteTPGInnerLinks);
        }

        return ValidationResult.OK;
    }

    #endregion TPG

    private static Func<object, LinkedVariable, ValidationResult> CreateDefaultLinkedVariableValidator(Func<DataTypeSection, bool> typeSectionPredicate,
                                                                                                       bool ignoreEmptyLink = false) {
        // Returns a closure that captures the predicate and the flag, so each registration above
        // gets its own validator delegate.
        return (target, value) => {
            if (!IsCorrectCheck(value, out var offsetData)) {
                // The flag only skips links that have no offset data at all (a null link or null
                // OffsetData). Offset data that is present but incorrect is still an error.
                if (offsetData == null && ignoreEmptyLink) {
                    return ValidationResult.Ignored;
                }

                return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(offsetData);
            }

            var typeSection = offsetData.TypeSection;
            if (typeSection != null && typeSectionPredicate(typeSection)) {
                return ValidationResult.OK;
            }

            // A null type section, or one that fails the predicate, is reported by its full name,
            // or with null when there is no section.
            return HmiTemplateValidationErrors.CreateInvalidVariableTypeError(typeSection?.GetFullNameIdentifier());
        };
    }

    private static bool IsDeviceConnection(LinkedVariable value, HmiOffsetData data, object target) {
        // A device connection is considered only when there is no offset data. A link with offset
        // data, even incorrect offset data, never qualifies here.
        if (value == null || data != null) {
            return false;
        }

        var link = value.HmiLinkBase;
        // A DeviceLink that is not also an IHmiChainLink counts as a device connection wherever
        // the gadget is placed.
        if (link is DeviceLink && !(link is IHmiChainLink)) {
            return true;
        }

        // An RTC link counts only on a gadget whose parent is an hmi_graphic_template item of a
        // type other than Gadget.
        if (link is DeviceRTCLink && target is GadgetBase gadget) {
            var parent = gadget.ParentItem;
            if (parent.IsItem("hmi_graphic_template") &&
                HmiGraphicTemplateItemProperties.TypeProperty.Get(parent) != HmiTemplateType.Gadget) {
                return true;
            }
        }

        return false;
    }

    public static bool IsCorrectCheck(LinkedVariable linkedVariable, out HmiOffsetData offsetData) {
        // For a null link the out value stays null. Otherwise it is set even when not correct,
        // which lets callers tell missing offset data from incorrect offset data.
        offsetData = null;
        if (linkedVariable != null) {
            offsetData = linkedVariable.OffsetData;
        }

        return offsetData != null && offsetData.IsCorrect;
    }

    public static bool TryGetArray<T>(IEnumerable<T> enumerable, out T[] array) {
        // A null sequence gives false and a null array. An empty sequence gives true with an empty
        // array, so callers still have to test Length.
        if (enumerable == null) {
            array = null;
            return false;
        }

        // ToArray enumerates the sequence once, so later reads of the array do not enumerate the
        // source again.
        array = enumerable.ToArray();
        return true;
    }
}
