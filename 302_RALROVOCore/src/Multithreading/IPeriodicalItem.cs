using System;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Represents any item that has to be processed periodically.
    /// </summary>
    public interface IPeriodicalItem<T>
    {
        /// <summary>
        /// This method should invoke a processor delegate, that can process the item with custom logic.
        /// </summary>
        void Process();
    
        /// <summary>
        /// Returns a time when the next processing should occur. 
        /// TimeSpan.Zero is not a valid return value.
        /// </summary>
        TimeSpan NextScheduling { get; }
    }
}
