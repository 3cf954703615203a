namespace RALROVO.Core.Rest.RemoteData
{
    using System;

    /// <summary>
    /// Helping functions to produce standard results which can be provided back from WCF service methods.
    /// </summary>
    /// <remarks>
    /// Usage of that pre-defined results and keeping <code>Result</code> object without modifications is expected.
    /// </remarks>
    public static class GlobalResultPredefined
    {
        /// <summary>
        /// Produces <code>GlobalResponse</code> object with <code>Result</code> object containing {GlobalResultCode.Ok} and no data.
        /// </summary>
        /// <typeparam name="TResp">Specific response type to be returned inside.</typeparam>
        /// <returns>Ready to return (as method result) initialized <code>GlobalResponse</code> object.</returns>
        /// <remarks>Use this method to indicate successful method processing and void result.</remarks>
        public static GlobalResponse<TResp> EmptyOk<TResp>()
        {
            // Data stays at the default value of TResp.
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.Ok));
        }

        /// <summary>
        /// Produces <code>GlobalResponse</code> object with <code>Result</code> object containing {GlobalResultCode.Ok} and requested data.
        /// </summary>
        /// <typeparam name="TResp">Specific response type to be returned inside.</typeparam>
        /// <param name="data">Actual provided data.</param>
        /// <returns>Ready to return (as method result) initialized <code>GlobalResponse</code> object.</returns>
        /// <remarks>Use this method to indicate successful method processing.</remarks>
        public static GlobalResponse<TResp> OkWithData<TResp>(TResp data)
        {
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.Ok), data);
        }

        /// <summary>
        /// Produces <code>GlobalResponse</code> object with <code>Result</code> object containing {GlobalResultCode.InternalError} and failure description as a data.
        /// </summary>
        /// <typeparam name="TResp">Specific response type to be returned inside.</typeparam>
        /// <param name="ex">Exception containing description of failure.</param>
        /// <returns>Ready to return (as method result) initialized <code>GlobalResponse</code> object.</returns>
        /// <remarks>Use this method to indicate failed method processing.</remarks>
        public static GlobalResponse<TResp> Error<TResp>(Exception ex)
        {
            // Only the exception message is sent; the exception type, stack trace and inner
            // exceptions are dropped. A null ex throws.
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.InternalError, ex.Message));
        }

        /// <summary>
        /// Produces <code>GlobalResponse</code> object with <code>Result</code> object containing {GlobalResultCode.InternalError} and description compounded from <code>format</code> and <code>args</code>.
        /// </summary>
        /// <typeparam name="TResp">Specific response type to be returned inside.</typeparam>
        /// <param name="format">Format to compound failure description from.</param>
        /// <param name="args">Arguments to compound failure description from.</param>
        /// <returns>Ready to return (as method result) initialized <code>GlobalResponse</code> object.</returns>
        /// <remarks>Use this method to indicate failed method processing with specific description text.</remarks>
        public static GlobalResponse<TResp> Error<TResp>(string format, params string[] args)
        {
            // Format placeholders in the text must match args; a mismatch throws FormatException.
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.InternalError, string.Format(format, args)));
        }

        /// <summary>
        /// Produces <code>GlobalResponse</code> object with <code>Result</code> object containing {GlobalResultCode.InputError} and description compounded from <code>format</code> and <code>args</code>.
        /// </summary>
        /// <typeparam name="TResp">Specific response type to be returned inside.</typeparam>
        /// <param name="format">Format to compound failure description from.</param>
        /// <param name="args">Arguments to compound failure description from.</param>
        /// <returns>Ready to return (as method result) initialized <code>GlobalResponse</code> object.</returns>
        /// <remarks>Use this method to indicate failure in input data checks (invalid input).</remarks>
        public static GlobalResponse<TResp> InputError<TResp>(string format, params string[] args)
        {
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.InputError, string.Format(format, args)));
        }

        /// <summary>
        /// Returns true when the input is rejected, and then result holds an InputError response
        /// with errorStr. A null objToCheck is always rejected. A predicate returning true means a
        /// failed check. Checks stop at the first predicate that fires.
        /// </summary>
        public static bool CheckInputs<TReq, TResp>(Predicate<TReq>[] checkPredicates, TReq objToCheck, string errorStr, out GlobalResponse<TResp> result)
        {
            // Set first so the out value is null whenever the input passes.
            result = null;

            bool checkIsFired = (objToCheck == null);

            if (!checkIsFired && checkPredicates != null)
            {
                foreach (Predicate<TReq> predicate in checkPredicates)
                {
                    if (predicate(objToCheck))
                    {
                        checkIsFired = true;
                        break;
                    }
                }
            }

            if (checkIsFired)
            {
                result = new GlobalResponse<TResp>(new Result(GlobalResultCode.InputError, errorStr));
            }

            return checkIsFired;
        }

        /// <summary>
        /// The same check with the predicates given one by one, as the server (292) calls it: true
        /// (and an InputError result) when the input is rejected, result unchanged otherwise.
        /// </summary>
        public static bool CheckInputs<TReq, TResp>(Predicate<TReq> check1, Predicate<TReq> check2, TReq objToCheck, string errorStr, ref GlobalResponse<TResp> result)
        {
            return CheckInputsKeepingResult(new[] { check1, check2 }, objToCheck, errorStr, ref result);
        }

        public static bool CheckInputs<TReq, TResp>(Predicate<TReq> check1, Predicate<TReq> check2, Predicate<TReq> check3, TReq objToCheck, string errorStr, ref GlobalResponse<TResp> result)
        {
            return CheckInputsKeepingResult(new[] { check1, check2, check3 }, objToCheck, errorStr, ref result);
        }

        public static bool CheckInputs<TReq, TResp>(Predicate<TReq> check1, Predicate<TReq> check2, Predicate<TReq> check3, Predicate<TReq> check4, TReq objToCheck, string errorStr, ref GlobalResponse<TResp> result)
        {
            return CheckInputsKeepingResult(new[] { check1, check2, check3, check4 }, objToCheck, errorStr, ref result);
        }

        private static bool CheckInputsKeepingResult<TReq, TResp>(Predicate<TReq>[] checkPredicates, TReq objToCheck, string errorStr, ref GlobalResponse<TResp> result)
        {
            GlobalResponse<TResp> rejected;
            bool fired = CheckInputs(checkPredicates, objToCheck, errorStr, out rejected);
            if (fired)
                result = rejected;
            return fired;
        }
    }
}
