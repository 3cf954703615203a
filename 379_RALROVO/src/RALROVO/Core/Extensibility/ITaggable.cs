using System.Collections.Generic;

namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// Tagging support pro jednomu objektu
    /// </summary>
    public interface ITaggable
    {
        /// <summary>
        /// Tagove informace
        /// </summary>
        IEnumerable<ITag> Tags { get; set; }

        /// <summary>
        /// Prida na konec existujicich tagu.
        /// </summary>
        /// <param name="tag">Tag k přidání</param>
        void AddTag(ITag tag);
        /// <summary>
        /// Odebere tag
        /// </summary>
        /// <param name="tag">Tag k odebrání</param>
        void RemoveTag(ITag tag);
    }
}
