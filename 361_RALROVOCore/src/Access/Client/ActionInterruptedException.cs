/*
 * Defines an exception type derived from ApplicationException; its three constructors pass no
 * arguments, a message, or a message plus inner exception straight to the base class.
 */
using System;

namespace RALROVO.Core.Access.Client
{
    [Obsolete]
    public class ActionInterruptedException : ApplicationException
    {
        #region Constructors
        public ActionInterruptedException() : base() { }

        //Constructor (overloaded)
        public ActionInterruptedException(String message) : base(message) { }

        //Constructor for (nesting exceptions) 
        public ActionInterruptedException(String message, Exception innerException) : base(message, innerException) { }

        #endregion
    }
}
