/*
 * Holds one status report: a status, an optional error and message, and timestamp and duration
 * slots, with a readable text form and equality.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  [DebuggerDisplay("{ToString()}")]
  public class DiagStatusInfo : IEquatable<DiagStatusInfo>
  {
    public DiagStatus Status;
    public Exception Error;
    public string Message;
    public DateTime? Timestamp;
    public TimeSpan? Duration;

    public DiagStatusInfo(DiagStatus status, Exception error = null, string message = null)
    {
      this.Status = status;
      this.Error = error;
      this.Message = message;
      this.Timestamp = null;
    }

    public static readonly DiagStatusInfo None = new DiagStatusInfo(DiagStatus.None);

    public string Error_OneLine
    {
      get
      {
        // CRLF is replaced before lone LF and CR, so "a\r\nb" becomes "a | b" rather than "a | |
        // b"; a null Error yields null.
        return this.Error?.GetMessages(false).Trim().Replace("\r\n", " | ").Replace("\n", " | ").Replace("\r", " | ");
      }
    }

    /// <summary>
    /// Gives text such as "StartFailed (Message: m) (Error: e)", leaving out each part that is
    /// null.
    /// </summary>
    public override string ToString()
    {
      var sb = new StringBuilder();
      sb.Append(this.Status);
      if (this.Message != null)
        sb.AppendFormat(" (Message: {0})", this.Message);
      if (this.Error != null)
        sb.AppendFormat(" (Error: {0})", this.Error.Message);
      return sb.ToString();
    }

    /// <summary>
    /// Compares Error by reference and Message by value and ignores Timestamp and Duration, so two
    /// reports that differ only in time are equal.
    /// </summary>
    public bool Equals(DiagStatusInfo other)
    {
      return other != null && this.Status == other.Status && this.Error == other.Error && this.Message == other.Message;
    }
  }
}
