namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Only stores the initial value; this class performs no comparison.
    /// </summary>
    public class ValueItemMin : ValueItem
    {
        /// <summary>
        /// To determine the recent minimum value. 
        /// This limit is setting (=&lt;) of minimum value. 
        /// Will be the minimum value unchanged if the other value will be smaller and its value will be unchanged if greater.
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="value">Value</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItemMin(string id, double value, string unit) : base(id, value, unit)
        {
        }
    }
}
