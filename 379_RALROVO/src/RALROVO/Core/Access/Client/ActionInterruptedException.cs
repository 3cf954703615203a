namespace RALROVO.Core.Access.Client
{
    using System;

    /// <summary>
    /// Thrown when action is stopped by its behavior.
    /// </summary>
    [Obsolete]
    public class ActionInterruptedException : ApplicationException
    {
        /// <summary>
        /// Derives from ApplicationException, so handlers that catch ApplicationException also
        /// catch this one.
        /// </summary>
        public ActionInterruptedException()
        {
        }

        public ActionInterruptedException(string message) : base(message)
        {
        }

        public ActionInterruptedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
