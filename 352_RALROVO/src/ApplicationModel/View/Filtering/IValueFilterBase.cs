/*
 * Value filter contract reporting through IsFiltering whether it currently filters.
 */
namespace RALROVO.ApplicationModel.View.Filtering
{
    public interface IValueFilterBase
    {
        bool IsFiltering { get; }
    }
}
