/*
 * State-mapping dialog for color mappings that plugs the shared GraphicStatesMappingValidator into
 * the base dialog. ValidateStateMappings turns a reported failure into a localized ErrorMessage
 * and clears HasResult and Result, so the dialog holds no result. A null validator result leaves
 * all three untouched.
 */
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class TpgStateMappingsDialog : StateMappingsDialogBase<HmiGraphicStateMappings, HmiGraphicStateMapping, TpgStateMappingView>
    {
        public TpgStateMappingsDialog(HmiGraphicStateMappings stateMappings, IEnumerable<TypeNumberRangeInfo> typeRanges,
            IEnumerable<StateMappingType> mappingTypes, Func<HmiGraphicStateMappings, ValidationResult> extraValidationMethod,
            bool isDefaultValueVisible, bool isUnknownValueVisible, bool isMappingTypeVisible = true)
            : base(stateMappings, typeRanges, mappingTypes, extraValidationMethod, isDefaultValueVisible, isUnknownValueVisible, isMappingTypeVisible)
        {
        }

        protected override void ValidateStateMappings(HmiGraphicStateMappings stateMappings)
        {
            // Checks the mappings against the type ranges given to the constructor.
            var validateResult = GraphicStatesMappingValidator.Current.Validate(stateMappings, TypeRanges);
            if (validateResult != null)
            {
                switch (validateResult.Kind)
                {
                    case StateMappingsErrorKind.DuplicateValue:
                        // Example: three mappings that share the value 5 produce "3 mappings have
                        // the same value: 5".
                        ErrorMessage = SH.Format(GT._("{0} mappings have the same value: {1}"), validateResult.DuplicityCount.Value, validateResult.Value);
                        HasResult = false;
                        Result = null;
                        return;

                    case StateMappingsErrorKind.OutOfRangeValue:
                        // Example: a value of 300 for a type ranging from 0 to 255 is reported
                        // with the type name and both bounds.
                        ErrorMessage = SH.Format(GT._("Value {0} is out of range. Valid values of type '{1}' are from {2} to {3}."), validateResult.Value,
                            validateResult.TypeName.Value, validateResult.MinValue, validateResult.MaxValue);
                        HasResult = false;
                        Result = null;
                        return;
                    case StateMappingsErrorKind.Other:
                        // The first text from DuplicitiesTexts becomes the whole message; First
                        // throws if that list is empty.
                        ErrorMessage = validateResult.DuplicitiesTexts.First();
                        HasResult = false;
                        Result = null;
                        return;
                    case StateMappingsErrorKind.DecimalValue:
                        // The offending entry, taken from the first DuplicitiesTexts text, is
                        // named inside the localized message.
                        ErrorMessage = SH.Format(GT._("Only non-decimal values are allowed for non-decimal variables ({0})."), validateResult.DuplicitiesTexts.First());
                        HasResult = false;
                        Result = null;
                        return;

                    default:
                        // An unrecognized kind throws instead of letting the mappings pass
                        // unchecked.
                        throw new Exception("Unknown error type: "+validateResult.Kind);
                }
            }
        }
    }
}
