/*
 * Turns the result of the shared state-mapping validator into a dialog error. Validation runs on
 * the mappings against the dialog's type ranges. A null result leaves the dialog state untouched.
 * Each known error kind sets a localized message and clears HasResult and Result, so no mapping
 * set is returned.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{

	public class StateMappingsDialog : StateMappingsDialogBase<StateMappings, StateMapping, StateMappingView>
    {
		public StateMappingsDialog(StateMappings stateMappings, IEnumerable<TypeNumberRangeInfo> typeRanges, IEnumerable<StateMappingType> mappingTypes, System.Func<StateMappings, ValidationResult> extraValidationMethod, bool isDefaultValueVisible, bool isUnknownValueVisible) : base(stateMappings, typeRanges, mappingTypes, extraValidationMethod, isDefaultValueVisible, isUnknownValueVisible)
		{
		}

        protected override void ValidateStateMappings(StateMappings stateMappings)
		{
		    var result = StateMappingsValidator.Current.Validate(stateMappings, TypeRanges);
            // A null result means the mappings passed, and ErrorMessage, HasResult and Result keep
            // the values they already had.
            if (result != null)
            {
                switch(result.Kind)
                {
                    case StateMappingsErrorKind.DuplicateValue:
				        // DuplicityCount is nullable and is read with .Value, so the validator
				        // must fill it for this kind; for example, three mappings sharing value 5
				        // read "3 mappings have the same value: 5".
				        ErrorMessage = SH.Format(GT._("{0} mappings have the same value: {1}"), result.DuplicityCount.Value, result.Value);
                        HasResult = false;
                        Result = null;
                        break;
                    case StateMappingsErrorKind.OutOfRangeValue:
				        ErrorMessage = SH.Format(GT._("Value {0} is out of range. Valid values of type '{1}' are from {2} to {3}."), result.Value, result.TypeName, result.MinValue, result.MaxValue);
                        HasResult = false;
                        Result = null;
                        break;
                    case StateMappingsErrorKind.Other:
                        // Other and DecimalValue both show only the first entry of
                        // DuplicitiesTexts, which must hold at least one item or First throws.
                        ErrorMessage = result.DuplicitiesTexts.First();
                        HasResult = false;
                        Result = null;
                        break;
                    case StateMappingsErrorKind.DecimalValue:
                        ErrorMessage = SH.Format(GT._("Only non-decimal values are allowed for non-decimal variables ({0})."), result.DuplicitiesTexts.First());
                        HasResult = false;
                        Result = null;
				        break;
                    default:
                        // A StateMappingsErrorKind with no case here ends validation with an
                        // exception instead of passing silently.
                        throw new System.Exception("Unknown error type: " + result.Kind.ToString());
                }
            }
		}
    }
}
