/*
 * Carries the outcome of an action: whether it ran, whether it already wrote a log entry, and an
 * optional serializable detail. Two preset values cover the plain cases.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    public struct ExecuteActionResult
    {
        public bool Executed;
        public bool LogWritten;
        public IRalrovoSerializable DetailedResult;

        public static readonly ExecuteActionResult Nothing = new ExecuteActionResult() {Executed = false, LogWritten = false, DetailedResult = null};
        public static readonly ExecuteActionResult ExecutedInDefaultMannerBase = new ExecuteActionResult() {Executed = true, LogWritten = false, DetailedResult = null};
    }
}
