/*
 * Validates text-parser settings (JPath formulas, XPath expressions, regular expressions) and a
 * few related properties, reporting each outcome as a ValidationResult. The three TryParse methods
 * follow one sequence. They reject a null or empty string, then reject a string whose UTF-8
 * encoding throws, then run a real parse or compile, turning any failure into a localized error
 * and handing back the parsed result on success. The static fields are MEF exports of
 * PropertyValueValidatorBase, each bound to one property and tagged with the target type and
 * validator group. Most of them first check an evaluator, variable or protocol setting and return
 * Ignored when the property does not apply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.Nt.Collections;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview;

namespace RALROVO.SharkPLC.IDE.Definitions.View {
	public static class PropertyValueValidatorsTextParser {

		#region Public API

		/// <summary>
		/// Every out parameter is set before any check, so each return path leaves tokens as an
		/// empty array and the stack as default unless parsing succeeds. The string is turned into
		/// UTF-8 bytes because JPathFactory parses bytes.
		/// </summary>
		public static bool TryParseJPath(string value, out JPathTokenBase[] tokens, out BitStack64 isRecursiveStack, out ValidationResult validationResult) {
			validationResult = ValidationResult.OK;
			tokens = Array.Empty<JPathTokenBase>();
			isRecursiveStack = default;

			if (String.IsNullOrEmpty(value)) {
				validationResult = ValidationResult.CreateError(GT._("Value is empty or missing."));
				return false;
			}

			byte[] formulaBytes = null;
			try {
				formulaBytes = Encoding.UTF8.GetBytes(value);
			} catch (Exception) {
				validationResult = ValidationResult.CreateError(GT._("Value contains invalid characters."));
				return false;
			}

			// The diagnostic scope is opened over the same bytes that are parsed, and the error
			// report is read inside the using block, before the scope is disposed.
			using (var diagnostic = JPathFactory.UseParserDebug(formulaBytes)) {
				if (!JPathFactory.TryParse(formulaBytes, out tokens, out isRecursiveStack)) {
					validationResult = ValidationResult.CreateError(PrintJPathError(diagnostic, formulaBytes));
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Maps each parser error type to a message. Most types quote the formula from the reported
		/// offset to the end. For example, with the bytes of "$.a[]" (5 bytes) and Offset 3,
		/// GetString(bytes, 3, 2) yields "[]". An error type not listed here throws
		/// NotImplementedException named after that value.
		/// </summary>
		private static string PrintJPathError(JPathFactory.ErrorReport diagnostic, byte[] formulaBytes) {
			switch (diagnostic.Error) {
				case JPathFactory.ErrorType.Unknown:
					return GT._("Unknown error");
				case JPathFactory.ErrorType.EmptyBrackets:
					return SH.Format(
						GT._("Empty brackets: '{0}'"),
						Encoding.UTF8.GetString(formulaBytes, diagnostic.Offset, formulaBytes.Length - diagnostic.Offset)
					);
				case JPathFactory.ErrorType.NotEnoughCharacters:
					return GT._("Incomplete formula");
				case JPathFactory.ErrorType.OutOfRangeValue:
					return SH.Format(
						GT._("Out of range value: '{0}'"),
						Encoding.UTF8.GetString(formulaBytes, diagnostic.Offset, formulaBytes.Length - diagnostic.Offset)
					);
				case JPathFactory.ErrorType.UnexpectedFilterValue:
					return SH.Format(
						GT._("Unexpected filter value: '{0}'"),
						Encoding.UTF8.GetString(formulaBytes, diagnostic.Offset, formulaBytes.Length - diagnostic.Offset)
					);
				case JPathFactory.ErrorType.UnexpectedToken:
					return SH.Format(
						GT._("Unexpected token: '{0}'"),
						Encoding.UTF8.GetString(formulaBytes, diagnostic.Offset, formulaBytes.Length - diagnostic.Offset)
					);
				case JPathFactory.ErrorType.InvalidPredicate:
					return "Invalid predicate: '" + Encoding.UTF8.GetString(formulaBytes, diagnostic.Offset, formulaBytes.Length - diagnostic.Offset) + "'";
			}

			throw new NotImplementedException(diagnostic.Error.ToString());
		}

		/// <summary>
		/// Same empty and encoding checks as TryParseJPath. GetByteCount is called only for its
		/// exception, and its count is discarded. Only XPathException from Compile is turned into a
		/// result; any other exception propagates to the caller.
		/// </summary>
		public static bool TryParseXPath(string value, out XPathExpression expression, out ValidationResult validationResult) {
			validationResult = ValidationResult.OK;
			expression = null;

			if (String.IsNullOrEmpty(value)) {
				validationResult = ValidationResult.CreateError(GT._("Value is empty or missing."));
				return false;
			}

			try {
				Encoding.UTF8.GetByteCount(value);
			} catch (Exception) {
				validationResult = ValidationResult.CreateError(GT._("Value contains invalid characters."));
				return false;
			}

			try {
				expression = XPathExpression.Compile(value);
			} catch (XPathException) {
				validationResult = ValidationResult.CreateError(GT._("Invalid XPath."));
				return false;
			}

			// Compilation alone is not enough: the expression's declared return type must be one
			// of the listed kinds. Error, and any value not listed, falls into the shared default
			// branch and is rejected.
			switch (expression.ReturnType) {
				case XPathResultType.Number:
				case XPathResultType.String:
				case XPathResultType.Boolean:
				case XPathResultType.NodeSet:
				case XPathResultType.Any:
					break;

				default:
				case XPathResultType.Error:
					validationResult = ValidationResult.CreateError(GT._("XPath result would be invalid"));
					return false;
			}


			return true;
		}

		/// <summary>
		/// Any exception from the Regex constructor, such as a malformed pattern or unsupported
		/// options, becomes "Invalid Regex." The flags are translated by GetRegexOptions before
		/// construction.
		/// </summary>
		public static bool TryParseRegex(string value, RegexFlags options, out Regex regex, out ValidationResult validationResult) {
			validationResult = ValidationResult.OK;
			regex = null;

			if (String.IsNullOrEmpty(value)) {
				validationResult = ValidationResult.CreateError(GT._("Value is empty or missing."));
				return false;
			}

			try {
				Encoding.UTF8.GetByteCount(value);
			} catch (Exception) {
				validationResult = ValidationResult.CreateError(GT._("Value contains invalid characters."));
				return false;
			}

			try {
				regex = new Regex(value, GetRegexOptions(options));
			} catch (Exception) {
				validationResult = ValidationResult.CreateError(GT._("Invalid Regex."));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Flags absent from this mapping are ignored; Singleline lets "." also match
		/// newlines.
		/// </summary>
		public static System.Text.RegularExpressions.RegexOptions GetRegexOptions(RegexFlags flags) {
			// Starts from None and ORs in each of the four checked flags independently. For
			// example, IgnoreCase | Multiline produces RegexOptions.IgnoreCase |
			// RegexOptions.Multiline.
			System.Text.RegularExpressions.RegexOptions options = System.Text.RegularExpressions.RegexOptions.None;

			if (flags.HasFlag(RegexFlags.IgnoreCase)) {
				options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
			}
			if (flags.HasFlag(RegexFlags.CultureInvariant)) {
				options |= System.Text.RegularExpressions.RegexOptions.CultureInvariant;
			}
			if (flags.HasFlag(RegexFlags.Singleline)) {
				options |= System.Text.RegularExpressions.RegexOptions.Singleline;
			}
			if (flags.HasFlag(RegexFlags.Multiline)) {
				options |= System.Text.RegularExpressions.RegexOptions.Multiline;
			}

			return options;
		}

		#endregion

		#region Validator definitions

		/// <summary>
		/// Checks the group type of "group" and "datapoint" items. It applies only when the item's
		/// parameters name the text-parser protocol as the defining protocol; every other target is
		/// Ignored.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(RALROVO.ApplicationModel.Infrastructure.Document.Item), "group", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(RALROVO.ApplicationModel.Infrastructure.Document.Item), "datapoint", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase m_GroupTypeValidator = new ValidatorImplementation<GroupTypeEnum>(DataPointProperties.GroupTypeProperty, (target, value) => {
			bool isValidItem = false;
			bool tcpProtocol = false;

			if (target is Item item) {
				if (item.IsItem("group")) {
					if (DataPointProperties.GroupParameters.Get(item).DefiningProtocol == TextParserProtocol.Key) {
						isValidItem = true;
					}
				} else if (item.IsItem("datapoint")) {
					if (DataPointProperties.DataPointParameters.Get(item).DefiningProtocol == TextParserProtocol.Key) {
						isValidItem = true;
					}
				}

				if (isValidItem) {
					// A missing "device" ancestor is treated the same as a TCP link, so WriteOnly
					// is accepted for items without a device.
					Item deviceParent = item.ParentsFirstOrDefault("device");
					if (deviceParent is null || DeviceProperties.DeviceLinkParameters.Get(deviceParent).DefiningProtocol == TcpLinkProtocol.Key) {
						tcpProtocol = true;
					}
				}
			}
			if (!isValidItem) {
				return ValidationResult.Ignored;
			}

			// Under a non-TCP link only WriteOnly is refused. Every other group type returns OK.
			if (value == GroupTypeEnum.WriteOnly && !tcpProtocol) {
				return ValidationResult.CreateError(SH.Format(GT._("{0} is read-only"), TextParserProtocol.Key.Name));
			}
			return ValidationResult.OK;
		}, true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(TextParserGroupParameters), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase m_JPathValidator = new ValidatorImplementation<string>(TextParserGroupParameters.JPathProperty, (target, value) => {
			if (TextParserGroupParameters.EvaluatorTypeProperty.Get(target) != TextEvaluatorType.JPath) {
				return ValidationResult.Ignored;
			}

			TryParseJPath(value, out _, out _, out var validationResult);
			return validationResult;
		}, true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(JPathEvaluatorView), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase m_JPathEvaluatorValidator = new ValidatorImplementation<string>(JPathEvaluatorView.JPathFormulaProperty, (target, value) => {
			TryParseJPath(value, out _, out _, out var validationResult);
			return validationResult;
		}, true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(TextParserGroupParameters), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase m_XPathValidator = new ValidatorImplementation<string>(TextParserGroupParameters.XPathProperty, (target, value) => {
			if (TextParserGroupParameters.EvaluatorTypeProperty.Get(target) != TextEvaluatorType.XPath) {
				return ValidationResult.Ignored;
			}

			TryParseXPath(value, out _, out ValidationResult validationResult);
			return validationResult;
		}, true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(XPathEvaluatorView), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase m_XPathEvaluatorValidator = new ValidatorImplementation<string>(XPathEvaluatorView.XPathFormulaProperty, (target, value) => {
			TryParseXPath(value, out _, out var validationResult);
			return validationResult;
		}, true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(TextParserGroupParameters), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase m_RegexValidator = new ValidatorImplementation<string>(TextParserGroupParameters.RegexProperty, (target, value) => {
			if (TextParserGroupParameters.EvaluatorTypeProperty.Get(target) != TextEvaluatorType.Regex) {
				return ValidationResult.Ignored;
			}

			TryParseRegex(value, RegexFlags.None, out _, out var validationResult);
			return validationResult;
		}, true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(RegexEvaluatorView), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase m_RegexEvaluatorValidator = new ValidatorImplementation<string>(RegexEvaluatorView.RegexFormulaProperty, (target, value) => {
			// Always validates, with no evaluator-type check, also using RegexFlags.None.
			TryParseRegex(value, RegexFlags.None, out _, out var validationResult);
			return validationResult;
		}, true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(TextParserDataPointParameters), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase m_StateMappingsValidator = new ValidatorImplementation<StateMappings>(TextParserDataPointParameters.StateMappingsProperty, (target, value) => {
			if (TextParserDataPointParameters.VariableTypeProperty.Get(target) != TextParserUserVariableType.ParserValue_Mappings) {
				return ValidationResult.Ignored;
			}

			if (value is null || value.Count == 0) {
				return ValidationResult.CreateError(GT._("Value is empty or missing."));
			}

			// Texts are compared case-insensitively under the invariant culture, so "On" and "on"
			// count as duplicates. The first duplicate found returns immediately.
			var texts = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
			bool hasUnknown = false;
			foreach (var stateMapping in value) {
				// Unknown-value entries are left out of the duplicate check but are noted. They
				// still count in value.Count, which is passed to IsValidMappingCount together with
				// the hasUnknown flag.
				if (stateMapping.IsUnknownValue) {
					hasUnknown = true;
					continue;
				}

				if (!texts.Add(stateMapping.Text)) {
					return ValidationResult.CreateError(SH.Format(GT._("Duplicit text: '{0}'"), stateMapping.Text));
				}
			}

			if (!TextParserVariableAddress.IsValidMappingCount(value.Count, hasUnknown)) {
				return ValidationResult.CreateError(SH.Format(GT._("Too many mappings"), Array.Empty<object>()));
			}

			return ValidationResult.OK;
		}, true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(TextParserGroupParameters), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase m_CustomHttpMethodValidator = new ValidatorImplementation<string>(TextParserGroupParameters.CustomHttpMethodProperty, (target, value) => {
			// Null or empty means no custom method and is accepted. Names of up to 127 characters
			// pass, while a 128-character name is rejected.
			return String.IsNullOrEmpty(value) || value.Length <= 127
				? ValidationResult.OK
				: ValidationResult.CreateError(SH.Format(GT._("Method name must be within {0} characters"), (byte)127));
		}, true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(TextParserDeviceParameters), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase m_MaxResponseSizeValidator = TextParserDeviceParameters.MaxResponseSizeProperty.CreateValidator<ushort>((target, value) => {
			return value != 0
				? ValidationResult.OK
				: ValidationResult.CreateError("Value must be greater than zero.");
		}, true);

		#endregion
	}
}
