/*
 * Contract for objects whose visibility is read and set through IsVisible.
 */
namespace RALROVO.ApplicationModel
{
    public interface IHiddeable
    {
        bool IsVisible { get; set; }
    }
}
