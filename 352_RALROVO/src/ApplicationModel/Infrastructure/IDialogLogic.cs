/*
 * Typed dialog logic exposing Result, HasResult, and a HasResultChanged event that carries the
 * flag.
 */
using System;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public interface IDialogLogic<T> : IDialogLogic
    {
        T Result { get; }

        bool HasResult { get; }

        event Action<bool> HasResultChanged;
    }
}
