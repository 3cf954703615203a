/*
 * Holds property-value validators for HMI editor pages, each exported through MEF as
 * PropertyValueValidatorBase and pairing one property with a lambda that returns a
 * ValidationResult. The user-group validator first checks that the group id exists. When both a
 * platform and a target device are supplied, it also requires that at least one user on that
 * device has the group in its read or read-write lists. Two validators share the variable property
 * of a mirrored page: one accepts any of three dialog item kinds whatever the template is, and the
 * other narrows the accepted kind by the type of the referenced template.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.IDE.Core.Service;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor
{
    static class PropertyGridRulesValidationGraphicEditorPageBase
    {
        #region CompositionContracts
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GraphicEditorPageBase), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        #endregion
        private static readonly DeployPlatformSensitivePropertyValueValidator<int> m_userGroup = new DeployPlatformSensitivePropertyValueValidator<int>(
        GraphicEditorPageBaseProperties.UserGroupProperty,
        (target, value, platform, targetDevice) =>
        {
            // An id with no matching group is an error before any platform check, so it is
            // reported even when no device is selected.
            var group = GroupsEditorHelpers.GetGroupById(value);
            if (group == null)
            {
                return ValidationResult.CreateError(HmiGraphicTemplateExportErrors.InvalidUserGroupOnPage);
            }

            // Without both a platform and a target device there is nothing to compare the group
            // against, so an existing group falls through to OK.
            if (platform != null)
            {
                if (targetDevice != null)
                {
                    var users = UserRightsExporter.GetUsers(targetDevice);
                    // The scan returns OK at the first user whose read or read-write list holds
                    // the group, and reaches the unused-group error only after every user fails; a
                    // device with no users gives that error at once. Example: value 3, user with
                    // read [1, 2] and read-write [3] passes on the read-write scan.
                    foreach (var user in users)
                    {
                        var readGroups = GroupsEditorHelpers.GetGroupIdList(user.ReadGroups);
                        // A list holding only -1 matches any group, but a -1 mixed with other ids
                        // is compared as an ordinary id.
                        if (readGroups.Count == 1 && readGroups[0] == -1)
                        {
                            return ValidationResult.OK; // -1 = all access rights
                        }

                        for (int readGroupIndex = 0; readGroupIndex < readGroups.Count; readGroupIndex++)
                        {
                            if (readGroups[readGroupIndex] == value)
                            {
                                return ValidationResult.OK;
                            }
                        }

                        // The read-write list follows the same rules as the read list, including
                        // the single -1 case.
                        var readWriteGroups = GroupsEditorHelpers.GetGroupIdList(user.ReadWriteGroups);
                        if (readWriteGroups.Count == 1 && readWriteGroups[0] == -1)
                        {
                            return ValidationResult.OK; // -1 = all access rights
                        }
                        for (int readWriteGroupIndex = 0; readWriteGroupIndex < readWriteGroups.Count; readWriteGroupIndex++)
                        {
                            if (readWriteGroups[readWriteGroupIndex] == value)
                            {
                                return ValidationResult.OK;
                            }
                        }
                    }
                    // Reached only when the group exists and the device has users, but none of
                    // them reference the group.
                    return ValidationResult.CreateError(HmiGraphicTemplateExportErrors.UnusedUserGroupOnPage);
                }
            }
            
            return ValidationResult.OK;
        },
        coerceOnInvalid: true);

        #region CompositionContracts
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(MirroredGraphicEditorPage), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        #endregion
        /// <param name="HmiTemplateGadgetDialogItemValidator">
        /// HMI template item selector in the variable selection dialog must be:
        /// <para/> - standard FB instance (<see cref="DialogItemWrapperWithItem" /> is an instance of standard FB)
        /// <para/> - data source program (<see cref="DataSourceProgramWrapper" />)
        /// <para/> - program instance (<see cref="ProgramWrapper" />)
        /// <para/> for more details see: <see cref="PropertyGridRulesValidationHmiBaseAdditional.m_HmiTemplateGadgetDialogItemValidator" />
        /// </param>
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_HmiTemplateGadgetDialogItemValidator_Invariant = new ValidatorImplementation<IDialogItemWrapper>(
            MirroredGraphicEditorPageProperties.VariableProperty,
            (target, value) =>
            {
                // Checking the wrapper kind first means the type-based fallback below is evaluated
                // only for other wrappers.
                if (value is IDialogItemWrapperWithItem)
                {
                    return ValidationResult.OK;  //standard FB instance (`FunctionBlockType`)
                }

                if (value is DataSourceProgramWrapper || value is ProgramWrapper)
                {
                    return ValidationResult.OK; //data source FB, program
                }

                // The fallback inspects the variable's type or its definition: either a function
                // block type or an FB section is accepted, provided IsTPG is false for it.
                if (HmiTemplateValidationHelpers.EvaluateIDialogItemVariableTypePredicate(value,
                    type => type is FunctionBlockType && !type.IsTPG(),
                    definition => definition is FBSection fBSection && !fBSection.IsTPG()))
                {
                    return ValidationResult.OK;
                }

                // Unlike the template-specific validator sharing this property, this one is built
                // with coerceOnInvalid false.
                return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
            },
            coerceOnInvalid: false);

        #region CompositionContracts
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(MirroredGraphicEditorPage), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        #endregion
		private static readonly ValidatorImplementation<IDialogItemWrapper> m_HmiTemplateGadgetDialogItemValidator_TemplateSpecific = new ValidatorImplementation<IDialogItemWrapper>(
			MirroredGraphicEditorPageProperties.VariableProperty,
			(target, value) =>
			{
				// With no template chosen, or a reference that does not resolve to an
				// HmiGraphicTemplate document, the value is accepted, leaving the invariant
				// validator as the only check.
				ItemReference templateReference = MirroredGraphicEditorPageProperties.GraphicalTemplateProperty.Get(target)?.TemplateReference;
				if (templateReference == null)
				{
					return ValidationResult.OK;
				}
				HmiGraphicTemplate hmiGraphicTemplate = templateReference.Element?.GetDocument() as HmiGraphicTemplate;
				if (hmiGraphicTemplate == null)
				{
					return ValidationResult.OK;
				}
				// Standard templates accept only non-TPG function block variables, RootCode
				// templates accept only program wrappers, and Gadget templates accept only item
				// wrappers. Invalid accepts nothing, and any other enum value is accepted.
				switch (hmiGraphicTemplate.TemplateType)
				{
					case HmiTemplateType.Standard:
						if (HmiTemplateValidationHelpers.EvaluateIDialogItemVariableTypePredicate(value,
							type => type is FunctionBlockType && !type.IsTPG(),
							definition => definition is FBSection fBSection && !fBSection.IsTPG()))
						{
							return ValidationResult.OK;
						}

						break;
					case HmiTemplateType.RootCode:
						if (value is DataSourceProgramWrapper || value is ProgramWrapper)
						{
							return ValidationResult.OK;
						}

						break;
					case HmiTemplateType.Gadget:
						if (value is IDialogItemWrapperWithItem)
						{
							return ValidationResult.OK;
						}

						break;
					case HmiTemplateType.Invalid:
						break;
					default:
						return ValidationResult.OK;
				}

				return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
			},
			coerceOnInvalid: true);
    }
}
