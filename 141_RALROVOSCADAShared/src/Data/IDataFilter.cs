using System.Linq;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// A filter applied to a single data point.
    /// </summary>
    public interface IDataFilter
    {
        /// <summary>
        /// Determines if the specified data point is correct according to the rules provided by the filter.
        /// </summary>
        /// <param name="dp">The data point to test.</param>
        /// <returns>An information about the satisfaction of this filter. May be *null*.</returns>
        /// An array of structures which combination is a answer from a specific filter; it can be null.
        ISuitabilityResult[] IsSuitable(DataPoint dp);
    }
}
