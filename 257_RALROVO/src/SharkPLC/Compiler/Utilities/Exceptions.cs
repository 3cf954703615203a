/*
 * Declares two identifier-related exception types; each only forwards its message to the base
 * Exception and adds no data or behaviour.
 */
using System;

namespace RALROVO.SharkPLC.Compiler.Utilities
{

    public class IdentifierMissingOperatorException : Exception
    {
        public IdentifierMissingOperatorException(string message) : base(message)
        {
        }
    }


    public class IdentifierInvalidFormatException : Exception
    {
        public IdentifierInvalidFormatException(string message) : base(message)
        {
        }
    }
}
