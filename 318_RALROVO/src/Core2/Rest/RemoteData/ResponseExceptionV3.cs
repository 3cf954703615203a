/*
 * Response-side variant of ApiExceptionV3: its constructors forward unchanged to the base, plus
 * one that attaches collected validation problems.
 */
using System;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.Core2.Rest.RemoteData
{
    public class ResponseExceptionV3 : ApiExceptionV3
    {
        public ResponseExceptionV3(int errorCode, string errorCodeText, Exception innerException, string messageFormat, params object[] args) : base(errorCode, errorCodeText, innerException, messageFormat, args)
        {
        }

        public ResponseExceptionV3(string messageFormat, params object[] args) : base(messageFormat, args)
        {
        }

        public ResponseExceptionV3(Exception innerException, string messageFormat, params object[] args) : base(innerException, messageFormat, args)
        {
        }

        public ResponseExceptionV3(int errorCode, string errorCodeText, string messageFormat, params object[] args) : base(errorCode, errorCodeText, messageFormat, args)
        {
        }

        /// <summary>
        /// Validation failures are reported as input errors with code 1 and the fixed message
        /// "Invalid input.", with the problems attached for the caller to read.
        /// </summary>
        public ResponseExceptionV3(RalrovoValidationProblems problems) : base(1, V3BaseResultCode.InputError.ToString(), "Invalid input.")
        {
            this.Problems = problems;
        }
    }
}
