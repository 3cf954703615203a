using System;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Zpracovatel položek ve více vláknech
    /// </summary>
    /// <typeparam name="T">Typ položky</typeparam>
    public interface IMultipleThreadWorkerProcessor<T>
    {
        /// <summary>
        /// Zpracuje položku
        /// </summary>
        /// <param name="item">Položka</param>
        void Process(T item);
    }

    /// <summary>
    /// Periodicky zpracovávaná položka
    /// </summary>
    /// <typeparam name="T">Typ položky</typeparam>
    public interface IPeriodicalItem<T>
    {
        /// <summary>
        /// Provede zpracování
        /// </summary>
        void Process();
        /// <summary>
        /// Doba do dalšího naplánování
        /// </summary>
        TimeSpan NextScheduling { get; }
    }
}
