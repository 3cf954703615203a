/*
 * Data grid column exposing the SortBase sort applied to its values.
 */
using RALROVO.ApplicationModel.View.Sorting;

namespace RALROVO.ApplicationModel
{
    public interface ISortDataGridColumn
    {
        SortBase Sort { get; }
    }
}
