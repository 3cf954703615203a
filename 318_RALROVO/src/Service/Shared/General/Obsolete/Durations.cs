/*
 * Accumulates elapsed milliseconds per named action in a dictionary and formats the results. The
 * DurationRun variants time a delegate with a Stopwatch and, while it runs, set m_CurrentTitle so
 * DurationInc calls made inside it are recorded under "outer.inner" keys. Repeated titles add up
 * rather than overwrite. CollectDurationsFormatted reports a total plus the entries that are large
 * relative to it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System;
using System.Threading.Tasks;

namespace RALROVO.Service.Shared.General.Obsolete
{
  public class Durations
  {
    /// <summary>
    /// Reset doubles as initialization, creating the dictionary and clearing the prefix.
    /// </summary>
    public Durations()
    {
      Reset();
    }

    public void Reset()
    {
      m_Durations = new Dictionary<string, long>();
      m_CurrentTitle = string.Empty;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void DurationInc(string actionTitle, long elapsedMilliseconds)
    {
      // With m_CurrentTitle "load" and actionTitle "parse" the key is "load.parse"; with no
      // current title it is just "parse".
      var actionTitleFull = m_CurrentTitle == string.Empty ? actionTitle : (m_CurrentTitle + "." + actionTitle);
      // A repeated key accumulates: 40 ms and then 25 ms leave 65 ms.
      if (m_Durations.TryGetValue(actionTitleFull, out var currentMilliseconds)) {
        elapsedMilliseconds += currentMilliseconds;
      }
      m_Durations[actionTitleFull] = elapsedMilliseconds;
    }


    public async Task DurationRunAsync(string actionTitle, Func<Task> task)
    {
      var durationWatch = new Stopwatch();
      durationWatch.Start();
      // Only one title is held, not a stack: a nested DurationRun replaces it, clears it when it
      // ends, and records its own time under its bare title.
      m_CurrentTitle = actionTitle;
      try
      {
        // Awaiting here makes the measured time cover the whole asynchronous work, not just the
        // moment the task is returned.
        await task();
      }
      finally
      {
        // Clearing the title before DurationInc keeps this action's own time under its bare title
        // instead of "title.title"; the finally block records it even when the action throws.
        m_CurrentTitle = string.Empty;
        DurationInc(actionTitle, durationWatch.ElapsedMilliseconds);
      }
    }

    public async Task<T> DurationRunAsync<T>(string actionTitle, Func<Task<T>> task)
    {
      var durationWatch = new Stopwatch();
      durationWatch.Start();
      m_CurrentTitle = actionTitle;
      try
      {
        return await task();
      }
      finally
      {
        m_CurrentTitle = string.Empty;
        DurationInc(actionTitle, durationWatch.ElapsedMilliseconds);
      }
    }


    public void DurationRun(string actionTitle, Action action)
    {
      var durationWatch = new Stopwatch();
      durationWatch.Start();
      m_CurrentTitle = actionTitle;
      try
      {
        action();
      }
      finally
      {
        m_CurrentTitle = string.Empty;
        DurationInc(actionTitle, durationWatch.ElapsedMilliseconds);
      }
    }

    /// <summary>
    /// Synchronous counterpart of the generic async overload; the result passes through after the
    /// time is recorded.
    /// </summary>
    public T DurationRun<T>(string actionTitle, Func<T> func)
    {
      var durationWatch = new Stopwatch();
      durationWatch.Start();
      m_CurrentTitle = actionTitle;
      try
      {
        return func();
      }
      finally
      {
        m_CurrentTitle = string.Empty;
        DurationInc(actionTitle, durationWatch.ElapsedMilliseconds);
      }
    }

    /// <summary>
    /// Expects the full key, including any "outer." prefix; a missing key gives "N/A", others give
    /// text such as "150 ms".
    /// </summary>
    public string GetDuration(string actionTitle)
    {
      return m_Durations.TryGetValue(actionTitle, out var m) ? m + " ms" : "N/A";
    }

    public bool TryGetDuration(string actionTitle, out long duration)
    {
      return m_Durations.TryGetValue(actionTitle, out duration);
    }

    /// <summary>
    /// Collects durations that were approx. at least 10% of the total time.
    /// </summary>
    /// <param name="totalActionTitle">Title for total duration.</param>
    /// <returns>Formatted text.</returns>
    public string CollectDurationsFormatted(string totalActionTitle)
    {
      // A missing total becomes -1, which makes the limit -1 / 10 = 0, so every other entry above
      // 0 ms is listed.
      if (!m_Durations.TryGetValue(totalActionTitle, out var total)) {
        total = -1;
      }

      // Entries must exceed a tenth of the total: a total of 1000 gives limit 100, so 150 ms is
      // listed and exactly 100 ms is not.
      var limit = total / 10;
      var sb = new StringBuilder();
      // Entries appear in the dictionary's enumeration order.
      foreach (var pair in m_Durations) {
        if (pair.Key != totalActionTitle && pair.Value > limit) {
          sb.AppendFormat("{0}: {1} ms, ", pair.Key, pair.Value);
        }
      }

      if (sb.Length > 0) {
        // Drops the trailing ", " after the last entry, giving e.g. "1000 ms (load.parse: 150 ms,
        // save: 300 ms)".
        sb.Remove(sb.Length - 2, 2);
        if (total == -1) {
          return $"({sb})";
        } else {
          return $"{total} ms ({sb})";
        }
      } else {
        if (total == -1) {
          return $"N/A";
        } else {
          return $"{total} ms";
        }
      }
    }

    private Dictionary<string, long> m_Durations;

    private string m_CurrentTitle;
  }
}
