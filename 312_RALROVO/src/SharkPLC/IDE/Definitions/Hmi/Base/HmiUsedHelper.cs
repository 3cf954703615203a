/*
 * Tracks the HMI links that point at one target and caches whether any exist. Every member runs
 * inside TryRunTransaction; when no transaction starts, IsUsed and GetIsUsed return false and
 * Remove returns true. Subclasses supply Target and UpdateValue.
 */
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  public abstract class HmiUsedHelper : DisposeTransactionsPatternBase, IDisposable
  {
    public abstract object Target { get; }

    protected List<IHmiLinkBase> m_Links;
    /// <summary>
    /// Null means not yet computed; IsUsed fills it from the link count.
    /// </summary>
    protected bool? m_IsUsed;

    protected HmiUsedHelper()
    {
      m_Links = new List<IHmiLinkBase>();
    }

    public bool IsUsed
    {
      get
      {
        if (TryRunTransaction(out IDisposable transaction))
        {
          using (transaction)
          {
            if (m_IsUsed != null)
              return m_IsUsed.Value;

            return (m_IsUsed = (m_Links.Count > 0)).Value;
          }
        }

        return false;
      }
    }


    /// <summary>
    /// Unlike IsUsed, always recomputes and overwrites the cached value.
    /// </summary>
    protected bool GetIsUsed()
    {
      if (TryRunTransaction(out IDisposable transaction))
      {
        using (transaction)
        {
          return (m_IsUsed = (m_Links.Count > 0)).Value;
        }
      }

      return false;
    }

    /// <summary>
    /// Duplicates are not checked, so a link added twice needs two removals.
    /// </summary>
    internal void Add(IHmiLinkBase link)
    {
      if (TryRunTransaction(out IDisposable transaction))
      {
        using (transaction)
        {
          m_Links.Add(link);

          UpdateValue();
        }
      }
    }

    public void Invalidate()
    {
      if (TryRunTransaction(out IDisposable transaction))
      {
        using (transaction)
        {
          UpdateValue();
        }
      }
    }

    /// <summary>
    /// Removes the first matching instance only. Returning true, either when the list is empty or
    /// when no transaction starts, makes the manager drop and dispose this helper.
    /// </summary>
    internal bool Remove(IHmiLinkBase link)
    {
      if (TryRunTransaction(out IDisposable transaction))
      {
        using (transaction)
        {
          for (int i = 0; i < m_Links.Count; i++)
            if (m_Links[i] == link)
            {
              m_Links.RemoveAt(i);
              UpdateValue();
              break;
            }

          return m_Links.Count == 0;
        }
      }

      return true;
    }

    protected abstract void UpdateValue();

    /// <summary>
    /// OnDisposing runs before the list is cleared, so subclasses still see the links. Afterwards
    /// m_Links is null.
    /// </summary>
    protected override void DisposeInternal()
    {
      OnDisposing();

      m_Links.Clear();
      m_Links = null;
    }

    protected virtual void OnDisposing()
    {
    }
  }
}
