namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Offers an interface for registration of data point filters.
    /// </summary>
    /// <seealso cref="IDataFilter" />
    /// <seealso cref="IDataFilterProvider" />
    /// <seealso cref="DataPoint" />
    public interface IDataFilterRegister
    {
        /// <summary>
        /// Registers a filter under the specified <see cref="DataFilterDescriptor.Name"/>.
        /// </summary>
        /// <param name="descriptor">Name and other information about the filter to register.</param>
        /// <param name="provider">A provider for this specific filter.</param>
        /// <remarks>A filter descriptor with a specific name shall be present in the kernel call index (i.e. methods marked with RALROVO.Core.Messaging.KernelMethodAttribute with UsageDescrption <c>datapoints/register/filter</c>).
        /// An attempt to register a filter that is already registered will cause an exception to be thrown.</remarks>
        void Add(DataFilterDescriptor descriptor, IDataFilterProvider provider);
    }
}
