/*
 * Holds a view's parent, which can be assigned once. While it is unset any value is accepted; once
 * it is set only the same reference is, so even clearing it throws InvalidOperationException. The
 * generic form casts to T on get and through ParentSetter, so a value of the wrong type throws
 * InvalidCastException.
 */
using System;
using RALROVO.Core.Utility;
namespace RALROVO.ApplicationModel
{
  public class ParentInfo : PropertyChangedNotifierBase, IParentInfo<object>
  {
    private object m_Parent;
    public object Parent 
    { 
      get
      {
        return m_Parent;
      }
      set
      {
        if (m_Parent != null && m_Parent != value)
          throw new InvalidOperationException();
        DoPropertyChange(ref m_Parent, "Parent", value);
      }
    }

    object IParentInfo<object>.ParentSetter 
    { 
      set
      {
        Parent = value;
      }
    }
  }

  public class ParentInfo<T> : ParentInfo, IParentInfo<T>
  {
    public new T Parent 
    { 
      get
      {
        return (T) base.Parent;
      }
      set
      {
        base.Parent = value;
      }
    }

    object IParentInfo<T>.ParentSetter
    {
      set
      {
        Parent = (T) value;
      }
    }
  }
}
