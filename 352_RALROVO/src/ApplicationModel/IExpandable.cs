/*
 * Expansion state: whether expansion is allowed, possible, and currently in effect.
 */
namespace RALROVO.ApplicationModel
{
    public interface IExpandable
    {
        bool ExpandAllowed { get; set; }
        bool IsExpandable { get; }
        bool IsExpanded { get; set; }
    }
}
