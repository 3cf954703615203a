/*
 * Property view wrapper exposing the exception raised by its last validation.
 */
using System;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public interface IValidatedPropertyViewWrapper
    {
        Exception ThrownException { get; }
    }
}
