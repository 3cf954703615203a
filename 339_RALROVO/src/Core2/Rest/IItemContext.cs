namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Interface for objects containing identificator - imeplement it if entity hava ID
    /// </summary>
    public interface IItemContext
    {
        /// <summary>
        /// The result type is not fixed here; each entity chooses which object it returns.
        /// </summary>
        object GetIdentificator();
    }
}
