/*
 * Defines property-value validators for IEC 104 data point parameters, each exported through MEF
 * as a PropertyValueValidatorBase whose metadata names the type it applies to. Four validators
 * check that the offset nodes for the mapped, comm-error, timestamp and flags variables resolve,
 * and share one key in their metadata. The others warn about threshold truncation and check a
 * variable's base type against the chosen ASDU type. Two private helpers build the
 * unresolved-variable error and extract an STLib type from a VariableModel target.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	public static class PropertyGridRulesValidationIec104
	{
		/// <summary>
		/// Metadata key shared by the four offset-node validators below.
		/// </summary>
		public const string OffsetDataValidatorKey = "RALROVO.SharkPLC.IDE.Definitions.Validation.Iec104.OffsetDataTarget";

		private static ValidationResult CreateUnresolvedVariableError(string fullPath)
		{
			return ValidationResult.CreateError(SH.Format(GT._("Failed to resolve variable '{0}'"), fullPath));
		}

		/// <summary>
		/// Succeeds only when the target is a VariableModel whose Type is an STLib Type; in every
		/// other case the out value is null and the result is false.
		/// </summary>
		private static bool TryGetVariableType(object target, out Compiler.STLib.Type type)
		{
			var varModel = target as VariableModel;

			if(varModel != null)
			{
				type = varModel.Type as Compiler.STLib.Type;

				if(type != null)
					return true;
			}

			type = null;
			return false;
		}

		/// <summary>
		/// The mapped variable is checked for every data point, with no ASDU-type condition and no
		/// exception for an empty node.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(Iec608705104DataPointParameters), null, OffsetDataValidatorKey)]
		private static readonly PropertyValueValidatorBase<OffsetNode> m_MappedVariableOffsetValidation =
			new ValidatorImplementation<OffsetNode>(
				Iec608705104DataPointParameters.MappedVariableProperty,
				(target, value) => value.IsResolved ? ValidationResult.OK : CreateUnresolvedVariableError(value.GetFullPathEscaped()));

		/// <summary>
		/// Returns Ignored unless the point's ASDU type is a comm-error type; an empty node is
		/// accepted, and any other node must resolve.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(Iec608705104DataPointParameters), null, OffsetDataValidatorKey)]
		private static readonly PropertyValueValidatorBase<OffsetNode> m_CommErrorVariableOffsetValidation =
			new ValidatorImplementation<OffsetNode>(
				Iec608705104DataPointParameters.CommErrorVariableProperty,
				(target, value) =>
					Iec104Helpers.IsCommErrorType(Iec608705104DataPointParameters.TypeProperty.Get(target)) ? (value.IsEmpty || value.IsResolved ? ValidationResult.OK : CreateUnresolvedVariableError(value.GetFullPathEscaped())) : ValidationResult.Ignored);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(Iec608705104DataPointParameters), null, OffsetDataValidatorKey)]
		private static readonly PropertyValueValidatorBase<OffsetNode> m_TimestampVariableOffsetValidation =
			new ValidatorImplementation<OffsetNode>(
				Iec608705104DataPointParameters.TimestampVariableProperty,
				(target, value) =>
					Iec104Helpers.IsTimeType(Iec608705104DataPointParameters.TypeProperty.Get(target)) ? (value.IsEmpty || value.IsResolved ? ValidationResult.OK : CreateUnresolvedVariableError(value.GetFullPathEscaped())) : ValidationResult.Ignored);

		/// <summary>
		/// Unlike the comm-error and timestamp validators, this one has no IsEmpty shortcut, so
		/// when the ASDU type needs flags the node must report itself as resolved.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(Iec608705104DataPointParameters), null, OffsetDataValidatorKey)]
		private static readonly PropertyValueValidatorBase<OffsetNode> m_FlagsVariableOffsetValidation =
			new ValidatorImplementation<OffsetNode>(
				Iec608705104DataPointParameters.FlagsVariableProperty,
				(target, value) =>
					Iec104Helpers.IsFlagsVariableType(Iec608705104DataPointParameters.TypeProperty.Get(target)) ? (value.IsResolved ? ValidationResult.OK : CreateUnresolvedVariableError(value.GetFullPathEscaped())) : ValidationResult.Ignored);
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(Iec608705104DataPointParameters))]
		private static readonly PropertyValueValidatorBase<float> m_ThresholdValidation =
			new ValidatorImplementation<float>(
				Iec608705104DataPointParameters.ThresholdProperty,
				(target, value) =>
				{
					// A zero threshold passes at once, before the ASDU type is looked up.
					if(value == 0f)
						return ValidationResult.OK;

					var type = Iec608705104DataPointParameters.TypeProperty.Get(target);

					// Warns only when TruncateThreshold changes the value; if it returned 1 for an
					// input of 1.5, the comparison would fail and produce the warning, while an
					// unchanged value gives OK.
					return Iec104Helpers.IsThresholdType(type) && Iec104Helpers.TruncateThreshold(type, value) != value ? ValidationResult.CreateWarning(GT._("Value will be truncated")) : ValidationResult.OK;
				});

		/// <summary>
		/// Applies to VariableModel targets and checks only when the ASDU type is Unspecified and
		/// the variable's STLib type is known; the base type must then be elementary.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(VariableModel))]
		private static readonly PropertyValueValidatorBase<Iec104ASDUType> m_TypeValidation =
			new ValidatorImplementation<Iec104ASDUType>(
				Iec608705104DataPointParameters.TypeProperty,
				(target, value) =>
				{
					Compiler.STLib.Type type;

					return value == Iec104ASDUType.Unspecified && TryGetVariableType(target, out type) ? (BackendHelpers.GetTypeBaseType(type) is ElementaryType ? ValidationResult.OK : ValidationResult.CreateError("Invalid type")) : ValidationResult.Ignored;
				});

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(VariableModel))]
		private static readonly PropertyValueValidatorBase<Iec104ASDUType> m_CommErrorValidation =
			new ValidatorImplementation<Iec104ASDUType>(
				Iec608705104DataPointParameters.CommErrorVariableProperty,
				(target, value) =>
				{
					Compiler.STLib.Type type;

					// When the value is a comm-error ASDU type and the variable's type is known,
					// the base type must satisfy IsBoolVariableType; otherwise the check is
					// Ignored.
					return Iec104Helpers.IsCommErrorType(value) && TryGetVariableType(target, out type) ? (BackendHelpers.GetTypeBaseType(type).IsBoolVariableType() ? ValidationResult.OK : ValidationResult.CreateError("Invalid type")) : ValidationResult.Ignored;
				});
	}
}
