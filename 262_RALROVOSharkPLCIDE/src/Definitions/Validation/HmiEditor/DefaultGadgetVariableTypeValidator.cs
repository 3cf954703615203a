/*
 * Checks whether a text gadget chosen as a property value fits its variable. Each instance watches
 * one gadget definition: Validate resolves the variable type from an FBD node or variable model,
 * asks the supplied predicate whether it is acceptable, and otherwise reports an unsupported-value
 * error naming the gadget.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor
{
    public class DefaultGadgetVariableTypeValidator : PropertyValueValidatorBase<IHmiTextGadgetDefinition>
    {
        private IHmiTextGadgetDefinition m_TargetDefinition;
        private Func<RALROVO.SharkPLC.Compiler.STLib.Type, bool> m_TypePredicate;

        public DefaultGadgetVariableTypeValidator(IHmiTextGadgetDefinition targetDefinition,
            Func<RALROVO.SharkPLC.Compiler.STLib.Type, bool> typePredicate)
            : base(HmiTextTemporaryProperties.DefaultTextGadget)
        {
            m_TargetDefinition = targetDefinition;
            m_TypePredicate = typePredicate;
        }

        public override bool CaresAboutTarget => true;

        public override ValidationResult Validate(object target, IHmiTextGadgetDefinition value)
        {
            // Interface comparison is by reference, so only the exact definition given to the
            // constructor is checked; other values are ignored.
            if (value != m_TargetDefinition)
                return ValidationResult.Ignored;

            RALROVO.SharkPLC.Compiler.STLib.Type variableType = null;

            if (target is FbdNode fbdNode) {
                if (fbdNode.VariableRef != null) {
                    // A reference whose element is not a Variable leaves the type null.
                    if (fbdNode.VariableRef.Element is RALROVO.SharkPLC.Compiler.STLib.Variable variable) variableType = variable.Type;
                } else
                    variableType = fbdNode.GetVariableType();
            }
            else if (target is VariableModel variableModel) {
                variableType = variableModel.Type as RALROVO.SharkPLC.Compiler.STLib.Type;
            }

            // The predicate also receives null when no type was resolved, including for targets of
            // any other kind, so it must handle null.
            if (m_TypePredicate(variableType))
                return ValidationResult.OK;

            return HmiTemplateValidationErrors.CreateUnsupportedValueError(value.Name);
        }
    }
}
