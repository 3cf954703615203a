namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Instances of this interface can process specific items of type T.    
    /// </summary>
    /// <seealso cref="MultipleThreadRoundRobinBackgroundWorker"/>
    /// <seealso cref="IPeriodicalItem{T}"/>
    public interface IMultipleThreadWorkerProcessor<T>
    {        
        /// <summary>
        /// Process the item, which must be periodically done. 
        /// </summary>
        /// <param name="item"></param>
        void Process(T item);
    }
}
