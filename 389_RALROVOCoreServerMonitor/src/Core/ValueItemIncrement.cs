namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Adds no behaviour; the value is stored exactly as given.
    /// </summary>
    public class ValueItemIncrement : ValueItem
    {
        /// <summary>
        /// Increment measurement.
        /// Can be used simple counters or increments.
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="value">Value</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItemIncrement(string id, double value, string unit) : base(id, value, unit)
        {
        }
    }
}
