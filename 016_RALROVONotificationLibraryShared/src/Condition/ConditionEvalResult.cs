/*
 * Carries the true or false outcome of evaluating a condition; the parameterless constructor
 * leaves it false.
 */
using System;

namespace RALROVO.NotificationLibrary.Shared.Condition
{
    public class ConditionEvalResult
    {
        public Boolean Result { get; set; }
        public ConditionEvalResult() { }
        public ConditionEvalResult(Boolean result)
        {
            Result = result;
        }
    }
}
