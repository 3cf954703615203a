/*
 * Tracks the limits of an HMI text template for two controller models. HT200MemoryValidator counts
 * one row per display object added or removed. It reads row and level limits from hardware
 * capabilities, or uses 1000 and 32 when none are given, and reports overflow through
 * GetExceptions. It subscribes to capability changes in the constructor and in StartInternal, and
 * unsubscribes in DisposeInternal. HT102MemoryValidator keeps HT101MemoryValidator's heap
 * accounting but supplies its own size table and limits. It adds a fixed app heap amount for each
 * entry below the top level and reports only app heap overflow.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor {
	public class HT200MemoryValidator : HmiTextTemplateMemoryValidatorBase<HT200EntryMemoryRegistration>, IRowCountMemoryValidator {
		private const int DefaultMaxRowCount = 1000;
		private const int DefaultMaxLevelsCount = 32;

		#region Row count limits

		private int m_MaxLevels;
		private int m_RowCount;
		private int m_MaxRowCount;
		protected ControllerHwCapabilities m_Capabilities;
		protected double? m_RowCountPct;

		/// <summary>
		/// Calling the handler with a null capability loads both limits at once. This sets
		/// RowCountMax before any row is counted.
		/// </summary>
		public HT200MemoryValidator(ControllerHwCapabilities caps, HmiTextTemplate template)
			: base(template) {
			m_Capabilities = caps;
			if(caps != null) {
				caps.HwCapabilitiesChangedEvent += OnHwCapabilitiesChanged;
			}
			OnHwCapabilitiesChanged(caps, null);
		}

		/// <summary>
		/// A null capability means reload both limits. Otherwise only the capability named by the
		/// event is reread, and this path relies on caps being non-null whenever a capability is
		/// passed.
		/// </summary>
		private void OnHwCapabilitiesChanged(ControllerHwCapabilities caps, HwCapability capability) {
			if(capability == null) {
				if(caps != null) {
					m_MaxRowCount = caps.TryGetValue("capabilities.terminal.hmi.chardisplay.rows", DefaultMaxRowCount);
					m_MaxLevels = caps.TryGetValue("capabilities.terminal.hmi.chardisplay.levels", DefaultMaxLevelsCount);
				}
				else {
					m_MaxRowCount = DefaultMaxRowCount;
					m_MaxLevels = DefaultMaxLevelsCount;
				}
				// Clearing the cache makes the next RowCountPct read recompute against the new
				// maximum instead of returning a stale percent.
				m_RowCountPct = null;
				RaisePropertyChanged("RowCountMax");
				RaisePropertyChanged("RowCountPct");
				return;
			}
			if(capability.Name.Equals("capabilities.terminal.hmi.chardisplay.rows")) {
				m_MaxRowCount = caps.TryGetValue("capabilities.terminal.hmi.chardisplay.rows", DefaultMaxRowCount);
				m_RowCountPct = null;
				RaisePropertyChanged("RowCountMax");
				RaisePropertyChanged("RowCountPct");
			}
			// A level limit change raises no property notification, because m_MaxLevels is read
			// only by GetExceptions.
			if(capability.Name.Equals("capabilities.terminal.hmi.chardisplay.levels")) {
				m_MaxLevels = caps.TryGetValue("capabilities.terminal.hmi.chardisplay.levels", DefaultMaxLevelsCount);
			}
		}

		public virtual int RowCount {
			get { return m_RowCount; }
			// Every change to the count drops the cached percent so that bound views fetch a fresh
			// value.
			protected set {
				this.DoPropertyChange(ref m_RowCount, "RowCount", value);
				m_RowCountPct = null;
				RaisePropertyChanged("RowCountPct");
			}
		}

		public virtual int RowCountMax { get { return m_MaxRowCount; } }

		/// <summary>
		/// The percent is computed lazily and cached until RowCount or the row limit changes. For
		/// example, 250 rows against 1000 gives 25, and 1 row against 3 gives 33.33. A zero limit
		/// yields 100, so any template is then flagged as having too many rows.
		/// </summary>
		public virtual double RowCountPct {
			get {
				if(!m_RowCountPct.HasValue) {
					if(RowCountMax == 0) {
						m_RowCountPct = 100;
					}
					else {
						m_RowCountPct = Math.Round((RowCount / (double)RowCountMax) * 100, 2);
					}
				}
				return m_RowCountPct.Value;
			}
		}

		public bool ShowRowCount {
			get { return true; }
		}

		#endregion

		#region Memory limits

		/// <summary>
		/// Each yielded pair carries true and a translated message. Reaching the limit already
		/// counts as an error: 1000 rows of 1000 gives 100 percent.
		/// </summary>
		public override IEnumerable<Tuple<bool, string>> GetExceptions() {
			if(RowCountPct >= 100)
				yield return new Tuple<bool, string>(true, GT._("Too many rows!"));
			// The entry count of m_DepthCounts is compared with the level limit. With the default
			// of 32, a count of 32 is already reported.
			if(m_DepthCounts.Count >= m_MaxLevels)
				yield return new Tuple<bool, string>(true, SH.Format(GT._("Tree structure is too deep ({0} levels is maximum)"), m_MaxLevels));
		}

		/// <summary>
		/// Gadgets with no key in HT200WatchedProperties fall back to the static text gadget. A
		/// null gadget maps to null.
		/// </summary>
		public override IHmiTextGadgetDefinition NormalizeDisplayType(IHmiTextGadget type) {
			if(type == null) {
				return null;
			}
			var def = type.GadgetDefinition;
			if(!HT200WatchedProperties.ContainsKey(def)) {
				return HmiTextGadgetDefinitions.StaticTextGadget;
			}
			return def;
		}

		/// <summary>
		/// The keys define which gadgets this model supports, as used by NormalizeDisplayType.
		/// Static text and login watch no property. The date/time gadgets watch
		/// SystemDateTimeConnection, and every other gadget watches Link.
		/// </summary>
		public static readonly Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]> HT200WatchedProperties = new Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]>
		{
			{HmiTextGadgetDefinitions.StaticTextGadget, new PropertyMemoryWatchRegistrationHelper[]{}},
			{HmiTextGadgetDefinitions.LoginGadget, new PropertyMemoryWatchRegistrationHelper[]{}},
			{
				HmiTextGadgetDefinitions.SystemDateTimeIndicatorGadget,
				new []{
					new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.SystemDateTimeConnection, HmiTextGadgetProperties.SystemDateTimeConnection.Name)
				}
			},
			{
				HmiTextGadgetDefinitions.SystemDateTimeSetterGadget,
				new[]{
					new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.SystemDateTimeConnection, HmiTextGadgetProperties.SystemDateTimeConnection.Name)
				}
			},
			{
				HmiTextGadgetDefinitions.AnalogIndicatorGadget,
				new []{
					new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
				}
			},
			{
				HmiTextGadgetDefinitions.DigitalIndicatorGadget,
				new[]{
					new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
				}
			},
			{
				HmiTextGadgetDefinitions.AnalogSetterGadget,
				new [] {
					new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
				}
			},
			{
				HmiTextGadgetDefinitions.DigitalSetterGadget,
				new [] {
					new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name)
				}
			},
			{HmiTextGadgetDefinitions.AlarmStatusGadget,
			 new [] {
				 new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
			 }},
			{HmiTextGadgetDefinitions.BoolTPGGadget,
			 new [] {
				 new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
			 }},
			{HmiTextGadgetDefinitions.IntTPGGadget,
			 new [] {
				 new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
			 }},
			{HmiTextGadgetDefinitions.RealTPGGadget,
			 new [] {
				 new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
			 }}
		};

		/// <summary>
		/// This subscription is paired with the unsubscription in DisposeInternal.
		/// </summary>
		protected override void StartInternal(HmiTextTemplate template) {
			base.StartInternal(template);
			if(m_Capabilities != null) {
				m_Capabilities.HwCapabilitiesChangedEvent += OnHwCapabilitiesChanged;
			}
		}

		protected override void DisposeInternal() {
			base.DisposeInternal();
			if(m_Capabilities != null) {
				m_Capabilities.HwCapabilitiesChangedEvent -= OnHwCapabilitiesChanged;
			}
		}

		/// <summary>
		/// Each display object counts as exactly one row, whatever its type.
		/// </summary>
		public override void AddDisplayTypeObject(IHmiTextGadgetDefinition type) {
			base.AddDisplayTypeObject(type);
			RowCount = RowCount + 1;
		}

		/// <summary>
		/// This must mirror AddDisplayTypeObject, or RowCount drifts away from the real number of
		/// rows.
		/// </summary>
		public override void RemoveDisplayTypeObject(IHmiTextGadgetDefinition type) {
			base.RemoveDisplayTypeObject(type);
			RowCount = RowCount - 1;
		}

		/// <summary>
		/// Connections do not affect the row or level counts, so no bookkeeping is done here.
		/// </summary>
		public override void OnConnectionAdded(Guid connection) {
			//IGNORE
		}

		public override void OnConnectionRemoved(Guid connection) {
			//IGNORE
		}

		/// <summary>
		/// Each registration receives its entry, this validator and its depth in the menu tree.
		/// </summary>
		protected override HT200EntryMemoryRegistration CreateRegistration(HmiTextMenuEntry target, int depth) {
			return new HT200EntryMemoryRegistration(target, this, depth);
		}

		#endregion
	}

	public class HT102MemoryValidator : HT101MemoryValidator {
		/// <summary>
		/// Every entry's first element is 0. ObjectSizes returns this table instead of the base
		/// one.
		/// </summary>
		public static readonly Dictionary<IHmiTextGadgetDefinition, int[]> HT102ObjectSizes = new Dictionary<IHmiTextGadgetDefinition, int[]>
		{
			{HmiTextGadgetDefinitions.StaticTextGadget, new []{0, 39}},
			{HmiTextGadgetDefinitions.LoginGadget, new []{0, 78}},
			{HmiTextGadgetDefinitions.SystemDateTimeIndicatorGadget, new []{0, 123}},
			{HmiTextGadgetDefinitions.AnalogIndicatorGadget, new []{0, 91}},
			{HmiTextGadgetDefinitions.DigitalIndicatorGadget, new []{0, 118}},
			{HmiTextGadgetDefinitions.AnalogSetterGadget, new []{0, 127}},
			{HmiTextGadgetDefinitions.DigitalSetterGadget, new []{0, 134}},
			{HmiTextGadgetDefinitions.AlarmStatusGadget, new []{0, 205}},
			{HmiTextGadgetDefinitions.BoolTPGGadget, new []{0, 252}},
			{HmiTextGadgetDefinitions.IntTPGGadget, new []{0, 206}},
			{HmiTextGadgetDefinitions.RealTPGGadget, new []{0, 251}},
		};

		/// <summary>
		/// Размер объектов в app раме начиная с глубины 1
		/// </summary>
		protected virtual int AppHeapFromSubitem {
			// For example, three registered entries at depth 1 or deeper add 21 to AppHeap.
			get { return 7; }
		}

		public HT102MemoryValidator(HmiTextTemplate template) : base(template) {
			//IGNORE
		}

		/// <summary>
		/// Top-level entries, at depth 0, add nothing beyond what the base class counts.
		/// </summary>
		protected override void OnEntryRegistered(HmiTextMenuEntry item, HT101EntryMemoryRegistration reg) {
			base.OnEntryRegistered(item, reg);
			if(reg.Depth >= 1) {
				AppHeap += AppHeapFromSubitem;
			}
		}

		/// <summary>
		/// This subtracts the same amount under the same depth test, so registering and then
		/// unregistering an entry leaves AppHeap unchanged.
		/// </summary>
		protected override void OnEntryUnregistred(HmiTextMenuEntry item, HT101EntryMemoryRegistration reg) {
			base.OnEntryUnregistred(item, reg);
			if(reg.Depth >= 1) {
				AppHeap -= AppHeapFromSubitem;
			}
		}

		public override Dictionary<IHmiTextGadgetDefinition, int[]> ObjectSizes {
			get { return HT102ObjectSizes; }
		}

		/// <summary>
		/// This returns the base table unchanged.
		/// </summary>
		public override Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]> WatchedProperties {
			get {
				return base.WatchedProperties;
			}
		}

		public override bool ShowOsHeap {
			get { return false; }
		}

		public override int AppHeapMax {
			get { return 106115; }
		}

		protected override int FirstTPGExtraAppSize {
			get { return 5104; }
		}

		public override int ConnectionAppSize {
			get { return 510; }
		}

		/// <summary>
		/// The base exceptions are not included, so only app heap overflow is reported. The check
		/// fires at 100 percent or more.
		/// </summary>
		public override IEnumerable<Tuple<bool, string>> GetExceptions() {
			if(AppHeapPct >= 100)
				yield return new Tuple<bool, string>(true, GT._("AppHeap too big!"));
		}

		/// <summary>
		/// This returns the largest int value, while ShowOsHeap is false for this model.
		/// </summary>
		public override int OsHeapMax {
			get { return Int32.MaxValue; }
		}
	}
}
