/*
 * Contract for objects with a settable IsActive flag for activation state.
 */
namespace RALROVO.ApplicationModel
{
    public interface IActivable
    {
        bool IsActive { get; set; }
    }
}
