/*
 * Marks the current task instance as finished with a chosen result, then hands back a
 * caller-supplied value unchanged. This lets a task body end in a single expression such as
 * returning Success(value).
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using System.Runtime.CompilerServices;

namespace RALROVO.Core.Utility
{
    public static class TaskUtils
    {
        /// <summary>
        /// These three wrappers only fix the status passed to Complete; the value given is returned
        /// as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public static T Failure<T>(T result) => Complete(result, TaskOperationResult.Failure);
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public static T Canceled<T>(T result) => Complete(result, TaskOperationResult.Canceled);
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public static T Success<T>(T result) => Complete(result, TaskOperationResult.Sucess);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T Complete<T>(T result, TaskOperationResult status)
        {
            // All three writes go to TaskInstance.Current, so they land on whichever instance that
            // property returns at the moment of the call. The message is passed through GT._
            // before it is stored.
            TaskInstance.Current.OperationStatus = GT._("Operation finished.");
            TaskInstance.Current.CompletionStatus = 100.0;
            TaskInstance.Current.OperationResult = status;
            return result;
        }
    }
}
