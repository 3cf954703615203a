/*
 * Contract for objects with a settable IsSelected flag for selection state.
 */
namespace RALROVO.ApplicationModel
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
