/*
 * Data grid column exposing the FilterBase filter applied to its values.
 */
using RALROVO.ApplicationModel.View.Filtering;

namespace RALROVO.ApplicationModel
{
    public interface IFilterDataGridColumn
    {
        FilterBase Filter { get; }
    }
}
