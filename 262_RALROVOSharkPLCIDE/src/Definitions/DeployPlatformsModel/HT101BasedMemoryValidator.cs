/*
 * Keeps a running estimate of the OS heap, app heap and menu depth that an HMI text template uses
 * on an HT101-based target, and publishes each as a range validation result in
 * m_ValidationDictionary. Gadget types add per-type costs from a static size table, connections
 * add fixed costs with a larger OS charge for the first one, and the first TPG gadget adds a
 * one-time app cost. Entry registration in the base class drives the depth count, and per-entry
 * heap changes arrive as deltas through UpdateValue inside a transaction. A usage of zero removes
 * its validation entry, and a usage above its limit is reported as an Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
  public class HT101BasedMemoryValidator
    : TextTemplateMemoryValidatorInstanceBase<HT101EntryMemoryRegistration>,
      IValueChangingValidator<int>
  {
    #region Static HT101 registration tables

    /// <summary>
    /// Each pair is {OS heap bytes, app heap bytes}, read as index 0 and 1 by AddDisplayTypeObject
    /// and RemoveDisplayTypeObject. Only the TPG types carry an OS cost. Those methods index the
    /// table directly, so a type that is not a key here throws KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<IHmiTextGadgetDefinition, int[]> HT101ObjectSizes =
      new Dictionary<IHmiTextGadgetDefinition, int[]>()
      {
        {HmiTextGadgetDefinitions.StaticTextGadget, new[] {0, 48}},
        {HmiTextGadgetDefinitions.LoginGadget, new[] {0, 88}},
        {HmiTextGadgetDefinitions.SystemDateTimeIndicatorGadget, new[] {0, 136}},
        {HmiTextGadgetDefinitions.AnalogIndicatorGadget, new[] {0, 104}},
        {HmiTextGadgetDefinitions.DigitalIndicatorGadget, new[] {0, 160}},
        {HmiTextGadgetDefinitions.AnalogSetterGadget, new[] {0, 144}},
        {HmiTextGadgetDefinitions.DigitalSetterGadget, new[] {0, 184}},
        {HmiTextGadgetDefinitions.AlarmStatusGadget, new[] {0, 136}},

        {HmiTextGadgetDefinitions.BoolTPGGadget, new[] {96, 296}},
        {HmiTextGadgetDefinitions.IntTPGGadget, new[] {96, 296}},
        {HmiTextGadgetDefinitions.RealTPGGadget, new[] {96, 280}}
      };

    /// <summary>
    /// Per gadget type, the properties the base validator is told to watch. Each helper pairs a
    /// property with that property's own name.
    /// </summary>
    public static readonly Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]>
      HT101WatchedProperties =
        new Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]>()
        {
          {
            HmiTextGadgetDefinitions.StaticTextGadget,
            new[] {new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd, HmiTextGadgetProperties.DisplayNameLcd.Name)}
          },
          {
            HmiTextGadgetDefinitions.LoginGadget,
            new[]
            {
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd, HmiTextGadgetProperties.DisplayNameLcd.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Pin, HmiTextGadgetProperties.Pin.Name)
            }
          },
          {
            HmiTextGadgetDefinitions.SystemDateTimeIndicatorGadget,
            new[] {new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.SystemDateTimeConnection, HmiTextGadgetProperties.SystemDateTimeConnection.Name)}
          },
          {
            HmiTextGadgetDefinitions.SystemDateTimeSetterGadget,
            new[] {new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.SystemDateTimeConnection, HmiTextGadgetProperties.SystemDateTimeConnection.Name)}
          },
          {
            HmiTextGadgetDefinitions.AnalogIndicatorGadget,
            new[]
            {
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd, HmiTextGadgetProperties.DisplayNameLcd.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString, HmiTextGadgetProperties.FormattingString.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Unit, HmiTextGadgetProperties.Unit.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
            }
          },
          {
            HmiTextGadgetDefinitions.DigitalIndicatorGadget,
            new[]
            {
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd, HmiTextGadgetProperties.DisplayNameLcd.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString, HmiTextGadgetProperties.FormattingString.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.StatesMapping, HmiTextGadgetProperties.StatesMapping.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
            }
          },
          {
            HmiTextGadgetDefinitions.AnalogSetterGadget,
            new[]
            {
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd, HmiTextGadgetProperties.DisplayNameLcd.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString, HmiTextGadgetProperties.FormattingString.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Unit, HmiTextGadgetProperties.Unit.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
            }
          },
          {
            HmiTextGadgetDefinitions.DigitalSetterGadget,
            new[]
            {
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd, HmiTextGadgetProperties.DisplayNameLcd.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString, HmiTextGadgetProperties.FormattingString.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.StatesMapping, HmiTextGadgetProperties.StatesMapping.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
            }
          },
          {
            HmiTextGadgetDefinitions.AlarmStatusGadget,
            new[]
            {
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd, HmiTextGadgetProperties.DisplayNameLcd.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString, HmiTextGadgetProperties.FormattingString.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.ActionAlarmAcknowledge, HmiTextGadgetProperties.ActionAlarmAcknowledge.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.ActionAlarmMemoryReset, HmiTextGadgetProperties.ActionAlarmMemoryReset.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
            }
          },
          {
            HmiTextGadgetDefinitions.BoolTPGGadget,
            new[]
            {
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd, HmiTextGadgetProperties.DisplayNameLcd.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString, HmiTextGadgetProperties.FormattingString.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.TrueText, HmiTextGadgetProperties.TrueText.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FalseText, HmiTextGadgetProperties.FalseText.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
            }
          },
          {
            HmiTextGadgetDefinitions.IntTPGGadget,
            new[]
            {
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd, HmiTextGadgetProperties.DisplayNameLcd.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString, HmiTextGadgetProperties.FormattingString.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.StatesMapping, HmiTextGadgetProperties.StatesMapping.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
            }
          },
          {
            HmiTextGadgetDefinitions.RealTPGGadget,
            new[]
            {
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd, HmiTextGadgetProperties.DisplayNameLcd.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString, HmiTextGadgetProperties.FormattingString.Name),
              new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
            }
          }
        };

    #endregion

    #region Memory dictionaries

    #region ObjectSizes

    /// <summary>
    /// All size lookups in this class go through this virtual property rather than the static
    /// field, so a subclass can return a different table.
    /// </summary>
    public virtual Dictionary<IHmiTextGadgetDefinition, int[]> ObjectSizes
    {
      get { return HT101ObjectSizes; }
    }

    #endregion

    #region WatchedProperties

    public override Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]> WatchedProperties
    {
      get { return HT101WatchedProperties; }
    }

    #endregion

    #region Memory constants

    // OS Heap
    protected virtual int FirstConnectionOsSize
    {
      // Charged once, for whichever connection arrives while m_HasFirstConnection is false. Every
      // later connection costs OtherConnectionOsSize instead.
      get { return 472; }
    }

    protected virtual int OtherConnectionOsSize
    {
      get { return 352; }
    }

    // App Heap
    public virtual int ConnectionAppSize
    {
      // Charged for every connection, in both add and remove, regardless of order.
      get { return 6336; }
    }

    protected virtual int FirstTPGExtraAppSize
    {
      // A one-time app cost that stays included while at least one TPG gadget is counted, tracked
      // by m_HasFirstTpg.
      get { return 870; }
    }

    protected virtual int MaxDepth
    {
      // Upper bound for the level count checked in UpdateLevelCount.
      get { return 32; }
    }

    protected virtual int MaxTPGCount
    {
      get { return 56; }
    }

    #endregion

    #region App Heap

    public virtual int AppHeapMax
    {
      // Usable app heap after the reserve, e.g. 170212 - 2000 = 168212 with the default
      // AppReserve.
      get { return 170212 - AppReserve; }
    }

    public virtual int AppReserve
    {
      get { return 2000; }
    }

    public int AppHeap
    {
      get { return m_UsedAppHeap; }
      // Goes through SetAppHeapInternal, so the validation entry is rebuilt only when the stored
      // value actually changes.
      protected set { SetAppHeapInternal(value); }
    }

    private void SetAppHeapInternal(int value)
    {
      if (m_UsedAppHeap == value) return;

      m_UsedAppHeap = value;
      UpdateAppHeapUsage();
    }

    /// <summary>
    /// Rebuilds or removes the app heap validation entry from m_UsedAppHeap. It is called after any
    /// real change through the AppHeap setter.
    /// </summary>
    protected void UpdateAppHeapUsage()
    {
      int availableAppHeap = AppHeapMax;
      int appHeap = m_UsedAppHeap;

      ValidationResult.Levels level = ValidationResult.Levels.Ok;

      string key = "Some.Namespace.AppHeap";

      // Zero usage removes the entry instead of reporting a 0-of-max range.
      if (appHeap == 0)
      {
        m_ValidationDictionary.Remove(key);
        return;
      }

      // The comparison is strict, so usage equal to the limit stays Ok. With the defaults, 168212
      // is Ok and 168213 is an Error.
      if (appHeap > availableAppHeap)
        level = ValidationResult.Levels.Error;

      // The range runs from 0 to the available heap, with the current usage as the value.
      m_ValidationDictionary[key] = new RangeValidationResult(level, GT._("AppHeap"), 0.0d, availableAppHeap,
                                                              m_UsedAppHeap);
    }

    /// <summary>
    /// levelCount is the number of distinct depths in m_DepthCounts, compared with MaxDepth. With
    /// MaxDepth 32, a count of 33 gives an Error, and 0 removes the entry.
    /// </summary>
    protected virtual void UpdateLevelCount(int levelCount)
    {
      int availableLevelCount = MaxDepth;

      ValidationResult.Levels level = ValidationResult.Levels.Ok;

      string key = "Some.Namespace.Levels";

      if (levelCount == 0)
      {
        m_ValidationDictionary.Remove(key);
        return;
      }

      if (levelCount > availableLevelCount)
        level = ValidationResult.Levels.Error;

      m_ValidationDictionary[key] = new RangeValidationResult(level, GT._("Levels"), 0.0d, availableLevelCount,
                                                              levelCount);
    }

    #endregion

    #region OS Heap

    public virtual int OsHeapMax
    {
      // Usable OS heap after the reserve, e.g. 14312 - 2000 = 12312 with the default OsReserve.
      get { return 14312 - OsReserve; }
    }

    public int OsHeap
    {
      get { return m_UsedOsHeap; }
      protected set { SetOsHeapInternal(value); }
    }

    /// <summary>
    /// Performs the change check and the validation update inline, following the same rules as the
    /// app heap: 0 removes the entry, and only a value above OsHeapMax is an Error.
    /// </summary>
    protected virtual void SetOsHeapInternal(int value)
    {
      if (m_UsedOsHeap == value) return;

      m_UsedOsHeap = value;
      int availableOsHeap = OsHeapMax;

      ValidationResult.Levels level = ValidationResult.Levels.Ok;

      string key = "Some.Namespace.OsHeap";

      if (value == 0)
      {
        m_ValidationDictionary.Remove(key);
        return;
      }

      if (value > availableOsHeap)
        level = ValidationResult.Levels.Error;

      m_ValidationDictionary[key] = new RangeValidationResult(level, GT._("OsHeap"), 0.0d, availableOsHeap, value);
    }

    public virtual int OsReserve
    {
      get { return 2000; }
    }

    #endregion

    #endregion

    private int m_UsedOsHeap;
    private int m_UsedAppHeap;

    /// <summary>
    /// True while FirstTPGExtraAppSize is included in m_UsedAppHeap.
    /// </summary>
    private bool m_HasFirstTpg;

    /// <summary>
    /// True while FirstConnectionOsSize is included in m_UsedOsHeap.
    /// </summary>
    private bool m_HasFirstConnection;

    public HT101BasedMemoryValidator(HmiTextTemplate template, RALROVO.ApplicationModel.Infrastructure.Document.Item targetDevice, string capsKey,
                                     string memoryCapsKey)
      : base(template, targetDevice, capsKey, memoryCapsKey)
    {
    }

    protected override void Init()
    {
    }

    protected override void OnEntryUnregistred(HmiTextMenuEntry item, HT101EntryMemoryRegistration reg)
    {
      // The level count is captured before the base call so that any change the base makes to
      // m_DepthCounts can be detected afterwards.
      int oldLevelCount = m_DepthCounts.Count;

      base.OnEntryUnregistred(item, reg);

      // Releases the heap share this registration carried, which may have been raised over time
      // through UpdateAppHeap and UpdateOsHeap.
      AppHeap -= reg.AppHeap;
      OsHeap -= reg.OsHeap;

      int newLevelCount = m_DepthCounts.Count;
      if (oldLevelCount != newLevelCount)
        UpdateLevelCount(newLevelCount);
    }

    protected override void OnEntryRegistered(HmiTextMenuEntry item, HT101EntryMemoryRegistration reg)
    {
      int oldLevelCount = m_DepthCounts.Count;

      // Registering does not add heap here. Only the level count is compared and refreshed.
      base.OnEntryRegistered(item, reg);

      int newLevelCount = m_DepthCounts.Count;
      if (oldLevelCount != newLevelCount)
        UpdateLevelCount(newLevelCount);
    }

    /// <summary>
    /// The first-connection cost is released only when m_Connections is already empty at the time
    /// of this call. Otherwise the smaller per-connection cost is subtracted. Example: two adds
    /// charge 472 + 352 = 824. A removal with one connection left subtracts 352, and a removal with
    /// none left subtracts 472 and clears the flag.
    /// </summary>
    public override void OnConnectionRemoved(Guid connection)
    {
      if (m_HasFirstConnection && m_Connections.Count == 0)
      {
        OsHeap -= FirstConnectionOsSize;
        m_HasFirstConnection = false;
      }
      else
        OsHeap -= OtherConnectionOsSize;

      AppHeap -= ConnectionAppSize;
    }

    public override void OnConnectionAdded(Guid connection)
    {
      // The first connection costs 472 of OS heap and each later one 352. Every connection adds
      // 6336 of app heap.
      if (!m_HasFirstConnection)
      {
        OsHeap += FirstConnectionOsSize;
        m_HasFirstConnection = true;
      }
      else
        OsHeap += OtherConnectionOsSize;

      AppHeap += ConnectionAppSize;
    }

    /// <summary>
    /// Adds the per-type OS and app costs for one gadget of this type, plus the one-time TPG cost
    /// when it is the first TPG.
    /// </summary>
    public override void AddDisplayTypeObject(IHmiTextGadgetDefinition type)
    {
      base.AddDisplayTypeObject(type);

      if (!m_HasFirstTpg && type is IHmiTextTpgGadgetDefinition)
      {
        // The field is changed directly, which does not refresh validation. The AppHeap += below
        // then stores a new value and refreshes it. Example: for the first BoolTPG, 870 is added
        // here, then 296 through the setter, for 1166 in total.
        m_UsedAppHeap += FirstTPGExtraAppSize;
        m_HasFirstTpg = true;
      }

      // Index 0 of the size pair is the OS heap cost.
      OsHeap += ObjectSizes[type][0];

      // Index 1 of the size pair is the app heap cost.
      AppHeap += ObjectSizes[type][1];
    }

    public override void RemoveDisplayTypeObject(IHmiTextGadgetDefinition type)
    {
      base.RemoveDisplayTypeObject(type);

      if (m_HasFirstTpg && type is IHmiTextTpgGadgetDefinition)
      {
        // This runs after base.RemoveDisplayTypeObject. The one-time TPG cost is dropped only when
        // no TPG type in m_GadgetCount still has a positive count.
        if (!m_GadgetCount.Any(p => p.Key is IHmiTextTpgGadgetDefinition && p.Value > 0))
        {
          // As in the add path, this direct change is picked up by the AppHeap -= below, which
          // refreshes validation.
          m_UsedAppHeap -= FirstTPGExtraAppSize;
          m_HasFirstTpg = false;
        }
      }

      OsHeap -= ObjectSizes[type][0];

      AppHeap -= ObjectSizes[type][1];
    }

    /// <summary>
    /// A null gadget gives null. A gadget whose definition is a key of ObjectSizes gives that
    /// definition. Any other gadget is treated as StaticTextGadget, for example
    /// SystemDateTimeSetterGadget, which has watched properties but no size entry.
    /// </summary>
    public override IHmiTextGadgetDefinition NormalizeDisplayType(IHmiTextGadget type)
    {
      if (type == null) return null;

      if (ObjectSizes.ContainsKey(type.GadgetDefinition)) return type.GadgetDefinition;

      return HmiTextGadgetDefinitions.StaticTextGadget;
    }

    /// <summary>
    /// Applies newHeap - oldHeap to AppHeap, e.g. old 100 and new 250 adds 150. A zero delta does
    /// nothing. If TryRunTransaction fails, the change is not applied, and the transaction is
    /// disposed once the update is done.
    /// </summary>
    public void UpdateAppHeap(int oldHeap, int newHeap)
    {
      int delta = newHeap - oldHeap;
      IDisposable transaction;

      if (delta != 0 && TryRunTransaction(out transaction))
        using (transaction)
          AppHeap += delta;
    }

    /// <summary>
    /// Works like UpdateAppHeap, but for the OS heap.
    /// </summary>
    public void UpdateOsHeap(int oldHeap, int newHeap)
    {
      int delta = newHeap - oldHeap;
      IDisposable transaction;

      if (delta != 0 && TryRunTransaction(out transaction))
        using (transaction)
          OsHeap += delta;
    }

    protected override HT101EntryMemoryRegistration CreateRegistration(HmiTextMenuEntry target, int depth)
    {
      // The registration gets this validator and the entry's depth.
      return new HT101EntryMemoryRegistration(target, this, depth);
    }

    /// <summary>
    /// Only the keys "AppHeap" and "OsHeap" are handled. Any other key is ignored.
    /// </summary>
    void IValueChangingValidator<int>.UpdateValue(string valueKey, int oldValue, int newValue)
    {
      if (valueKey == "AppHeap") UpdateAppHeap(oldValue, newValue);
      if (valueKey == "OsHeap") UpdateOsHeap(oldValue, newValue);
    }
  }
}
