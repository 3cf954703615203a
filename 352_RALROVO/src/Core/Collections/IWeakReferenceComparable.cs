namespace RALROVO.Core.Collections
{
    /// <summary>
    /// Represents entity that encapsulate weak reference and provides ability
    /// to compare current instance and unknown one.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IWeakReferenceComparable<T> : IWeakReferenceProvider
        where T : class
    {
        /// <summary>
        /// Tries to equals.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="ownTarget">The own target.</param>
        /// <returns>
        /// True if same; otherwise, false.
        /// </returns>
        bool TryEquals(T target, out T ownTarget);
    }
}
