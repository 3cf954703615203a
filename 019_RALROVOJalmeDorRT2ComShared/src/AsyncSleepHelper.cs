using System;
using RALROVO.Core.Multithreading;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Class defines basic asynchronous delays for using in all drivers in a consistent manner.
  /// </summary>
  public static class AsyncSleepHelper
  {
    /// <summary>
    /// These instances are shared by every caller; each driver passes its own sleeper when it waits
    /// on one.
    /// </summary>
    public static readonly AsyncSleep TimeBase10ms = new AsyncSleep(TimeSpan.FromMilliseconds(10));
    public static readonly AsyncSleep TimeBase20ms = new AsyncSleep(TimeSpan.FromMilliseconds(20));
    public static readonly AsyncSleep TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));
    public static readonly AsyncSleep TimeBase500ms = new AsyncSleep(TimeSpan.FromMilliseconds(500));
  } // AsyncSleepHelper

} // namespace RALROVO.JalmeDor.RT2Com.Shared
