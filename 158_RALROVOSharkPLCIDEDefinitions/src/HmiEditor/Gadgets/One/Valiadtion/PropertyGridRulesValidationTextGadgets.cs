/*
 * Restricts the text setter's Link property to string-typed variables. Two validators are exported
 * through MEF and share TextSetterPredicate and one error result. One checks IDialogItemWrapper
 * items in the link dialog filter group, and the other checks the stored HmiLinkBase link in the
 * default group. The HmiEditor default gadget validator uses TextSetterPredicate as well.
 */
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using System.ComponentModel.Composition;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.Gadgets.One.Valiadtion
{
    public static class PropertyGridRulesValidationTextGadgets
    {
        /// <summary>
        /// This is the single type rule for the gadget: only types for which IsStringType is true
        /// are accepted.
        /// </summary>
        public static bool TextSetterPredicate(Type type)
        {
            return type.IsStringType();
        }

        /// <summary>
        /// The error is created once, when the class initializes, and both validators return this
        /// same instance.
        /// </summary>
        private static readonly ValidationResult m_InvalidVariableTypeError = ValidationResult.CreateError(GT._("Invalid variable type"));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(TextSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_DigitalGadgetDialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>(
                RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.Link,
                (target, value) =>
                {
                    // A dialog item passes or fails only on whether its variable type is a string
                    // type.
                    Type variableType = value.GetVariableType();
                    if(TextSetterPredicate(variableType))
                        return ValidationResult.OK;
                    else
                        return m_InvalidVariableTypeError;
                });

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(TextSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_TextSetterGadgetHmiLinkValidator
            = new ValidatorImplementation<HmiLinkBase>(
                RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.Link,
                (target, value) =>
                {
                    Type variableType;
                    // If the type resolves, a non-string type fails and a null type passes; if it
                    // does not resolve, the link fails unless it is null, so an empty Link is
                    // allowed.
                    if(LinkHelpers.TryGetVariableType(value, out variableType))
                    {
                        if(variableType != null && !TextSetterPredicate(variableType))
                            return m_InvalidVariableTypeError;
                    }
                    else
                    {
                        if(value != null)
                            return m_InvalidVariableTypeError;
                    }
                    return ValidationResult.OK;
                });
    }
}
