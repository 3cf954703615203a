/*
 * Registers validators for a text gadget definition property through Export attributes of type
 * PropertyValueValidatorBase. Nine of them pair one gadget definition from
 * HmiTextGadgetDefinitions with a predicate over a type, and they are attached to FbdNode and
 * VariableModel with a null key in the default validator group. The last validator instead targets
 * Item values keyed controller, dataSource and codeunit, and checks
 * HmiTextTemporaryProperties.DefaultTextGadget directly. The fields are private static readonly
 * and are reached only through their attributes.
 */
using System.ComponentModel.Composition;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor
{
    /// <summary>
    /// Validacni pravidla pro properties ve vlastnostech elementu v projektu
    /// </summary>
    public static class PropertyGridRulesValidationTextGadgetsHmiEditor
    {
        /// <summary>
        /// Validator for the alarm status gadget; AlarmPredicate from
        /// PropertyGridRulesValidationTextGadgets decides which types it accepts.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_AlarmStatusDefaultGadget = new DefaultGadgetVariableTypeValidator(HmiTextGadgetDefinitions.AlarmStatusGadget, PropertyGridRulesValidationTextGadgets.AlarmPredicate);

        /// <summary>
        /// The setter and the indicator share AnalogGadgetPredicate, so changing that predicate
        /// changes both validators.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_AnalogSetterDefaultGadget = new DefaultGadgetVariableTypeValidator(HmiTextGadgetDefinitions.AnalogSetterGadget, PropertyGridRulesValidationTextGadgets.AnalogGadgetPredicate);

        /// <summary>
        /// Uses the same predicate as the analog setter above.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_AnalogIndicatorDefaultGadget = new DefaultGadgetVariableTypeValidator(HmiTextGadgetDefinitions.AnalogIndicatorGadget, PropertyGridRulesValidationTextGadgets.AnalogGadgetPredicate);

        /// <summary>
        /// The digital setter and indicator share DigitalGadgetPredicate in the same way.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_DigitalSetterDefaultGadget = new DefaultGadgetVariableTypeValidator(HmiTextGadgetDefinitions.DigitalSetterGadget, PropertyGridRulesValidationTextGadgets.DigitalGadgetPredicate);

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_DigitalIndicatorDefaultGadget = new DefaultGadgetVariableTypeValidator(HmiTextGadgetDefinitions.DigitalIndicatorGadget, PropertyGridRulesValidationTextGadgets.DigitalGadgetPredicate);

        /// <summary>
        /// Each TPG gadget kind (Bool, Int, Real) has its own predicate, unlike the shared analog
        /// and digital ones.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_BoolTPGDefaultGadget = new DefaultGadgetVariableTypeValidator(HmiTextGadgetDefinitions.BoolTPGGadget, PropertyGridRulesValidationTextGadgets.BoolTPGPredicate);

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_IntTPGDefaultGadget = new DefaultGadgetVariableTypeValidator(HmiTextGadgetDefinitions.IntTPGGadget, PropertyGridRulesValidationTextGadgets.IntTPGPredicate);

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_RealTPGDefaultGadget = new DefaultGadgetVariableTypeValidator(HmiTextGadgetDefinitions.RealTPGGadget, PropertyGridRulesValidationTextGadgets.RealTPGPredicate);

        /// <summary>
        /// The template gadget has no shared predicate; its rule is written inline below.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_HmiTemplate_StType = new DefaultGadgetVariableTypeValidator(HmiTextGadgetDefinitions.HmiTemplateGadget, type => {
            // Both conditions are required. A function block type for which IsTPG() is true gives
            // false, and any type that is not a function block gives false.
            if (type is FunctionBlockType && !type.IsTPG())
                return true;
                
            return false;
        });

        /// <summary>
        /// Unlike the others, this validator targets Item values matched by the strings controller,
        /// dataSource and codeunit, and it checks the temporary DefaultTextGadget property instead
        /// of a variable's type.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(Item), "controller", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(Item), "dataSource", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(Item), "codeunit", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_HmiTemplate_Items = new ValidatorImplementation<IHmiTextGadgetDefinition>(
            HmiTextTemporaryProperties.DefaultTextGadget, (target, value) => {
                // Only the template gadget yields OK. Any other definition, including null, gives
                // Ignored rather than an error.
                return (value == HmiTextGadgetDefinitions.HmiTemplateGadget) ? ValidationResult.OK : ValidationResult.Ignored;
            }, true
        );
    }
}
