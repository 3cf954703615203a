using RALROVO.Core.DeviceAccess.Driver;
using RALROVO.Core.Diagnostics;
using RALROVO.Core.Logging;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Runtime;
using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Abstraction of RT2COM async communication driver.
  /// It defines native management and properly deriving the 
  /// custom deriving in order to unificate RALROVO communication subsystem.
  /// </summary>
  public abstract class AsyncDriverBase : IRalrovoSerializable
  {
    // general sleep timeouts
    protected static readonly AsyncSleep AsyncSleepTimeBase20ms = new AsyncSleep(TimeSpan.FromMilliseconds(20));
    protected static readonly AsyncSleep AsyncSleepTimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));

    /// <summary>
    /// Cleared by the stop signal; a derived loop is expected to check it and set m_Stopped when it
    /// exits.
    /// </summary>
    protected internal volatile bool m_Running; // marked volatile because of MT
    protected internal volatile bool m_Stopped; // marked volatile because of MT
    protected internal object m_StopTimeoutLock = new object();
    /// <summary>
    /// Null means wait without limit.
    /// </summary>
    protected internal DateTime? m_StopTimeout; // guarded by m_StopTimeoutLock

    /// <summary>
    /// Method called for starting the driver. It is necessary to content.
    /// </summary>
    /// <returns></returns>
    public abstract void StartExecution();

    /// <summary>
    /// Signals the driver to initiate stopping process.
    /// </summary>
    /// <param name="timeout">A relative amount of time avaialble for the operation.</param>
    public virtual void SetStopSignal(TimeSpan timeout)
    {
      m_Running = false; // marked volatile because of MT
      // Deactivating the sleeper wakes pending waits so the loop sees m_Running cleared without
      // waiting out its sleep.
      m_Sleeper.Active = false;
      lock (m_StopTimeoutLock)
      {
        m_StopTimeout = DateTime.UtcNow.Add(timeout);
      }
    }

    public virtual void SetStopSignal(DateTime? stopTimeout)
    {
      m_Running = false; // marked volatile because of MT
      m_Sleeper.Active = false;
      lock (m_StopTimeoutLock)
      {
        m_StopTimeout = stopTimeout;
      }
    }

    /// <summary>
    /// Method waits until the driver is stopped; but if timeout date-time-point
    /// is reached, an exception is raised.
    /// </summary>
    public virtual void Join()
    {
      DateTime? stopTimeout;
      lock (m_StopTimeoutLock)
      {
        // The deadline is read once, so a stop signal set after Join begins does not move it.
        stopTimeout = m_StopTimeout;
      }

      while (m_Stopped == false) // read without lock
      {
        // m_Stopped is polled every 100 ms, so Join returns up to that late.
        Thread.Sleep(100); // do not read continuously
        var timeInTicks = DateTime.UtcNow;
        if ((timeInTicks > stopTimeout) && (stopTimeout != null)) // null is infinity
        {
          Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Driver \"{0}\" cannot be Joined() - Timeout.", ToString());
          // (this method is called only on termination)
          throw new Exception("Waiting for Join() - Timeout.");
        }
      } // while m_Stopped
    } // Join()

    public virtual bool HasFinished(out string driverName_OnlyOnFinished, out bool timeoutExceeded)
    {
      DateTime? stopTimeout;
      lock (m_StopTimeoutLock)
      {
        stopTimeout = m_StopTimeout;
      }

      // Read once so the returned flag, the timeout test and the name all agree.
      var stoppedLocal = m_Stopped; // for the purpose of this function to eliminate potential change of this var in real-time

      timeoutExceeded = ((DateTime.UtcNow > stopTimeout) && (stopTimeout != null) && (stoppedLocal == false)); // null is infinity, if so, condition false

      driverName_OnlyOnFinished = stoppedLocal ? this.ToString() : null;

      return stoppedLocal;
    }

    /// <summary>
    /// Write element async using driver-specific method.
    /// The driver shall apply it lately during the read cycle.
    /// </summary>
    protected internal abstract void QueueWriteElement(IConversionContext conversionContext, WriteElement element, object value);

    protected async Task SleepOn50MsSleeper(int timeoutMs)
    {
      await AsyncSleepTimeBase50ms.Sleep(this.m_Sleeper, timeoutMs);
    }

    protected async Task SleepOn20MsSleeper(int timeoutMs)
    {
      await AsyncSleepTimeBase20ms.Sleep(this.m_Sleeper, timeoutMs);
    }

    /// <summary>
    /// Signals the driver a priority refresh request to the read groups containing thhe specified read element.
    /// </summary>
    /// <param name="readElement">Read element for which the priority requests are done.</param>
    protected internal abstract void PriorityRefreshSignalled(ReadElement readElement);

    /// <summary>
    /// Shared by both sleep helpers so one stop signal interrupts whichever is pending.
    /// </summary>
    protected AsyncSleep.Sleeper m_Sleeper = new AsyncSleep.Sleeper();

    public abstract void ReadFrom(IReader reader);

    public abstract void WriteTo(IWriter writer);

    public virtual string DefaultName
    {
      get { return "rt2drv"; }
    }

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }
  } // class AsyncDriverBase

} // namespace RALROVO.JalmeDor.RT2Com.Shared
