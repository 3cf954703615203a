/*
 * Keeps a table of named monitored values that is shared between threads and turns it into a
 * ServerInfo snapshot for the monitoring service. Plain values are set directly, incremented, or
 * kept as a minimum or maximum. The Calculate…RateMinute methods create one of the rate item kinds
 * with a 60-second window on first use and register it for sampling. A repeating timer started by
 * the constructor calls SampleMaker on each tick, which makes every rate item take a sample and,
 * about once a minute, recount its result. Callers and the timer thread both reach the table, the
 * rate list and the recount time only while holding the lock on m_Values.
 */
using System;

using System.Collections.Generic;
using System.Timers;
using System.Globalization;
using RALROVO.Core.ServerMonitor.Shared;

namespace RALROVO.Core.ServerMonitor.Core
{
  public class ValuesStore : IMonitoredDataProvider
  {

    /// <summary>
    /// Key and value pair for SetValues batches; ToString shows it as key:value.
    /// </summary>
    public struct KeyValuePair
    {
      public string Key;
      public object Value;

      public KeyValuePair(string key, object value)
      {
        this.Key = key;
        this.Value = value;
      }

      public override string ToString()
      {
        return string.Format("{0}:{1}", this.Key, this.Value);
      }
    }
    //---------------------------------------------------------------------------------

    private static Type[] m_AllowedValueTypes = new Type[] { typeof(int),
                                                             typeof(long),
                                                             typeof(double),
                                                             typeof(string),
                                                             typeof(DateTime)};

    #region "RATING"
    /// <summary>
    /// Creates the list of rate items and starts the repeating sample timer. It is called only from
    /// the constructor, so sampling runs from construction onward, every 50 ms with the
    /// one-argument constructor.
    /// </summary>
    private void InitalizeRateStore(double sampleIntervalMiliseconds)
    {
      m_RatingValues = new List<IValueItemRate>();

      m_SampleTimer = new Timer();
      m_SampleTimer.Elapsed += new ElapsedEventHandler(SampleMaker);
      m_SampleTimer.Interval = sampleIntervalMiliseconds;
      m_SampleTimer.AutoReset = true;
      m_SampleTimer.Start();
      // Starting point for the once-a-minute recount check in SampleMaker.
      m_LastRecountSamples = DateTime.UtcNow;
    }

    /// <summary>
    /// Adds an increment to a per-minute rate counter, creating the counter on first use. If the
    /// key already holds another kind of item, the as cast yields null and ArgumentException is
    /// thrown.
    /// </summary>
    public void CalculateRateMinute(string key, double increment)
    {
      lock (this.m_Values)
      {
        ValueItem valueItem;
        if (!this.m_Values.TryGetValue(key, out valueItem))
        {
          valueItem = new ValueItemRate(key, new TimeSpan(0, 0, 60), "values/min");
          this.m_Values.Add(key, valueItem);
          // Registering the item here is what makes the timer sample it; items created by the
          // plain setters are never sampled.
          this.m_RatingValues.Add(valueItem as IValueItemRate);
        }

        ValueItemRate valueItemRateMin = valueItem as ValueItemRate;

        if (valueItemRateMin == null)
          throw new ArgumentException("Internal error, this key is not rate type: " + key);

        valueItemRateMin.RateIt(increment);
      }
    }


    /// <summary>
    /// Counts the distinct strings seen under key in the last minute, using the same
    /// create-or-check rule as CalculateRateMinute.
    /// </summary>
    public void CalculateUniqueValueRateMinute(string key, string value)
    {
      lock (this.m_Values)
      {
        ValueItem valueItem;
        if (!this.m_Values.TryGetValue(key, out valueItem))
        {
          valueItem = new ValueItemRateUnique(key, new TimeSpan(0, 0, 60), "uniqueValues/min");
          this.m_Values.Add(key, valueItem);
          this.m_RatingValues.Add(valueItem as IValueItemRate);
        }

        ValueItemRateUnique valueItemRateMin = valueItem as ValueItemRateUnique;

        if (valueItemRateMin == null)
          throw new ArgumentException("Internal error, this key is not rate type: " + key);

        valueItemRateMin.RateIt(value);
      }
    }

    /// <summary>
    /// Tracks the largest value reported under key in the last minute.
    /// </summary>
    public void CalculateMaxValueRateMinute(string key, double value)
    {
      lock (this.m_Values)
      {
        ValueItem valueItem;
        if (!this.m_Values.TryGetValue(key, out valueItem))
        {
          valueItem = new ValueItemRateMax(key, new TimeSpan(0, 0, 60), "values/min");
          this.m_Values.Add(key, valueItem);
          this.m_RatingValues.Add(valueItem as IValueItemRate);
        }

        ValueItemRateMax valueItemRateMin = valueItem as ValueItemRateMax;

        if (valueItemRateMin == null)
          throw new ArgumentException("Internal error, this key is not rate type: " + key);

        valueItemRateMin.RateIt(value);
      }
    }

    /// <summary>
    /// Tracks the unweighted average of the values reported under key in the last minute.
    /// </summary>
    public void CalculateAverageValueRateMinute(string key, double value)
    {
      lock (this.m_Values)
      {
        ValueItem valueItem;
        if (!this.m_Values.TryGetValue(key, out valueItem))
        {
          valueItem = new ValueItemRateAverage(key, new TimeSpan(0, 0, 60), "values/min");
          this.m_Values.Add(key, valueItem);
          this.m_RatingValues.Add(valueItem as IValueItemRate);
        }

        ValueItemRateAverage valueItemRateMin = valueItem as ValueItemRateAverage;

        if (valueItemRateMin == null)
          throw new ArgumentException("Internal error, this key is not rate type: " + key);

        valueItemRateMin.RateIt(value);
      }
    }

    /// <summary>
    /// Tracks a weighted average over the last minute under key.
    /// </summary>
    public void CalculateWeightedAverageValueRateMinute(string key, double value, double weight)
    {
      lock (this.m_Values)
      {
        ValueItem valueItem;
        if (!this.m_Values.TryGetValue(key, out valueItem))
        {
          valueItem = new ValueItemRateWeightedAverage(key, new TimeSpan(0, 0, 60), "values/min");
          this.m_Values.Add(key, valueItem);
          this.m_RatingValues.Add(valueItem as IValueItemRate);
        }

        // Because ValueItemRateAverage derives from ValueItemRateWeightedAverage, a key created by
        // CalculateAverageValueRateMinute also passes this cast, but a key created here is
        // rejected by CalculateAverageValueRateMinute.
        ValueItemRateWeightedAverage valueItemRateMin = valueItem as ValueItemRateWeightedAverage;

        if (valueItemRateMin == null)
          throw new ArgumentException("Internal error, this key is not rate type: " + key);

        valueItemRateMin.RateIt(value, weight);
      }
    }

    /// <summary>
    /// Tracks the approximate median of the values reported under key in the last minute.
    /// </summary>
    public void CalculateMedianValueRateMinute(string key, double value)
    {
      lock (this.m_Values)
      {
        ValueItem valueItem;
        if (!this.m_Values.TryGetValue(key, out valueItem))
        {
          valueItem = new ValueItemRateMedian(key, new TimeSpan(0, 0, 60), "values/min");
          this.m_Values.Add(key, valueItem);
          this.m_RatingValues.Add(valueItem as IValueItemRate);
        }

        ValueItemRateMedian valueItemRateMin = valueItem as ValueItemRateMedian;

        if (valueItemRateMin == null)
          throw new ArgumentException("Internal error, this key is not rate type: " + key);

        valueItemRateMin.RateIt(value);
      }
    }


    /// <summary>
    /// Runs on a timer thread on every tick and takes the lock, so callers cannot change rate items
    /// during sampling. The signal time is converted to UTC to match the UTC times the rate items
    /// compare against.
    /// </summary>
    void SampleMaker(object sender, ElapsedEventArgs e)
    {
      lock (this.m_Values)
      {
        DateTime sampleTime = e.SignalTime.ToUniversalTime();
        bool recountSamplesRateMinute = false;

        // Once more than a minute has passed since the last recount, every item also recounts on
        // this tick; with 50 ms ticks that happens roughly every 1200 ticks.
        if ((sampleTime - this.m_LastRecountSamples).TotalMinutes > 1)
        {
          recountSamplesRateMinute = true;
          this.m_LastRecountSamples = sampleTime;
        }

        for (int i = 0; i < this.m_RatingValues.Count; i++)
        {
          this.m_RatingValues[i].SampleMaker(sender, sampleTime);

          if (recountSamplesRateMinute)
          {
            this.m_RatingValues[i].RecountSamplesRateMinute(sender, sampleTime);
          }
        }
      }
    }
    #endregion

    private List<IValueItemRate> m_RatingValues;
    private Timer m_SampleTimer;
    private DateTime m_LastRecountSamples;

  
    private string m_Id;

    #region IMonitoredServer Members

    public string Id { get { return m_Id; } }

    /// <summary>
    /// Maps each key to its item and also serves as the lock object for all shared state in this
    /// class.
    /// </summary>
    private Dictionary<string, ValueItem> m_Values;

    public ValuesStore(string id)
      : this(id, 50)
    { }

    public ValuesStore(string id, double sampleIntervalMiliseconds)
    {
      this.m_Id = id;

      this.m_Values = new Dictionary<string, ValueItem>();

      this.InitalizeRateStore(sampleIntervalMiliseconds);
    }

    /// <summary>
    /// Sets the unit for key, creating a plain item whose value stays null until a value is set.
    /// </summary>
    public void SetMetadata(string key, string unit)
    {
      lock (this.m_Values)
      {
        ValueItem valueItem;
        if (!this.m_Values.TryGetValue(key, out valueItem))
        {
          valueItem = new ValueItem(key);
          this.m_Values.Add(key, valueItem);
        }

        valueItem.Unit = unit;
      }
    }

    public void SetValue(string key, int value)
    {
      SetValuePrivate(key, value);
    }

    public void SetValue(string key, long value)
    {
      SetValuePrivate(key, value);
    }

    public void SetValue(string key, double value)
    {
      SetValuePrivate(key, value);
    }

    public void SetValue(string key, string value)
    {
      SetValuePrivate(key, value);
    }

    public void SetValue(string key, DateTime value)
    {
      SetValuePrivate(key, value);
    }

    /// <summary>
    /// The type is checked before the lock is taken, so a rejected value leaves the table
    /// unchanged. An existing item of any kind gets the new value through its Value setter.
    /// </summary>
    private void SetValuePrivate(string key, object value)
    {
      CheckValue(value);

      lock (this.m_Values)
      {
        ValueItem VI;
        if (!this.m_Values.TryGetValue(key, out VI))
        {
          VI = new ValueItem(key);
          this.m_Values.Add(key, VI);
        }

        VI.Value = value;
      }
    }

    /// <summary>
    /// Checks every value before storing anything, so one bad entry throws and leaves the whole
    /// batch unstored. A null or empty array does nothing, and a key repeated within one batch ends
    /// with its last value.
    /// </summary>
    public void SetValues(KeyValuePair[] data)
    {
      if (data == null || data.Length == 0)
        return;

      for (int i = 0; i < data.Length; i++)
        CheckValue(data[i].Value);

      ValueItem valueItem;
      lock (this.m_Values)
      {
        for (int i = 0; i < data.Length; i++)
        {
          if (!this.m_Values.TryGetValue(data[i].Key, out valueItem))
          {
            valueItem = new ValueItem(data[i].Key);
            this.m_Values.Add(data[i].Key, valueItem);
          }

          valueItem.Value = data[i].Value;
        }
      }
    }

    /// <summary>
    /// A missing key is created as the double 0, so an increment of 2.5 on a new key gives 2.5. The
    /// addition happens only when the stored value is a double; values of other types are left
    /// unchanged and no error is raised.
    /// </summary>
    public void IncrementValue(string key, double increment)
    {
      lock (this.m_Values)
      {
        ValueItem valueItem;
        if (!this.m_Values.TryGetValue(key, out valueItem))
        {
          valueItem = new ValueItem(key, 0);
          this.m_Values.Add(key, valueItem);
        }

        if (valueItem.Value.GetType() == typeof(double))
        {
          try
          {
            valueItem.Value = (double)valueItem.Value + increment;
          }
          catch (OverflowException)
          {
            valueItem.Value = 0d;
          }
        }
      }
    }

    /// <summary>
    /// A new key simply takes the value; after that, only a smaller double replaces it. For
    /// example, 5, then 3, then 4 leaves 3. A stored value that is not a double throws.
    /// </summary>
    public void SetMinValue(string key, double value)
    {
      lock (this.m_Values)
      {
        ValueItem valueItem;
        if (!this.m_Values.TryGetValue(key, out valueItem))
        {
          valueItem = new ValueItem(key, value);
          this.m_Values.Add(key, valueItem);
          return;
        }

        if (valueItem.Value.GetType() != typeof(double))
          throw new ArgumentException(
            "Not compatible stored value type: " + valueItem.Value.GetType());

        if (value < (double)valueItem.Value)
          valueItem.Value = value;
      }
    }

    /// <summary>
    /// Mirror of SetMinValue: a new key takes the value, and after that only a larger double
    /// replaces it.
    /// </summary>
    public void SetMaxValue(string key, double value)
    {
      lock (this.m_Values)
      {
        ValueItem valueItem;
        if (!this.m_Values.TryGetValue(key, out valueItem))
        {
          valueItem = new ValueItem(key, value);
          this.m_Values.Add(key, valueItem);
          return;
        }

        if (valueItem.Value.GetType() != typeof(double))
          throw new ArgumentException(
            "Not compatible stored value type: " + valueItem.Value.GetType());

        if (value > (double)valueItem.Value)
          valueItem.Value = value;
      }
    }

    /// <summary>
    /// Accepts only the exact types listed in m_AllowedValueTypes; null throws
    /// ArgumentNullException and every other type throws ArgumentException, so the method returns
    /// true or throws and never returns false.
    /// </summary>
    private bool CheckValue(object value)
    {
      if (value == null)
        throw new ArgumentNullException();

      bool typeOk = false;
      foreach (Type type in m_AllowedValueTypes)
      {
        if (type == value.GetType())
        {
          typeOk = true;
          break;
        }
      }

      if (!typeOk)
        throw new ArgumentException(
          "Not compatible type: " + value.GetType());

      return true;
    }

    #endregion

    #region IMonitoredDataProvider Members

    /// <summary>
    /// Builds the snapshot under the lock. Each item becomes a MonitoredValue holding its id, the
    /// full name of its value type, its value formatted with the invariant culture (so 1.5 is
    /// written as "1.5" in every locale), and its unit. Reading Value on rate items makes them
    /// recount, so the snapshot reflects the current window.
    /// </summary>
    public RALROVO.Core.ServerMonitor.Shared.ServerInfo GetInfo()
    {
      RALROVO.Core.ServerMonitor.Shared.ServerInfo serverInfo =
        new ServerInfo(this.m_Id);


      lock (this.m_Values)
      {
        foreach (ValueItem valueItem in this.m_Values.Values)
        {
          serverInfo.MonitoredValues.Add(new MonitoredValue(valueItem.Id,
                                         valueItem.Value.GetType().FullName,
                                         string.Format(CultureInfo.InvariantCulture, "{0}", valueItem.Value),
                                         valueItem.Unit));
        }
      }

      return serverInfo;
    }

    #endregion
  }
}
