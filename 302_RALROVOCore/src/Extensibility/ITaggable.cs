using System.Collections.Generic;

namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// Provides simple and generic support for metadata about the object without changing it's structure or interface (see <see cref="ITag"/>).
    /// This metadata can hold set of informations about how to handle the object in specific tasks. 
    /// Different tags can be used for the object simultaneously.
    /// </summary>
    /// <remarks>When merging two groups it is advantageous to avoid typecasting to <see cref="ITaggable"/>, instead create method in GroupsContainer derived class
    /// which does the merging of your tags.</remarks>
    public interface ITaggable
    {
        /// <summary>
        /// Adds the tag to collection of tags.
        /// </summary>
        /// <param name="tag">tag to add</param>
        void AddTag(ITag tag);
         
        /// <summary>
        /// Removes the tag from collection of tags. Since tags are forms of <see cref="ITag"/> interface, it's recommended to use generic <see cref="IEnumerable{ITag}"/>
        /// to enumerate current tags and <see cref="RemoveTag"/> to remove unwanted tag (to prevent unnecessary downcasting needs).
        /// </summary>
        /// <param name="tag">tag to remove</param>
        void RemoveTag(ITag tag);

        /// <summary>
        /// Gets or sets collections of tags.
        /// </summary>
        IEnumerable<ITag> Tags
        {
            // The setter replaces the whole collection of tags. Use AddTag and RemoveTag to change
            // single tags without touching the rest.
            get;
            set; 
        }
    }
}
