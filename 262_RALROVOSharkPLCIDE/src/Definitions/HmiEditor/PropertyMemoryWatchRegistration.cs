/*
 * Watches one named property of an HMI text gadget and reports its effects to a parent entry
 * registration. String and state-mapping properties report a size as an "AppHeap" value update
 * with the new and previous amounts. Link properties add and remove connections to the linked
 * item's id. The helper struct chooses the concrete registration from the generic type of the
 * property definition. Each registration subscribes to property changes in its constructor and
 * unsubscribes when disposed, and each handler acts only when TryRunTransaction returns a lock.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
  public struct PropertyMemoryWatchRegistrationHelper
  {
    public PropertyDefinitionBase ValueProperty;
    public string PropertyName;

    public PropertyMemoryWatchRegistrationHelper(PropertyDefinitionBase valueProp, string propName)
    {
      ValueProperty = valueProp;
      PropertyName = propName;
    }

    /// <summary>
    /// Returns null when the property holds none of string, HmiLinkBase or StateMappings. The HT102
    /// states variant is never chosen here.
    /// </summary>
    public PropertyMemoryWatchRegistration Register(IHmiTextGadget target, EntryMemoryRegistrationBase parentEntryReg)
    {
      if (ValueProperty is PropertyDefinitionBase<string>)
      {
        return new StringPropertyMemoryWatchRegistration(target, parentEntryReg, ValueProperty as PropertyDefinitionBase<string>, PropertyName);
      }
      else if (ValueProperty is PropertyDefinitionBase<HmiLinkBase>)
      {
        return new HmiLinkPropertyMemoryWatchRegistration(target, parentEntryReg, ValueProperty as PropertyDefinitionBase<HmiLinkBase>, PropertyName);
      }
      else if (ValueProperty is PropertyDefinitionBase<StateMappings>)
      {
        return new StatesPropertyMemoryWatchRegistration(target, parentEntryReg, ValueProperty as PropertyDefinitionBase<StateMappings>, PropertyName);
      }
      return null;
    }
  }

  public abstract class PropertyMemoryWatchRegistration : DisposeTransactionsPatternBase
  {
    private IDisposable m_PropertyChangedSubscription;
    protected EntryMemoryRegistrationBase m_Parent;

    protected PropertyMemoryWatchRegistration(IHmiTextGadget target, EntryMemoryRegistrationBase parent, string propertyName)
    {
      m_Parent = parent;
      // The subscription is live from construction, so changes can arrive before the derived
      // constructor has set its own fields. It is held until DisposeInternal.
      m_PropertyChangedSubscription = target.AddPropertyChangedHandler(OnPropertyChanged, propertyName);
    }

    internal abstract void OnPropertyChanged(IHmiTextGadget target);

    protected override void DisposeInternal()
    {
      if (m_PropertyChangedSubscription != null)
      {
        m_PropertyChangedSubscription.Dispose();
        m_PropertyChangedSubscription = null;
      }

      // Dropping the parent means later handler calls must not reach m_Parent.
      m_Parent = null;
    }
  }

  public class StringPropertyMemoryWatchRegistration : PropertyMemoryWatchRegistration
  {
    /// <summary>
    /// This is the last reported length, sent as the previous value. For example, "abc" then
    /// "abcde" reports 5 with old 3, and an unchanged length reports nothing.
    /// </summary>
    private int m_OldLength;

    private PropertyDefinitionBase<string> m_ValueSourceProperty;

    public StringPropertyMemoryWatchRegistration(IHmiTextGadget target, EntryMemoryRegistrationBase parent,
      PropertyDefinitionBase<string> valueSourceProperty, string propertyName)
      : base(target, parent, propertyName)
    {
      m_ValueSourceProperty = valueSourceProperty;
      m_OldLength = 0;
    }

    internal override void OnPropertyChanged(IHmiTextGadget target)
    {
      IDisposable transactionLock;
      if (TryRunTransaction(out transactionLock))
      {
        using (transactionLock)
        {
          // A null text counts as empty, so clearing the property reports 0.
          string text = m_ValueSourceProperty.Get(target) ?? string.Empty;
          if (text.Length != m_OldLength)
          {
            m_Parent.UpdateValue(this, "AppHeap", text.Length, m_OldLength);
            m_OldLength = text.Length;
          }
        }
      }
    }
  }

  public class StatesPropertyMemoryWatchRegistration_HT102 : StatesPropertyMemoryWatchRegistration
  {
    public StatesPropertyMemoryWatchRegistration_HT102(IHmiTextGadget target, EntryMemoryRegistrationBase parent,
      PropertyDefinitionBase<StateMappings> valueSourceProperty, string propertyName)
      : base(target, parent, valueSourceProperty, propertyName)
    {
    }

    /// <summary>
    /// Adds 23 per mapping on top of the summed text lengths. For example, the texts "On" and "Off"
    /// give 5 + 2 * 23 = 51.
    /// </summary>
    protected override int CalculateAppHeap(StateMappings data)
    {
      int nAppHeap = base.CalculateAppHeap(data);

      if(data != null && data.Count > 0)
      {
        nAppHeap += data.Count * 23;
      }

      return nAppHeap;
    }
  }

  public class HmiLinkPropertyMemoryWatchRegistration : PropertyMemoryWatchRegistration
  {
    /// <summary>
    /// This holds the item id of the current connection, and Guid.Empty means there is none.
    /// </summary>
    private Guid m_OldTargetGuid;
    private PropertyDefinitionBase<HmiLinkBase> m_ValueSourceProperty;

    public HmiLinkPropertyMemoryWatchRegistration(IHmiTextGadget target, EntryMemoryRegistrationBase parent, 
      PropertyDefinitionBase<HmiLinkBase> valueSourceProperty, string propertyName)
      : base(target, parent, propertyName)
    {
      m_ValueSourceProperty = valueSourceProperty;
      m_OldTargetGuid = Guid.Empty;
    }

    internal override void OnPropertyChanged(IHmiTextGadget target)
    {
      IDisposable transactionLock;
      if (TryRunTransaction(out transactionLock))
      {
        using (transactionLock)
        {
          Guid newTargetGuid = Guid.Empty;
          HmiLinkBase link = m_ValueSourceProperty.Get(target);

          // Only a device variable link with an item reference yields a target. Any other value
          // leaves Guid.Empty, which removes a previous connection.
          if (link != null && link is IHmiDeviceVariableLink)
          {
            ItemReference itemRef = (link as IHmiDeviceVariableLink).ItemReference;
            if (itemRef != null)
            {
              newTargetGuid = itemRef.ItemId;
            }
          }

          // Guids did change, remove the old one if it is valid
          if (m_OldTargetGuid != newTargetGuid)
          {
            if (m_OldTargetGuid != Guid.Empty)
            {
              m_Parent.RemoveConnection(m_OldTargetGuid);
            }

            // Add new connection if it is valid
            if (newTargetGuid != Guid.Empty)
            {
              m_Parent.AddConnection(newTargetGuid);
            }
          }

          m_OldTargetGuid = newTargetGuid;
        }
      }
    }

    /// <summary>
    /// Removes the held connection, then calls the base implementation, so the property subscription
    /// is disposed and the parent reference is dropped.
    /// </summary>
    protected override void DisposeInternal()
    {
      // if we have to keep a reference to the other part, unregister it
      if (m_OldTargetGuid != Guid.Empty)
      {
        // This has to run before base.DisposeInternal, which sets m_Parent to null.
        m_Parent.RemoveConnection(m_OldTargetGuid);
      }

      base.DisposeInternal();
    }
  }

  public class StatesPropertyMemoryWatchRegistration : PropertyMemoryWatchRegistration
  {
    /// <summary>
    /// The field starts at 0, so the first non-empty mapping set reports up from 0, while a null or
    /// empty first value reports nothing.
    /// </summary>
    private int m_OldLength;
    private PropertyDefinitionBase<StateMappings> m_ValueSourceProperty;

    public StatesPropertyMemoryWatchRegistration(IHmiTextGadget target, EntryMemoryRegistrationBase parent, 
      PropertyDefinitionBase<StateMappings> valueSourceProperty, string propertyName)
      : base(target, parent, propertyName)
    {
      m_ValueSourceProperty = valueSourceProperty;
    }

    internal override void OnPropertyChanged(IHmiTextGadget target)
    {
      IDisposable transactionLock;
      if (TryRunTransaction(out transactionLock))
      {
        using (transactionLock)
        {
          StateMappings text = m_ValueSourceProperty.Get(target);
          int newLength = CalculateAppHeap(text);
          if (m_OldLength != newLength)
          {
            m_Parent.UpdateValue(this, "AppHeap", newLength, m_OldLength);
            m_OldLength = newLength;
          }
        }
      }
    }

    /// <summary>
    /// The base size is the total character count of all mapping texts, and null or empty data
    /// gives 0.
    /// </summary>
    protected virtual int CalculateAppHeap(StateMappings data)
    {
      int nAppHeap = 0;

      if (data != null && data.Any())
      {
        nAppHeap = data.Sum(mapping => mapping.Text.Length);
      }

      return nAppHeap;
    }
  }
}
