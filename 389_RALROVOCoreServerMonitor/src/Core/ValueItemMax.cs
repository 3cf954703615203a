namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Only stores the initial value; this class performs no comparison.
    /// </summary>
    public class ValueItemMax : ValueItem
    {
        /// <summary>
        /// To determine the recent maximum value. 
        /// This limit is setting (>=) of maximum value. 
        /// Will be the maximum value unchanged if the other value will be greater and its value will be unchanged if smaller.
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="value">Value</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItemMax(string id, double value, string unit) : base(id, value, unit)
        {
        }
    }
}
