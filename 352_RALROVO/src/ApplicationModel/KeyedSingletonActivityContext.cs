/*
 * Keeps at most one live activity context per key, in one process-wide concurrent set.
 * Constructing a context registers it there and throws ApplicationException when an equal key is
 * already live; DisposeCore removes it again. Contexts compare and hash by their key, and a
 * context also counts as equal to its bare key, so the set can be probed with either. Create and
 * TryCreate record the caller's file and line for the debugger display and for ToString.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using RALROVO.Core.Logging;


namespace RALROVO.ApplicationModel
{
  [DebuggerDisplay("keysingleton, act = {m_ActivationCount}, key = {m_Key}, file = {m_File}, line = {m_Line}")]
  public class KeyedSingletonActivityContext : ActivityContextBase, IEquatable<KeyedSingletonActivityContext>
  {
    /// <summary>
    /// The keys are the contexts themselves; the values stay null and only membership matters.
    /// </summary>
    static ConcurrentDictionary<object, object> m_Current = new ConcurrentDictionary<object, object>();
    /// <summary>
    /// A lazy query over the live dictionary, so each enumeration sees the contexts registered at
    /// that moment.
    /// </summary>
    static IEnumerable<KeyedSingletonActivityContext> m_CurrentSet = m_Current.Select(c => (KeyedSingletonActivityContext) c.Key);
    readonly object m_Key;
    readonly string m_File;
    readonly int m_Line;

    public static IEnumerable<KeyedSingletonActivityContext> Current { get { return m_CurrentSet; } }
    public static IEnumerable<object> CurrentKeys { get { return m_CurrentSet.Select(x => x.m_Key); } }

    private KeyedSingletonActivityContext(object key, string file, int line)
    {
      if (key == null)
        throw new ArgumentNullException("key");

      m_Key = key;
      m_File = file;
      m_Line = line;

      // TryAdd rejects a second context whose key equals a live one, because equality and hashing
      // both go by key.
      if (!m_Current.TryAdd(this, null))
      {
        // Takes the rejected instance back out of ActivityContext.InternalCurrent before the
        // exception leaves the constructor.
        ActivityContext.InternalCurrent.Remove(this);
        throw new ApplicationException(string.Format("Can't declare a singleton activity context with the key '{0}'", key));
      }
    }

    public static KeyedSingletonActivityContext Create(object key, [CallerFilePath] string file ="", [CallerLineNumber] int line =0)
    {
      return new KeyedSingletonActivityContext(key, file, line);
    }

    public static bool TryCreate(object key, out KeyedSingletonActivityContext result, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
      result = null;
      // Only the duplicate-key ApplicationException is caught; a null key still throws
      // ArgumentNullException.
      try
      {
        result = Create(key,file,line);
        return true;
      }
      catch (ApplicationException)
      {
        return false;
      }
    }

    public static bool TryGet(object key, out KeyedSingletonActivityContext result)
    {
      // Linear scan over the live contexts, comparing keys with object.Equals.
      result = Current.FirstOrDefault(c => object.Equals(c.m_Key, key));
      return result != null;
    }

    public static bool AnyKeyOfType<T>()
      where T : class
    {
      return CurrentKeys.OfType<T>().FirstOrDefault() != null;
    }

    public static bool CanBeCreated(object key)
    {
      return !m_Current.ContainsKey(key);
    }

    public static bool CanBeCreated(params object[] key)
    {
      // An empty key array returns true; a single key that is already taken makes the result
      // false.
      for (int i = 0; i < key.Length; i++)
      {
        if (!CanBeCreated(key[i]))
          return false;
      }

      return true;
    }


    protected override void DisposeCore()
    {
      object dummy;
      if (!m_Current.TryRemove(this, out dummy))
        throw new ApplicationException();
    }

    public override int GetHashCode()
    {
      return m_Key.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      return object.Equals(obj, m_Key) || Equals(obj as KeyedSingletonActivityContext);
    }

    public bool Equals(KeyedSingletonActivityContext other)
    {
      return other != null && object.Equals(other.m_Key, m_Key);
    }

    public override bool ExtendsLifetime
    {
      get { return true; }
    }

    public override string ToString()
    {
      return string.Format("keysingleton, act = {0}, key = {1}, file = {2}, line = {3}", m_ActivationCount, m_Key, m_File, m_Line);
    }

  }
}
