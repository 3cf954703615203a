/*
 * Builds one metadata definition that gives every ExceptionErrorCode value a display text passed
 * through GT._, so the controller exception codes can be shown translated.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpParser;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   /// <summary>
   /// The class has no methods. Its single private static field carries the ItemDefinition
   /// attribute and Definition(typeof(System.Type)), and it is created when the type is
   /// initialized. The dictionary's keys are the enum values themselves, and each text is the
   /// member's own name given to GT._. An ExceptionErrorCode member that is not listed here has no
   /// entry in this dictionary. Adding a member therefore also needs a line here for it to get a
   /// text.
   /// </summary>
   internal static class ExceptionErrorCodeMetadata
   {
      /// <summary>
      /// Metadata definition for the ExceptionErrorCode enumeration.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(System.Type))]
      static readonly MetadataDefinition m_ExceptionErrorCodeMetadata = MetadataDefinition.Create(
         typeof(ExceptionErrorCode),
         MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
         {
            { ExceptionErrorCode.NoError, GT._("NoError") },
            { ExceptionErrorCode.BuiltIn, GT._("BuiltIn") },
            { ExceptionErrorCode.StackOverflow, GT._("StackOverflow") },
            { ExceptionErrorCode.InvalidOpcode, GT._("InvalidOpcode") },
            { ExceptionErrorCode.InvalidOperands, GT._("InvalidOperands") },
            { ExceptionErrorCode.TwoOperandsRequired, GT._("TwoOperandsRequired") },
            { ExceptionErrorCode.OperandRequired, GT._("OperandRequired") },
            { ExceptionErrorCode.AddrUIDsDoNotMatch, GT._("AddrUIDsDoNotMatch") },
            { ExceptionErrorCode.NonexistentStackEntry, GT._("NonexistentStackEntry") },
            { ExceptionErrorCode.AddressRequired, GT._("AddressRequired") },
            { ExceptionErrorCode.InvalidAddress, GT._("InvalidAddress") },
            { ExceptionErrorCode.OffsetOutOfRange, GT._("OffsetOutOfRange") },
            { ExceptionErrorCode.InvalidParameter, GT._("InvalidParameter") },
            { ExceptionErrorCode.ParamCountMismatch, GT._("ParamCountMismatch") },
            { ExceptionErrorCode.IntegerRequired, GT._("IntegerRequired") },
            { ExceptionErrorCode.ParamMissing, GT._("ParamMissing") },
            { ExceptionErrorCode.InvalidCALLParameter, GT._("InvalidCALLParameter") },
            { ExceptionErrorCode.ParamSizeMismatch, GT._("ParamSizeMismatch") },
            { ExceptionErrorCode.InvalidReturnValue, GT._("InvalidReturnValue") },
            { ExceptionErrorCode.NoReturnValue, GT._("NoReturnValue") },
            { ExceptionErrorCode.SizeMismatch, GT._("SizeMismatch") },
            { ExceptionErrorCode.HaltedProgram, GT._("HaltedProgram") },
            { ExceptionErrorCode.DivideByZero, GT._("DivideByZero") },
            { ExceptionErrorCode.BadStackOnReturn, GT._("BadStackOnReturn") },
            { ExceptionErrorCode.ThreeOperandsRequired, GT._("ThreeOperandsRequired") },
            { ExceptionErrorCode.UserException, GT._("UserException") },
            { ExceptionErrorCode.OutOfBounds, GT._("OutOfBounds") }
            }
         );
   }
}
