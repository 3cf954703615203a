/*
 * Pairs a source object with its name before renaming; OldName is stored on the non-generic
 * RenameItem base.
 */
using System;

namespace RALROVO.Core
{
  public class RenameItem<T> : RenameItem
  {
    private T m_SourceItem;
    public T SourceItem
    {
      get
      {
        return this.m_SourceItem;
      }
    }
    public RenameItem(T sourceItem, String oldName)
    {
      this.m_SourceItem = sourceItem;
      this.OldName = oldName;
    }

  }
}
