/*
 * Holds the user-facing HMI validation texts and small factories that turn them into errors. Each
 * text property calls GT._ on every read, so the lookup is repeated instead of cached.
 * Placeholders such as {0} and {1} are filled later through SH.Format. Most factories format a
 * text property with a value taken from their argument and wrap the result with
 * ValidationResult.CreateError. Two of these factories substitute an empty string when their
 * argument is null.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.Compiler.Utilities;

using RALROVO.Core.Gettext;
using static RALROVO.Core.Gettext.SH;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions {
  /// <summary>
  /// Class, which contains hmi validation properties as message strings. (Texts of validation results) 
  /// </summary>
  public static class HmiTemplateValidationErrors {

    public static string InvalidValue => GT._("Invalid value");

    public static string ValueEmptyOrMissing => GT._("Value is empty or missing.");

    public static string ValueCantBeNegative => GT._("Value must be non-negative.");

    /// <summary>
    /// Numerical range error (Inclusive min/max allowed value)
    /// </summary>
    public static string NumberRangeError => GT._("Value must be in range from {0} to {1}!");

    /// <summary>
    /// Numerical range error (Exclusive min allowed value)
    /// </summary>
    public static string NumberRangeErrorExclMin => GT._("Value must be > {0} and <= {1}!");

    /// <summary>
    /// Numerical range error (Exclusive max allowed value)
    /// </summary>
    public static string NumberRangeErrorExclMax => GT._("Value must be >= {0} and < {1}!");
    
    public static string UnknownValue => GT._("Unknown value: {0}");

    /// <summary>
    /// CreateUnsupportedValueError fills the {0} placeholder with the offending value.
    /// </summary>
    public static string UnsupportedValue => GT._("Unsupported value: {0}");


    #region Timespan
    public static string TimespanPrecisionTooHigh_Milliseconds => GT._("Milliseconds will be truncated.");
    #endregion

    #region Template
    public static string AssignedTemplateDoesntExist => GT._("Assigned template doesn't exist.");
    #endregion

    #region Variable 
    /// <summary>
    /// Max allowed numeric places exceeded
    /// </summary>
    public static string TooManyNumericalPlaces => GT._("Precision of shown value might be lower with more than {0} numerical values.");
    #endregion


    #region Settings
    /// <summary>
    /// HMI isn't supported by selected device (gad visibility)
    /// e.g. "This device does not have standard/basic HMI support."
    /// </summary>
    public static string NoHmiSupportFromDevice => GT._("This device does not have {0} HMI support.");

    public static string ImageMissingOrEmpty => GT._("Unable to load image for device.");

    [Obsolete("Use CreateUnableToWriteConnection instead")]
    public static string UnableToWriteConnection => GT._("Unable to write connection.");
    #endregion


    /// <summary>
    /// A null offsetData formats the text with an empty name and does not throw, producing for
    /// example "Unable to write variable link '', check if…".
    /// </summary>
    public static ValidationResult CreateInvalidOffsetDataError(HmiOffsetData offsetData) {
      return ValidationResult.CreateError(
          RALROVO.Core.Gettext.SH.Format(UnableToWriteVarLink, offsetData == null ? string.Empty : offsetData.FullPath )
          );
    }
    
    /// <summary>
    /// Its single placeholder is filled by CreateInvalidOffsetDataError.
    /// </summary>
    public static string UnableToWriteVarLink => GT._("Unable to write variable link '{0}', check if the property is set properly and build the project again.");
      
    public static string MissingTemplateLink => GT._("The link for the Text Template is missing.");

    /// <summary>
    /// The initializer runs once when the class is initialized, so every read returns the same
    /// instance whose text was translated at that moment, unlike the string properties.
    /// </summary>
    public static ValidationResult InvalidVariableTypeGenericError { get; } = ValidationResult.CreateError(GT._("Invalid variable type"));

    /// <summary>
    /// Inserts valueType.Value into InvalidVariableTypeForProperty, and a null identifier yields
    /// empty quotes in the message.
    /// </summary>
    public static ValidationResult CreateInvalidVariableTypeError(IIdentifier valueType) {
      return ValidationResult.CreateError(
        RALROVO.Core.Gettext.SH.Format(InvalidVariableTypeForProperty, valueType != null ? valueType.Value : string.Empty)
      );
    }

    /// <summary>
    /// Source variable type (<see cref="IIdentifier.Value"/>) is invalid for destination property (e.g. Constant)
    /// </summary>
    public static string InvalidVariableTypeForProperty => GT._("Invalid type of variable '{0}' for property.");


    /// <summary>
    /// The value goes to SH.Format unchanged, with no substitution for null.
    /// </summary>
    public static ValidationResult CreateUnsupportedValueError(object value) => ValidationResult.CreateError(RALROVO.Core.Gettext.SH.Format(UnsupportedValue, value));

    #region Terminal
    /// <summary>
    /// {0} receives the actual number of connections and {1} the allowed maximum.
    /// </summary>
    public static string TooManyTerminalConnections => GT._("Terminal has more connections ({0}) than is allowed ({1}).");
    public static string DuplicitTerminalConnection => GT._("Can't assign device '{0}' more than once for one Terminal");
    #endregion

    public static string UnsupportedLangugeForExport => GT._("Language '{0}' isn't supported on current device.");

    public static string UnsupportedGadget => GT._("GadgetType '{0}' isn't supported.");

    public static string MissingFile => GT._("File '{0}' is missing.");

    /// <summary>
    /// {0} takes the file and {1} the reason, in that order, and the same holds for
    /// UnableToProcessExportFile.
    /// </summary>
    public static string UnableToSaveExportFile => GT._("Unable to save export file: {0} reason: {1}");

    public static string UnableToProcessExportFile => GT._("Unable to process export file: {0} reason: {1}");

    public static string UnableToExportHmiTemplate => GT._("Unable to export HmiTemplate (reason: {0})");

    public static string InvalidCharactersInText => GT._("Some character(s) aren't recognized '{0}' <- '{1}'");

    public static string UnableToWriteTPGInnerLinks => GT._("Unable to write TPG inner links.");

    public static string UnresolvedTemplateReferenceExportSkipped => GT._("Unresolved template reference, export skipped");

    /// <summary>
    /// Generic error message which is shown when user attempts to assign link to template (SelectTemplate) which introduces recursion.
    /// </summary>
    public static string TemplateLinkWouldCauseCycle => GT._("Gadget's parent template '{0}' is referenced inside selected template '{1}'.");

    /// <summary>
    /// Both object overloads reduce their argument to a name through GetName and delegate to the
    /// string overload, so the wording is kept in one place.
    /// </summary>
    public static string CreateUnableToWriteConnection(Item connectionTarget) {
      return CreateUnableToWriteConnection(connectionTarget.GetName());
    }

    public static string CreateUnableToWriteConnection(ItemReference connectionTarget) {
      return CreateUnableToWriteConnection(connectionTarget.GetName());
    }

    /// <summary>
    /// Unlike the other factories, this one returns a plain string rather than a ValidationResult,
    /// and it repeats the GT._ lookup on each call.
    /// </summary>
    public static string CreateUnableToWriteConnection(string targetName) {
      return RALROVO.Core.Gettext.SH.Format(GT._("Reference to unknown/unresolved device '{0}'."), targetName);
    }
  }
}
