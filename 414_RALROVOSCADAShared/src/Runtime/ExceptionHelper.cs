using System;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Runtime
{
    /// <summary>
    /// Pomocník pro práci s výjimkami.
    /// </summary>
    public static class ExceptionHelper
    {
        /// <summary>
        /// Vrací true, pokud je předaná výjimka typu OperationCanceledException nebo jého podtřídy (TaskCanceledException).
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static bool IsCanceledException(Exception ex)
        {
            // Also covers an AggregateException whose direct inner exceptions include a
            // cancellation, as seen when waiting on tasks. Nested aggregates are not unwrapped.
            return ex is OperationCanceledException || ex is TaskCanceledException || (ex is AggregateException && ((AggregateException)ex).InnerExceptions.Any(e => e is OperationCanceledException || e is TaskCanceledException));
        }
    }
}
