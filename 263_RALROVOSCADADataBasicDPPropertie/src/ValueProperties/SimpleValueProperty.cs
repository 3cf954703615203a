/*
 * Base for value properties that hold one value of type T and serve it typed only as T itself.
 * SetValue casts the incoming object to T and updates the attributes. It then asks the derived
 * class whether the new value equals the stored one, and either kind of change raises the change
 * event. The same v element carries the value both in XML content and in history records, with
 * default(T) used by the readers.
 */
using System;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
  public abstract class SimpleValueProperty<T> : DPValueProperty
  {
    protected T m_Value;

    public SimpleValueProperty(string name, string unit, DataPoint parentDataPoint)
      : base(name, unit, parentDataPoint)
    {
    }

    public override bool IsServerProperty
    {
      get
      {
        return false;
      }
    }

    public override bool IsDefinitionProperty
    {
      get
      {
        return false;
      }
    }

    protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
    {
      return m_Value;
    }

    /// <summary>
    /// To be used under sync lock.
    /// </summary>
    protected abstract bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(T newValue);

    protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, 
      bool initOnly)
    {
      // The cast throws for a value that is not a T, before any attribute is touched.
      T v = (T)value;
      bool changedByStatus = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);
      // The derived class decides equality, so it also decides what counts as a change and whether
      // the event fires.
      if (!ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(v))
      {
        changedByStatus = true;
        m_Value = v;
      }
      if (changedByStatus)
      {
        LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
      }
    }

    protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
    {
      CheckGetValue(t);
      if (t == typeof(T))
      {
        return m_Value;
      }
      throw new ApplicationException(@"Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
    }

    #region History

    protected override Action<IWriter, object> GetHistoryValueWriter()
    {
      // A null value writes no v element for that history entry.
      return (writer, value) => 
      {
        if (value != null)
        {
          writer.WriteValueAsElement(@"http://schemas.example/scada/basic-props", @"v", (T)value);
        }
      };
    }

    protected override Func<IReader, object> GetHistoryValueReader()
    {
      return reader => reader.ReadValueAsElement(@"http://schemas.example/scada/basic-props", @"v", default(T));
    }

    public override IPendingActionManager CreatePendingActionManager(DateTime rereadLimit)
    {
      // rereadLimit is not used; every instance gets a CycleCountPendingActionManager created with
      // 2.
      return new CycleCountPendingActionManager(2);
    }

    #endregion History

    #region Xml serialization

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
    {
      base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
      m_Value = reader.ReadValueAsElement(@"http://schemas.example/scada/basic-props", @"v", default(T));
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
    {
      base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
      // The value element is written only when no history environment is set; otherwise only the
      // base content is written.
      if (m_HistoryEnvironment == null)
      {
        writer.WriteValueAsElement(@"http://schemas.example/scada/basic-props", @"v", m_Value);
      }
    }

    #endregion Xml serialization
  }
}
