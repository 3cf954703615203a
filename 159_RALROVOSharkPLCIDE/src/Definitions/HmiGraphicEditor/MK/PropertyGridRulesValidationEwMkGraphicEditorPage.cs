/*
 * Registers three property validators as MEF exports, each tagged with metadata naming the owning
 * type, an optional template kind and a validator group. Two apply to template items: brightness
 * is range-checked and the time interval is accepted as is. The third checks pin variables on
 * graphic editor pages through a link-dialog predicate built from the string gadget type
 * predicate.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;

public static class PropertyGridRulesValidationEwMkGraphicEditorPage
{
    /// <summary>
    /// Values above 100 return an error whose message includes the value, so 150 fails while 100
    /// returns OK.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(Item), "hmi_graphic_template", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly ValidatorImplementation<uint> m_DateGadgetConnectionValidator = new(
        EwMkGraphicTemplateItemProperties.BrightnessProperty, delegate (object target, uint value)
        {
            if (value < 0
            || value > 100)
                return ValidationResult.CreateError(string.Format(GT._("Value '{0}' is out of range.\nBrigtness value must be in range 0 to 100."), value));
            return ValidationResult.OK;
        }, true);

    /// <summary>
    /// Accepts every time interval value and still registers a validator for that property.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(Item), "hmi_graphic_template", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
    private static readonly ValidatorImplementation<uint> m_TimeIntervalValidator = new(
        EwMkGraphicTemplateItemProperties.TimeIntervalProperty, delegate { return ValidationResult.OK; }, true);

    /// <summary>
    /// Unlike the others, this uses no template kind and the link-dialog target filter group.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(GraphicEditorPage), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
    private static readonly ValidatorImplementation<SelectVariableDialog.Wrappers.IDialogItemWrapper> m_PinVariableValidator = new(
        EwMkGraphicEditorPageProperties.PinVariableProperty,
        HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(
                PropertyGridRulesValidationGadgetBase.StringGadgetTypePredicate,
                PropertyGridRulesValidationGadgetBase.StringGadgetTypePredicate),
        false
    );
}
