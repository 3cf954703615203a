using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Persistence
{
    /// <summary>
    /// Interface for merge values
    /// </summary>
    public interface IMergeableValue
    {
        /// <summary>
        /// Merges the other item into current item
        /// </summary>
        /// <param name="other">The other item</param>
        /// <param name="contextParams">The merge context params</param>
        /// <returns>result of merge</returns>
        bool Merge(IMergeableValue other, MergeContextParams contextParams);
    }
}
