/*
 * Defines the abstract read element and a generic group of read elements that share one update
 * period. A driver calls the group's Init, which stamps its schedule and passes the driver, the
 * parent device and the group itself to each element's Init; an element keeps only the driver,
 * which it later needs to signal a priority refresh. The group tracks when its next update is due,
 * fans one comm-error flag out to every element on Update, and is the only one of the two that
 * persists anything: its element list and its update period.
 */
using System;
using System.Linq;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Reprezentuje jednotlivy komunikacni element.
  /// </summary>
  public abstract class ReadElement : CommElementBase
  {
    protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    /// <summary>
    /// Stays null until Init runs; PriorityRefreshSignalled throws ArgumentNullException while it
    /// is null.
    /// </summary>
    internal AsyncDriverBase m_BaseDriver = null;

    public abstract GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(IConversionContext conversionContext, Type typeToConvertTo);


    public ReadElement()
    {
    }

    /// <summary>
    /// The base implementation keeps only the driver; parentDevice and parentGroup are ignored here
    /// and exist for overrides. ReadGroup.Init passes the group itself as parentGroup.
    /// </summary>
    public virtual void Init<DT, RGET>(AsyncDriverBase baseDriver, DT parentDevice, RGET parentGroup)
    {
      m_BaseDriver = baseDriver;
    }


    [Obsolete("Use IDataPointSink")]
    public delegate void UpdateCallBack(ReadElement readElement, bool commError);

    /// <summary>
    /// Wraps the legacy delegate as a data point sink, so legacy callbacks and IDataPointSink
    /// instances are registered through the same mechanism.
    /// </summary>
    public void AddUpdateCallback(UpdateCallBack updateCallback)
    {
      AddDataPointSink(new DefaultUpdateCallbackWrapper(updateCallback));
    }

    [Obsolete("Use ClearDataPointSinks")]
    public void ClearUpdateCallbacks()
    {
      ClearDataPointSinks();
    }

    /// <summary>
    /// Hands this element to the driver for priority handling, so Init must have been called first.
    /// </summary>
    public virtual void PriorityRefreshSignalled()
    {
      if (m_BaseDriver == null)
      {
        throw new ArgumentNullException(nameof(m_BaseDriver));
      }

      m_BaseDriver.PriorityRefreshSignalled(this);
    }

    /// <summary>
    /// Writes and reads nothing for the element itself; ReadGroup stores its elements as a list of
    /// abstract objects.
    /// </summary>
    public override void ReadFrom(IReader reader)
    {

    }

    public override void WriteTo(IWriter writer)
    {

    }

    public override string DefaultName
    {
      get { return "re"; }
    }
  }

  /// <summary>
  /// Reprezentuje souhrn <see cref="ReadElement"/>, ktere maji spolecny automaticky update.
  /// </summary>
  public abstract class ReadGroup<RGET> : IRalrovoSerializable where RGET : ReadElement
  {
    protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    // Pole readElementu...
    protected RGET[] m_ReadElements;
    // ...a jako takovou vlatnost.
    public System.Collections.Generic.IList<RGET> ReadElements
    {
      // Returns the backing array, which is null until elements are added, loaded or cleared; as
      // an array it is fixed-size, so adding through IList throws NotSupportedException.
      get
      {
        return m_ReadElements;
      }
    }
    // Cas mezi dvema updaty.
    public TimeSpan UpdatePeriod { get; private set; }
    // Cas naplanovaneho dalsiho updatu.
    internal DateTime ScheduledUpdateTimeStamp { get; private set; }
    // Pokud je zmena v ReadGroup nutna provest do tohoto data.
    internal DateTime PriorityExpirationTimeStamp { get; set; }


    /// <summary>
    /// Both timestamps start at DateTime.MinValue, earlier than any time derived from UtcNow.
    /// </summary>
    public ReadGroup(TimeSpan updatePeriod)
    {
      UpdatePeriod = updatePeriod;
      ScheduledUpdateTimeStamp = DateTime.MinValue;
      PriorityExpirationTimeStamp = DateTime.MinValue;
    }

    public ReadGroup()
      : this(TimeSpan.Zero)
    {
    }

    /// <summary>
    /// Resets the due time to DateTime.MinValue, so it lies before any real time and the group
    /// counts as already due.
    /// </summary>
    public void ScheduleUpdateNow()
    {
      ScheduledUpdateTimeStamp = DateTime.MinValue;
    }
    /// <summary>
    /// Example: with a 5 s period called at time T, the next update is due at T + 5 s; with a zero
    /// period it is due at T.
    /// </summary>
    public void ScheduleNextUpdate()
    {
      ScheduledUpdateTimeStamp = DateTime.UtcNow + UpdatePeriod;
    }

    public virtual void Init<DT>(AsyncDriverBase baseDriver, DT parentDevice)
    {
      // Initialisation makes the group due at once, as ScheduleUpdateNow does.
      ScheduledUpdateTimeStamp = DateTime.MinValue;

      if (m_ReadElements == null)
      {
        return;
      }

      for (int i = 0; i < m_ReadElements.Length; i++)
      {
        m_ReadElements[i].Init(baseDriver, parentDevice, this);
      }
    }

    public virtual void ClearElements()
    {
      // Leaves an empty array rather than null, so HasElements is false and ElementsCount is 0.
      m_ReadElements = new RGET[0];
    }
    public bool HasElements
    {
      get
      {
        return (m_ReadElements != null) && (m_ReadElements.Length > 0);
      }
    }
    public bool Contains(RGET element)
    {
      // If the array is null, the lifted comparison with a null length is false, the loop never
      // runs, and the result is false. Matching uses reference identity, not Equals.
      for (int i = 0; i < m_ReadElements?.Length; i++)
      {
        if (ReferenceEquals(m_ReadElements[i], element))
        {
          return true;
        }
      }
      return false;
    }
    public void AddElement(RGET element)
    {
      Extensions.Add(ref m_ReadElements, element);
    }
    public void AddElements(System.Collections.Generic.IList<RGET> elements)
    {
      // A null list throws NullReferenceException; elements are appended one by one in list order.
      for (int i = 0; i < elements.Count; i++)
      {
        Extensions.Add(ref m_ReadElements, elements[i]);
      }
    }

    public RGET GetElement(int index)
    {
      return m_ReadElements[index];
    }

    internal void Update(bool commError)
    {
      if (m_ReadElements == null)
      {
        return;
      }

      for (int i = 0; i < m_ReadElements.Length; i++)
      {
        // Every element gets the same commError flag, in array order.
        m_ReadElements[i].LaunchUpdateCallback(commError);
      }
    }

    public virtual void ReadFrom(IReader reader)
    {
      // Cleared first so that a missing list leaves the group with null elements; entries that are
      // not RGET are dropped by OfType.
      m_ReadElements = null;
      var subItems = reader.ReadListOfAbstractObjects("http://dev.example/rt2com", "res", "e");
      if (subItems != null)
      {
        m_ReadElements = subItems.OfType<RGET>().ToArray();
      }
      // A missing period attribute gives TimeSpan.Zero.
      UpdatePeriod = reader.ReadValueAsAttribute("http://dev.example/rt2com", "up", TimeSpan.Zero);
    }

    public virtual void WriteTo(IWriter writer)
    {
      // The list is written only when present, while the period is always written.
      if (m_ReadElements != null)
      {
        writer.WriteListOfAbstractObjects("http://dev.example/rt2com", "res", "e", m_ReadElements);
      }
      writer.WriteValueAsAttribute("http://dev.example/rt2com", "up", UpdatePeriod);
    }

    public virtual string DefaultName
    {
      get { return "rg"; }
    }

    public Guid TypeId
    {
      get
      {
        return SerializationGuidAttribute.GetTypeGuid(GetType());
      }
    }

    public int ElementsCount
    {
      get
      {
        if (m_ReadElements == null)
        {
          return 0;
        }
        else
        {
          return m_ReadElements.Length;
        }
      }
    }

    internal bool CommunicationAllowed()
    {
      // True as soon as one element allows communication; a null or empty array yields false.
      for (int i = 0; i < m_ReadElements?.Length; i++)
      {
        if (m_ReadElements[i].CommunicationAllowed())
        {
          return true;
        }
      }
      return false;
    }
  }
}
