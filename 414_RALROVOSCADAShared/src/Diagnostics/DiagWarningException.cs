/*
 * Exceptions that carry a diagnostic meaning, telling whether a failure counts as a warning, a
 * skip or a cancellation.
 */
using System;
using System.Linq;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public enum DiagExceptionMeaning
  {
    Warning,
    Skip,
    // aborts the whole start or stop (141's DiagBase rethrows it)
    Cancel
  }

  /// <summary>
  /// Meaning is set once in the constructor and exposed read-only.
  /// </summary>
  public abstract class DiagException : Exception
  {
    private DiagExceptionMeaning m_Meaning;
    public DiagExceptionMeaning Meaning
    {
      get { return this.m_Meaning; }
    }

    public DiagException(DiagExceptionMeaning meaning, string message, Exception innerException)
    :base(message, innerException)
    {
      this.m_Meaning = meaning;
    }
  }

  /// <summary>
  /// Warning and skipping exceptions have no inner exception and differ only in the meaning they
  /// pass to the base class.
  /// </summary>
  public class DiagWarningException : DiagException
  {
    public DiagWarningException(string message)
      : base(DiagExceptionMeaning.Warning, message, null)
    {
    }
  }

  public class DiagSkippingException : DiagException
  {
    public DiagSkippingException(string message)
      : base(DiagExceptionMeaning.Skip, message, null)
    {
    }
  }
}
