/*
 * Result types for condition evaluation: a base holding the boolean outcome, and two subclasses
 * adding an operation type or a list of graph state contexts paired with operation types.
 */
using System;
using System.Collections.Generic;
using RALROVO.NotificationLibrary.Shared.Data;
namespace RALROVO.NotificationLibrary.Shared.Condition {
    public class ConditionEvalResult {
        public bool Result { get; set; }

        public ConditionEvalResult() {

        }

        public ConditionEvalResult(bool result) {
            Result = result;
        }

        /// <summary>
        /// MemberwiseClone keeps the runtime type, so copying a subclass yields that subclass; its
        /// InternalOwnContext list is shared, not duplicated.
        /// </summary>
        public ConditionEvalResult Copy() {
            return (ConditionEvalResult)this.MemberwiseClone();
        }

        /// <summary>
        /// Compares only the Result flag, so subclass instances with equal flags but different
        /// extra data count as equal.
        /// </summary>
        public bool Equals(ConditionEvalResult other) {
            return other != null && this.Result == other.Result;
        }

    }

    public class ConditionWithOwnGraphCtxEvalResult : ConditionEvalResult {
        public GraphStateCtxItemsOperationType OperationType { get; set; }

        public ConditionWithOwnGraphCtxEvalResult() {

        }

        public ConditionWithOwnGraphCtxEvalResult(bool result) : base(result) {
        }
    }

    public class ConditionWithOwnGraphStateCtxEvalResult : ConditionEvalResult {
        public List<Tuple<GraphStateCtx, GraphStateCtxItemsOperationType>> InternalOwnContext { get; set; }

        public ConditionWithOwnGraphStateCtxEvalResult() {
            InternalOwnContext = new List<Tuple<GraphStateCtx, GraphStateCtxItemsOperationType>>();
        }

        public ConditionWithOwnGraphStateCtxEvalResult(bool result) : this() {
            Result = result;
        }
    }
}
