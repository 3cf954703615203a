/*
 * Per-status counter that summarizes the statuses of a collection's children.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public class DiagStatusStats : Dictionary<DiagStatus, int>
  {
    /// <summary>
    /// Pre-fills every status with 0, so reading any status by index never throws.
    /// </summary>
    public DiagStatusStats()
    {
      foreach (var value in Enum.GetValues(typeof(DiagStatus)))
      {
        this.Add((DiagStatus)value, 0);
      }
    }

    public void Add(DiagStatus status)
    {
      if (ContainsKey(status))
        this[status]++;
      else
        Add(status, 1);
    }

    /// <summary>
    /// Lists only non-zero counts, such as "Started:3, StartFailed:1", and drops the last ", ";
    /// when all are zero it returns "no items".
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      foreach (var value in Enum.GetValues(typeof(DiagStatus)))
      {
        int count;
        if (this.TryGetValue((DiagStatus)value, out count) && count > 0)
          sb.AppendFormat("{0}:{1}, ", value, count);
      }
      if (sb.Length == 0)
        return "no items";
      else
        return sb.ToString().Substring(0, sb.Length - 2);
    }
  }
}
