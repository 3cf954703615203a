/*
 * Factories for standard responses, plus an input check that builds the InputError response when
 * validation fails.
 */
using System;
using System.Linq;

namespace RALROVO.Core.Rest.RemoteData {
    public static class GlobalResultPredefined {
        public static GlobalResponse<TResp> EmptyOk<TResp>() {
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.Ok));
        }

        public static GlobalResponse<TResp> OkWithData<TResp>(TResp data) {
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.Ok), data);
        }

        public static GlobalResponse<TResp> Error<TResp>(Exception ex) {
            // This matches the (GlobalResultCode, desc) overload, so CodeTxt is "InternalError"
            // and the exception message goes into Desc.
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.InternalError, ex.Message));
        }

        /// <summary>
        /// Returns true on error. Each predicate returns true for a bad input, so a null object or
        /// any predicate hit yields InputError with errorStr. With a null array only the null check
        /// runs.
        /// </summary>
        public static bool CheckInputs<TReq, TResp>(Predicate<TReq>[] checkPredicates, TReq objToCheck, string errorStr, out GlobalResponse<TResp> result) {
            result = null;
            var isError = objToCheck == null || (checkPredicates != null && checkPredicates.Any(p => p(objToCheck)));
            if (isError) {
                result = new GlobalResponse<TResp>(new Result(GlobalResultCode.InputError, errorStr));
            }
            return isError;
        }
    }
}
