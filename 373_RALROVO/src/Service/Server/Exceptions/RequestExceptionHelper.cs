/*
 * Turns an exception chain into log text and into response error data. Both walkers follow
 * InnerException links, unwrap aggregates that hold exactly one inner exception, and stop at the
 * first cancellation. BuildResponseError picks the result code, the public and internal messages
 * and the validation problems. LogErrorAndCreateResultV3AndPrepareAuditParameters uses that to
 * build a ResultV3, logs at error or warning level, and returns an audit format and arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core2.Rest.RemoteData;
using Microsoft.Extensions.Logging;

namespace RALROVO.Service.Server.Exceptions
{
	public class RequestExceptionHelper
	{
		/// <summary>
		/// Create log message by message text from all inner exceptions.
		/// Message from all exceptions will be written.
		/// If one of exception is a cancel then 'Cancelled.' will be added and stop process next exceptions.
		/// If Aggregate exception and has only one inner exception then process only this exception.
		///	If exception is a response exception (ApiExceptionV3) then only error code and message from exception. Continue process next exceptions.
		/// Any other exception is written whole and stops the process.
		/// </summary>
		public static string BuildLogMessage(Exception ex)
		{
			var currentEx = ex;
			StringBuilder logMessage = new StringBuilder();

			while (currentEx != null)
			{
				if (currentEx.IsCanceledException())
				{
					if (logMessage.Length > 0) logMessage.AppendLine();
					logMessage.Append("Cancelled.");
					break;
				}

				// Aggregates with several inner exceptions are not unwrapped, so they fall into
				// the non-API branch and are written whole.
				if (currentEx is AggregateException aggEx &&
				    aggEx.InnerExceptions.Count == 1)
				{
					currentEx = aggEx.InnerExceptions[0];
				}

				if (currentEx is ApiExceptionV3 errorV3)
				{
					if (logMessage.Length > 0) logMessage.AppendLine();
					// For example, an ApiExceptionV3 with message "Bad" wrapping an IOException
					// gives "<code>: Bad" followed by the IOException's full text.
					logMessage.AppendFormat("{0}: {1}", errorV3.ErrorCode, errorV3.Message);
				}
				else
				{
					logMessage.AppendLine();
					logMessage.Append(currentEx.ToString());
					break;
				}
				currentEx = currentEx.InnerException;
			}

			return logMessage.ToString();
		}

		/// <summary>
		/// If message1 is blank, message2 is returned as is. If message1 already contains message2,
		/// nothing is added. For example, ("Bad input", "Field missing") gives "Bad input. Field
		/// missing", and ("Done.", "x") gives "Done. x".
		/// </summary>
		private static string JoinErrorMessages(string message1, string message2)
		{
			if (string.IsNullOrWhiteSpace(message1))
			{
				return message2;
			}

			if (!string.IsNullOrWhiteSpace(message2) && !message1.Contains(message2))
			{
				message1 += (message1.TrimEnd().EndsWith(".") ? string.Empty : ".") + ' ' + message2;
			}

			return message1;
		}

		public static void BuildResponseError(Exception ex,
		                                      out V3BaseResultCode errorCode,
		                                      out int? subCode,
		                                      out string publicErrorMessage,
		                                      out string internalErrorMessage,
		                                      out ModelItemValidationProblem[] validationProblems)
		{
			var currentEx = ex;
			publicErrorMessage = string.Empty;
			internalErrorMessage = string.Empty;
			// Stays null until the first ApiExceptionV3 or non-API exception sets it; subCode is
			// never assigned beyond null here.
			V3BaseResultCode? resultCode = null;
			subCode = null;
			validationProblems = null;

			while (currentEx != null)
			{
				if (currentEx.IsCanceledException())
				{
					// Cancellation upgrades a missing or ProcessorError code to ResponseError but
					// keeps any earlier specific code.
					if (resultCode is null or V3BaseResultCode.ProcessorError) resultCode = V3BaseResultCode.ResponseError;
					publicErrorMessage = JoinErrorMessages(publicErrorMessage, "Cancelled.");
					internalErrorMessage = JoinErrorMessages(internalErrorMessage, "Cancelled.");
					break;
				}

				if (currentEx is AggregateException aggEx &&
				aggEx.InnerExceptions.Count == 1)
				{
					currentEx = aggEx.InnerExceptions[0];
				}

				string publicErrorMessageTemp = null;
				string internalErrorMessageTemp = currentEx.Message;

				if (currentEx is ApiExceptionV3 errorV3)
				{
					// Only the outermost API code is kept; a later non-API exception still
					// overrides it with ProcessorError.
					if (resultCode == null)
						resultCode = errorV3.ErrorCode;
					// Under ProcessorError the exception's own message is kept out of the public
					// text, though its errors and problems are still added.
					if (resultCode != V3BaseResultCode.ProcessorError)
						publicErrorMessageTemp = errorV3.Message;
					if (errorV3.Problems?.Problems?.Count > 0)
						validationProblems = errorV3.Problems.Problems.ToArray();
					if (errorV3.Problems?.Errors?.Count > 0)
					{
						string errors = string.Join(" ", errorV3.Problems.Errors);
						publicErrorMessageTemp = JoinErrorMessages(publicErrorMessageTemp, errors);
						internalErrorMessageTemp = JoinErrorMessages(internalErrorMessageTemp, errors);
					}
					if (errorV3.Problems?.Problems?.Count > 0)
					{
						var problems = string.Join(" ", errorV3.Problems.Problems);
						publicErrorMessageTemp = JoinErrorMessages(publicErrorMessageTemp, problems);
						internalErrorMessageTemp = JoinErrorMessages(internalErrorMessageTemp, problems);
					}
				}
				else
				{
					// For example, ApiExceptionV3(code C, "Bad") wrapping an IOException("disk")
					// first sets C with public "Bad", then ProcessorError with internal "Bad.
					// disk", while the public text stays "Bad".
					resultCode = V3BaseResultCode.ProcessorError;
				}
				if (!string.IsNullOrWhiteSpace(internalErrorMessageTemp))
				{
					internalErrorMessage = JoinErrorMessages(internalErrorMessage, internalErrorMessageTemp);
				}
				if (!string.IsNullOrWhiteSpace(publicErrorMessageTemp))
				{
					publicErrorMessage = JoinErrorMessages(publicErrorMessage, publicErrorMessageTemp);
				}

				currentEx = currentEx.InnerException;
			}

			// If the chain was null, the code falls back to ProcessorError.
			errorCode = resultCode.HasValue ? (V3BaseResultCode)resultCode : V3BaseResultCode.ProcessorError;

			// The internal message is prefixed with the code's name and numeric value.
			internalErrorMessage = $"{errorCode} (code: {(int)errorCode}). {internalErrorMessage}";

			if (string.IsNullOrWhiteSpace(publicErrorMessage))
			{
				publicErrorMessage = "Internal error.";
			}
		}

		public static void LogErrorAndCreateResultV3AndPrepareAuditParameters(ILogger logger,
		                                                                      LogScope logScope,
		                                                                      Exception ex,
		                                                                      string errorContextMessageFormat,
		                                                                      object[] errorContextMessageParams,
		                                                                      out ResultV3 resultV3,
		                                                                      out string auditMessage,
		                                                                      out object[] auditMessageParams)
		{
			BuildResponseError(ex, out var errorCode, out var subCode, out var publicErrorMessage, out var internalErrorMessage, out var validationProblems);
			var resultCode = errorCode;
			var resultPublicMessage = publicErrorMessage;
			resultV3 = new ResultV3(resultCode.ToString(), (int)resultCode, subCode, resultPublicMessage);
			resultV3.ValidationProblems = validationProblems;

			//Checkpoint to log error
			List<object> errorContextMessageArgsList = new List<object>(errorContextMessageParams ?? new object[0]);

			// Adds one placeholder after the caller's format, indexed by the argument count. For
			// example, "Failed {0}" with one parameter becomes "Failed {0} {1}", and {1} is later
			// filled with an error message.
			var errorContextMessageText = $"{errorContextMessageFormat} " + "{" + (errorContextMessageParams == null ? "0" : errorContextMessageParams.Length.ToString()) + "}";
			if (resultCode == V3BaseResultCode.ProcessorError)
			{
				// Processor errors are logged with the exception and the caller's original format,
				// without the extra placeholder.
				logger?.ScopeLogError(logScope, ex, errorContextMessageFormat, errorContextMessageArgsList.ToArray());
			}
			else
			{
				var problemsText = validationProblems != null && validationProblems.Length > 0 ?
									ModelItemValidationProblem.ToLog(validationProblems)
				                   : string.Empty;
				//Add error message to error context args
				errorContextMessageArgsList.Add(internalErrorMessage + problemsText);
				// Expected errors are logged as warnings, with the internal message and any
				// problem text filling the extra placeholder.
				logger?.ScopeLogWarning(logScope, errorContextMessageText, errorContextMessageArgsList.ToArray());
			}

			//Add error message to parameters for audit
			List<object> auditMessageParamsList = new List<object>(errorContextMessageParams ?? new object[0]);
			// The audit fills the same extra placeholder with the public message, so audit records
			// never carry the internal text.
			auditMessageParamsList.Add(publicErrorMessage);

			//Values used for audit after error.
			auditMessage = errorContextMessageText;
			auditMessageParams = auditMessageParamsList.ToArray();
		}

	}
}
