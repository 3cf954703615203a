using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Collections.Tree;

namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// Marker interface pro odmergování tagů
    /// </summary>
    public interface IMergeable
    {
        /// <summary>
        /// Zmerguje dva uzly
        /// </summary>
        /// <param name="other">Uzel ktery se merguje</param>
        /// <returns>true = match element can be nulled false = NO nothing</returns>
        bool Merge(IMergeable other);
    }
}
