/*
 * Holds a settable sequence of tags, with methods to add or remove one tag.
 */
using System.Collections.Generic;
using RALROVO.Core.Collections;
using RALROVO.Core.Collections.Tree;

namespace RALROVO.Core.Extensibility
{
  public interface ITaggable
  {
    void AddTag(ITag tag);

    void RemoveTag(ITag tag);

    IEnumerable<ITag> Tags { get; set; }
  }
}
