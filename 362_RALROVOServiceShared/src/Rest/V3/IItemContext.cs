namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Apply to request class - represents a property which is used as identifier for query by identifier
    /// </summary>
    public interface IItemContext
    {
        /// <summary>
        /// Returns identifier
        /// </summary>
        /// <returns>identifier</returns>
        object GetIdentificator();
    }
}
