namespace RALROVO.SCADA.Shared.Data 
{
    /// <seealso cref="DataPoint" />
    /// <seealso cref="IDataFilter" />
    /// <seealso cref="IDataFilterRegister" />
    public interface IDataFilterProvider
    {
        /// <summary>
        /// Creates specific data point filter according to the original wizard values.
        /// </summary>
        /// <param name="parameter">The complete description of the filter parameters.</param>
        /// <returns>An object corresponding to the specific request.</returns>
        IDataFilter CreateFilter(DataFilterParameter parameter);
    }
}
