/*
 * Exports a DefaultGadgetVariableTypeValidator for the text setter gadget, registered for FbdNode
 * and VariableModel targets in the default validator group. It pairs the gadget definition with
 * TextSetterPredicate, so the string-only rule is defined once and shared with the Link
 * validators.
 */
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor;
using RALROVO.SharkPLC.Compiler.STLib;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor.Gadgets.One;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.Gadgets.One.Valiadtion
{
    public static class PropertyGridRulesValidationTextGadgetsHmiEditor
    {

        /// <summary>
        /// Checks that variable types are supported by each gadget
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly PropertyValueValidatorBase<IHmiTextGadgetDefinition> m_TextSetterDefaultGadget =
            new DefaultGadgetVariableTypeValidator(HmiTextGadgetDefinitions.TextSetterGadget, PropertyGridRulesValidationTextGadgets.TextSetterPredicate);
    }
}
