namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Base class for all multi response bearing data items
    /// </summary>
    public abstract class BaseDataV3: EmptyDataV3
    {
        /// <summary>
        /// Merges a partial result into the target; implementations may refuse, as the ping output
        /// does.
        /// </summary>
        public abstract Tres SetExpandedResult<Tres>(Tres partResult) where Tres: BaseDataV3, new();
        
        /// <summary>
        /// Optional item count; null when not reported.
        /// </summary>
        public int? Count { get; set; }
    }

    /// <summary>
    /// Base class for all responses with no data.
    /// </summary>
    public class EmptyDataV3
    {

    }

    /// <summary>
    /// Generic class supports data for responses.
    /// </summary>
    /// <typeparam name="T">Data class.</typeparam>
    public class RandomDataV3<T> : EmptyDataV3
    {
        /// <summary>
        /// Data to be returned.
        /// </summary>
        public T Value { get; set; }
    }
}
