using System;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <remarks>
    /// Values can be safely or'ed to get the resulting result.
    /// For example, (SomeRunning | Failed) is valid.
    /// 
    /// The result integer representation is constructed so that the
    /// relative order of values increases with their priority.
    /// Therefore (SomeRunning &lt; SomeFailed &lt; SomeCancelled &lt; Finished)
    /// 
    /// You may exploit it when searching through the action results set.
    /// </remarks>
    [Flags]
    public enum ActualOperationResult
    {
        SomeRunning = 1,
        SomeFailed = 2,
        SomeCancelled = 4,
        /// <summary>
        /// 8 is unused. Finished, at 16, still outranks any mix of the lower three, whose sum is at
        /// most 7. For example, SomeRunning | SomeFailed is 3, which lies between SomeFailed and
        /// SomeCancelled.
        /// </summary>
        Finished = 16
    }
}
