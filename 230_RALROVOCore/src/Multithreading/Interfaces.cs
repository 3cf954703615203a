/*
 * Declares a processor handed items of type T, and a self-processing item exposing a TimeSpan
 * NextScheduling.
 */
using System;

namespace RALROVO.Core.Multithreading
{
    public interface IMultipleThreadWorkerProcessor<T>
    {
        void Process(T item);
    }

    public interface IPeriodicalItem<T>
    {
        void Process();
        TimeSpan NextScheduling { get; }
    }

}
