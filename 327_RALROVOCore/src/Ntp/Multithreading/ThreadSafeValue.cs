/*
 * Wraps a single value so that each get and each set takes a lock on the wrapper; ToString returns
 * null when the value is null.
 */
namespace RALROVO.Core.Ntp.Multithreading
{
  // called under lock(ThreadSafeValue)
  public class ThreadSafeValue<T>
  {
    private T m_Value;

    public ThreadSafeValue(T initialValue)
    {
      m_Value = initialValue;
    }

#pragma warning disable CA1721 // Název vlastnosti by neměl být podobný názvu metody
    public T Value
    {
      get
      {
        lock (this)
          return m_Value;
      }
      set
      {
        lock (this)
          m_Value = value;
      }
    }
#pragma warning restore CA1721 // Název vlastnosti by neměl být podobný názvu metody

    public override string ToString()
    {
      return Value?.ToString();
    }
  }
}
