/*
 * Contract for objects with a settable IsFocused flag for focus state.
 */
namespace RALROVO.ApplicationModel
{
    public interface IFocusable
    {
        bool IsFocused { get; set; }
    }
}
