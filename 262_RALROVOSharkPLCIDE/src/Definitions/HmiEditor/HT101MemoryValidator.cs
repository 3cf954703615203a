/*
 * Tracks estimated OS-heap and application-heap usage for a text HMI template and reports when
 * either reaches its limit. Adding or removing a gadget type shifts both totals by that type's
 * pair in ObjectSizes. Connections add a larger OS amount for the first one and a smaller one for
 * each later one, plus a fixed app amount each. The first TPG-derived gadget adds a one-time app
 * extra. Per-entry registrations made by CreateRegistration carry their own AppHeap and OsHeap,
 * which are subtracted on unregistration, and UpdateAppHeap and UpdateOsHeap apply size deltas
 * inside a transaction. Setting either total clears its cached percentage, which AppHeapPct and
 * OsHeapPct recompute on demand and GetExceptions compares with 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Implements both the OS-heap and app-heap validator interfaces on top of the text-template
    /// base, using HT101EntryMemoryRegistration as the per-entry record, and exposes the heap
    /// totals as change-notifying properties.
    /// </summary>
    public class HT101MemoryValidator : HmiTextTemplateMemoryValidatorBase<HT101EntryMemoryRegistration>, IOsHeapMemoryValidator, IAppHeapMemoryValidator
                                       {
        /// <summary>
        /// HT101 object sizes
        /// </summary>
        public static readonly Dictionary<IHmiTextGadgetDefinition, int[]> HT101ObjectSizes = new Dictionary<IHmiTextGadgetDefinition, int[]>()
                                                                                              {
                                                                                                  {HmiTextGadgetDefinitions.StaticTextGadget,new[]{0,48}},
                                                                                                  {HmiTextGadgetDefinitions.LoginGadget,new[]{0,88}},
                                                                                                  {HmiTextGadgetDefinitions.SystemDateTimeIndicatorGadget,new[]{0,136}},
                                                                                                  {HmiTextGadgetDefinitions.AnalogIndicatorGadget,new[]{0,104}},
                                                                                                  {HmiTextGadgetDefinitions.DigitalIndicatorGadget,new[]{0,160}},
                                                                                                  {HmiTextGadgetDefinitions.AnalogSetterGadget,new[]{0,144}},
                                                                                                  {HmiTextGadgetDefinitions.DigitalSetterGadget,new[]{0,184}},
                                                                                                  {HmiTextGadgetDefinitions.AlarmStatusGadget,new[]{0,136}},
                                                                                                  {HmiTextGadgetDefinitions.BoolTPGGadget,new[]{96,296}},
                                                                                                  {HmiTextGadgetDefinitions.IntTPGGadget,new[]{96,296}},
                                                                                                  {HmiTextGadgetDefinitions.RealTPGGadget,new[]{96,280}},
                                                                                              };
        /// <summary>
        /// HT101 watched properties
        /// </summary>
        public static readonly Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]> HT101WatchedProperties= new Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]>()
                                                                                              {
                                                                                                  {HmiTextGadgetDefinitions.StaticTextGadget,new[]
                                                                                                                                                {
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd,HmiTextGadgetProperties.DisplayNameLcd.Name),
                                                                                                                                                }},
                                                                                                  {HmiTextGadgetDefinitions.LoginGadget,new[]
                                                                                                                                            {
                                                                                                                                                new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd,HmiTextGadgetProperties.DisplayNameLcd.Name),
                                                                                                                                                new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Pin,HmiTextGadgetProperties.Pin.Name),
                                                                                                                                            }},
                                                                                                  {HmiTextGadgetDefinitions.SystemDateTimeIndicatorGadget,new[]
                                                                                                                                            {
                                                                                                                                                new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.SystemDateTimeConnection,HmiTextGadgetProperties.SystemDateTimeConnection.Name),
                                                                                                                                            }},
                                                                                                  {HmiTextGadgetDefinitions.SystemDateTimeSetterGadget,new[]
                                                                                                                                            {
                                                                                                                                                new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.SystemDateTimeConnection,HmiTextGadgetProperties.SystemDateTimeConnection.Name),
                                                                                                                                            }},
                                                                                                  {HmiTextGadgetDefinitions.AnalogIndicatorGadget,new[]
                                                                                                                                                {
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd,HmiTextGadgetProperties.DisplayNameLcd.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString,HmiTextGadgetProperties.FormattingString.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Unit,HmiTextGadgetProperties.Unit.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link,HmiTextGadgetProperties.Link.Name),
                                                                                                                                                }},
                                                                                                  {HmiTextGadgetDefinitions.DigitalIndicatorGadget,new[]
                                                                                                                                                {
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd,HmiTextGadgetProperties.DisplayNameLcd.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString,HmiTextGadgetProperties.FormattingString.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.StatesMapping,HmiTextGadgetProperties.StatesMapping.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link,HmiTextGadgetProperties.Link.Name),
                                                                                                                                                }},
                                                                                                  {HmiTextGadgetDefinitions.AnalogSetterGadget,new[]
                                                                                                                                                {
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd,HmiTextGadgetProperties.DisplayNameLcd.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString,HmiTextGadgetProperties.FormattingString.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Unit,HmiTextGadgetProperties.Unit.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link,HmiTextGadgetProperties.Link.Name),
                                                                                                                                                }},
                                                                                                  {HmiTextGadgetDefinitions.DigitalSetterGadget,new[]
                                                                                                                                                {
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd,HmiTextGadgetProperties.DisplayNameLcd.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString,HmiTextGadgetProperties.FormattingString.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.StatesMapping,HmiTextGadgetProperties.StatesMapping.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link,HmiTextGadgetProperties.Link.Name),
                                                                                                                                                }},
                                                                                                  {HmiTextGadgetDefinitions.AlarmStatusGadget,new[]
                                                                                                                                                {
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd,HmiTextGadgetProperties.DisplayNameLcd.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString,HmiTextGadgetProperties.FormattingString.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.ActionAlarmAcknowledge,HmiTextGadgetProperties.ActionAlarmAcknowledge.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.ActionAlarmMemoryReset,HmiTextGadgetProperties.ActionAlarmMemoryReset.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link,HmiTextGadgetProperties.Link.Name),
                                                                                                                                                }},
                                                                                                  {HmiTextGadgetDefinitions.BoolTPGGadget,new[]
                                                                                                                                                {
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd,HmiTextGadgetProperties.DisplayNameLcd.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString,HmiTextGadgetProperties.FormattingString.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.TrueText,HmiTextGadgetProperties.TrueText.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FalseText,HmiTextGadgetProperties.FalseText.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link,HmiTextGadgetProperties.Link.Name),
                                                                                                                                                }},
                                                                                                  {HmiTextGadgetDefinitions.IntTPGGadget,new[]
                                                                                                                                                {
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd,HmiTextGadgetProperties.DisplayNameLcd.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString,HmiTextGadgetProperties.FormattingString.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.StatesMapping,HmiTextGadgetProperties.StatesMapping.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link,HmiTextGadgetProperties.Link.Name),
                                                                                                                                                }},
                                                                                                  {HmiTextGadgetDefinitions.RealTPGGadget,new[]
                                                                                                                                                {
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.DisplayNameLcd,HmiTextGadgetProperties.DisplayNameLcd.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.FormattingString,HmiTextGadgetProperties.FormattingString.Name),
                                                                                                                                                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link,HmiTextGadgetProperties.Link.Name),
                                                                                                                                                }},
                                                                                              };

        /// <summary>
        /// Gets the object sizes.
        /// </summary>
        /// <value>The object sizes.</value>
        public virtual Dictionary<IHmiTextGadgetDefinition, int[]> ObjectSizes
        {
            // Returns the shared static table, so every instance, and any subclass that does not
            // override this, reads the same dictionary. In each array, index 0 is the OS-heap
            // amount and index 1 the app-heap amount, as AddDisplayTypeObject and
            // RemoveDisplayTypeObject read them. For example, BoolTPGGadget contributes 96 to
            // OsHeap and 296 to AppHeap, while StaticTextGadget contributes 0 and 48. Because it
            // is virtual, the constructor and NormalizeDisplayType also see a derived class's
            // table.
            get { return HT101ObjectSizes; }
        } 
        
        /// <summary>
        /// Gets the watch configurations.
        /// </summary>
        /// <value>The watch configurations.</value>
        public virtual Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]> WatchedProperties
        {
            // Returns the shared static table that pairs each gadget definition with the
            // properties whose values are watched, each given with its property name. It lists
            // SystemDateTimeSetterGadget, which has no entry in ObjectSizes, so the two tables do
            // not have the same keys.
            get { return HT101WatchedProperties; }
        }
      
        /// <summary>
        /// Gets the first connection os size.
        /// </summary>
        /// <value>The first connection os size.</value>
        protected virtual int FirstConnectionOsSize
        {
            // The OS-heap amount OnConnectionAdded charges while no first connection is recorded.
            // Every later connection is charged OtherConnectionOsSize instead.
            get { return 472; }
        }

        /// <summary>
        /// Gets the other connection os size.
        /// </summary>
        /// <value>The other connection os size.</value>
        protected virtual int OtherConnectionOsSize
        {
            // The amount charged for each connection after the first. For example, three
            // connections add 472 + 352 + 352 = 1176 to OsHeap.
            get { return 352; }
        }

        /// <summary>
        /// Gets the size of the connection app.
        /// </summary>
        /// <value>The size of the connection app.</value>
        public virtual int ConnectionAppSize
        {
            // Added to AppHeap for every connection regardless of order, so three connections add
            // 3 × 6336 = 19008.
            get { return 6336; }
        }

        /// <summary>
        /// Gets the first TPG extra app size.
        /// </summary>
        /// <value>The first TPG extra app size.</value>
        protected virtual int FirstTPGExtraAppSize
        {
            get
            {
                // A one-time app-heap extra. It is charged when the first TPG-derived gadget is
                // added and released only when no TPG-derived type has a count left, so the number
                // of TPG gadgets does not change it.
                return 870;
            }
        }
        
        /// <summary>
        /// Gets the maximum depth.
        /// </summary>
        /// <value>The maximum depth.</value>
        protected virtual int MaxDepth
        {
            get
            {
                // Returns a fixed 32; being virtual, a derived validator can return a different
                // value.
                return 32;
            }
        }

        /// <summary>
        /// Gets the max TPG count.
        /// </summary>
        /// <value>The max TPG count.</value>
        protected virtual int MaxTPGCount
        {
            get
            {
                // Returns a fixed 56; being virtual, a derived validator can return a different
                // value.
                return 56;
            }
        }
        
        /// <summary>
        /// Gets the app heap max.
        /// </summary>
        /// <value>The app heap max.</value>
        public virtual int AppHeapMax
        {
            get
            {
                // The usable maximum is the raw figure less AppReserve. With the defaults that is
                // 170212 − 2000 = 168212, and an override of AppReserve changes it without
                // overriding this property.
                return 170212 - this.AppReserve;
            }
        }
        
        /// <summary>
        /// Gets the app reserve.
        /// </summary>
        /// <value>The app reserve.</value>
        public virtual int AppReserve
        {
            get
            {
                // Subtracted inside AppHeapMax rather than stored, so an override here takes
                // effect on the next read of AppHeapMax and of AppHeapPct.
                return 2000;
            }
        }

        /// <summary>
        /// The value of AppHeap property.
        /// </summary>
        private int m_UsedAppHeap;

        /// <summary>
        /// Gets the app heap.
        /// </summary>
        /// <value>The app heap.</value>
        public int AppHeap
        {
            get
            {
                return m_UsedAppHeap;
            }
            // Protected, so only this class and subclasses change the total. Every change routed
            // through here clears the AppHeapPct cache and raises its change event, which
            // AppHeapPct cannot raise itself because it has no setter. Writes that go to
            // m_UsedAppHeap directly skip both steps until the next assignment through this
            // setter.
            protected set
            {
                // Set the new value and raise the change registered event
                DoPropertyChange(ref this.m_UsedAppHeap, "AppHeap", value);
                // Reset helper property
                this.m_AppHeapPct = null;
                // Raise this property changed event explicitly
                RaisePropertyChanged("AppHeapPct");
            }
        }

        /// <summary>
        /// The value of AppHeapPct property.
        /// </summary>
        protected double? m_AppHeapPct;

        /// <summary>
        /// Gets the app heap pct.
        /// </summary>
        /// <value>The app heap pct.</value>
        public double AppHeapPct
        {
            // Computed lazily from the cached m_AppHeapPct and reused until the AppHeap setter
            // sets the cache back to null.
            get
            {
                if (!this.m_AppHeapPct.HasValue)
                {
                    // A zero maximum would divide by zero, so it is reported as 100, which makes
                    // GetExceptions report the app heap as too big.
                    if (AppHeapMax == 0)
                    {
                        m_AppHeapPct = 100;
                    }
                    else
                    {
                        // For example, AppHeap 84106 against AppHeapMax 168212 gives exactly 50.
                        // The ratio is taken in double precision and rounded to two decimals
                        // before caching, and a negative total yields a negative percentage.
                        m_AppHeapPct = Math.Round((((double)AppHeap) / (double)AppHeapMax * 100),2);
                    }
                }

                // The cache was filled just above when it was empty, so GetValueOrDefault returns
                // the computed value and not the default 0.
                return m_AppHeapPct.GetValueOrDefault();
            }
        }
        
        /// <summary>
        /// Gets the OS heap max.
        /// </summary>
        /// <value>The OS heap max.</value>
        public virtual int OsHeapMax
        {
            // With the default OsReserve this is 14312 − 2000 = 12312.
            get { return 14312 - this.OsReserve; }
        }

        /// <summary>
        /// The value of OsHeap property.
        /// </summary>
        private int m_UsedOsHeap;

        /// <summary>
        /// Gets the OS heap.
        /// </summary>
        /// <value>The OS heap.</value>
        public int OsHeap
        {
            get
            {
                return m_UsedOsHeap;
            }
            // Same contract as the AppHeap setter: each assignment through here clears the
            // OsHeapPct cache and raises its change event, so the percentage always reflects the
            // latest total set this way.
            protected set
            {
                // Set the new value and raise the change registered event
                DoPropertyChange(ref this.m_UsedOsHeap, "OsHeap", value);
                // Reset helper property
                m_OsHeapPct = null;
                // Raise this property changed event explicitly
                RaisePropertyChanged("OsHeapPct");
            }
        }
       
        /// <summary>
        /// The value of OsHeapPct property.
        /// </summary>
        protected double? m_OsHeapPct;

        /// <summary>
        /// Gets the OS heap pct.
        /// </summary>
        /// <value>The OS heap pct.</value>
        public virtual double OsHeapPct
        {
            // Uses the same lazy cache as AppHeapPct. For example, OsHeap 3078 against OsHeapMax
            // 12312 gives 25. Unlike AppHeapPct this property is virtual, so an override replaces
            // the caching as well.
            get
            {
                if (!this.m_OsHeapPct.HasValue)
                {
                    // A zero OS maximum is treated as full rather than divided by, so
                    // GetExceptions reports it.
                    if (OsHeapMax == 0)
                    {
                        m_OsHeapPct = 100;
                    }
                    else
                    {
                        m_OsHeapPct = Math.Round((((double)OsHeap) / (double)OsHeapMax * 100),2);
                    }
                }

                return m_OsHeapPct.GetValueOrDefault();
            }
        }
      
        /// <summary>
        /// Gets the OS reserve.
        /// </summary>
        /// <value>The OS reserve.</value>
        public virtual int OsReserve
        {
            // Subtracted inside OsHeapMax, so overriding this alone moves the OS limit.
            get { return 2000; }
        }

        /// <summary>
        /// Gets a value indicating whether [show OS heap].
        /// </summary>
        /// <value><c>true</c> if [show OS heap]; otherwise, <c>false</c>.</value>
        public virtual bool ShowOsHeap
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether [show application heap].
        /// </summary>
        /// <value><c>true</c> if [show application heap]; otherwise, <c>false</c>.</value>
        public virtual bool ShowAppHeap
        {
            get { return true; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HT101MemoryValidator" /> class.
        /// </summary>
        /// <param name="template">The template.</param>
        public HT101MemoryValidator(HmiTextTemplate template) : base(template)
        {
            // Seeds a zero count for each gadget type in ObjectSizes, so each sized type starts
            // with an explicit entry in the gadget counts. Because ObjectSizes is virtual, a
            // derived override supplies the keys here, and that override runs before the derived
            // class's constructor body.
            foreach (var definition in ObjectSizes)
            {
                //Initialize all known gadget counts
                m_GadgetCount.Add(definition.Key, 0);
            }
        }

        /// <summary>
        /// Gets the exceptions.
        /// </summary>
        /// <returns>IEnumerable{Tuple{System.BooleanSystem.String}}.</returns>
        public override IEnumerable<Tuple<bool, string>> GetExceptions()
        {
            // Yields one tuple per heap at or above 100 percent, app heap first, so it produces
            // zero, one or two results. Reading the percentages here fills their caches if they
            // were cleared.
            if (AppHeapPct >= 100)
            {
                yield return new Tuple<bool, string>(true, GT._("AppHeap too big!"));
            }

            // Checked independently of the app heap, so both messages can be produced together.
            if (OsHeapPct >= 100)
            {
                yield return new Tuple<bool, string>(true, GT._("OsHeap too big!"));
            }
        }

        /// <summary>
        /// Called when [entry unregistred].
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="reg">The reg.</param>
        protected override void OnEntryUnregistred(HmiTextMenuEntry item, HT101EntryMemoryRegistration reg)
        {
            // Base bookkeeping runs first. Then the registration's own totals are taken back, each
            // through its setter, so both percentage caches are cleared and both change events are
            // raised.
            base.OnEntryUnregistred(item, reg);

            AppHeap -= reg.AppHeap;
            OsHeap -= reg.OsHeap;
        }

        /// <summary>
        /// Called when [entry registered].
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="reg">The reg.</param>
        protected override void OnEntryRegistered(HmiTextMenuEntry item, HT101EntryMemoryRegistration reg)
        {
            base.OnEntryRegistered(item, reg);

            //We don't register any property watchers because these watchers are already registered through parent class
        }

        /// <summary>
        /// Called when [connection removed].
        /// </summary>
        /// <param name="connection">The connection.</param>
        public override void OnConnectionRemoved(Guid connection)
        {
            // Charges back FirstConnectionOsSize only when the first-connection flag is set and
            // m_Connections is empty; otherwise OtherConnectionOsSize is removed. For example,
            // after two additions (472 + 352 = 824), OsHeap returns to 0 if m_Connections holds
            // one entry during the first removal and none during the second. In that case 352 and
            // then 472 are subtracted.
            if (m_HasFirstConnection && m_Connections.Count == 0)
            {
                OsHeap -= FirstConnectionOsSize;
                // Clearing the flag makes the next OnConnectionAdded charge the first-connection
                // size again.
                m_HasFirstConnection = false;
            }
            else
            {
                OsHeap -= OtherConnectionOsSize;
            }

            // Symmetric with OnConnectionAdded: each removal subtracts ConnectionAppSize whichever
            // OS branch was taken.
            AppHeap -= ConnectionAppSize;
        }

        /// <summary>
        /// Called when [connection added].
        /// </summary>
        /// <param name="connection">The connection.</param>
        public override void OnConnectionAdded(Guid connection)
        {
            // The first connection, or the first one after the flag was cleared on removal, costs
            // FirstConnectionOsSize. Every other connection costs OtherConnectionOsSize.
            if (!m_HasFirstConnection)
            {
                OsHeap += FirstConnectionOsSize;
                m_HasFirstConnection = true;
            }
            else
            {
                OsHeap += OtherConnectionOsSize;
            }

            AppHeap += ConnectionAppSize;
        }

        /// <summary>
        /// The has first TPG
        /// </summary>
        private bool m_HasFirstTpg;
        /// <summary>
        /// The has first connection
        /// </summary>
        private bool m_HasFirstConnection;

        /// <summary>
        /// Adds the display type object.
        /// </summary>
        /// <param name="type">The type.</param>
        public override void AddDisplayTypeObject(IHmiTextGadgetDefinition type)
        {
            // The base call runs first, then the heap totals are adjusted for this gadget type.
            base.AddDisplayTypeObject(type);

            // Only the first TPG-derived gadget triggers the extra. m_HasFirstTpg keeps later TPG
            // gadgets from charging it again until RemoveDisplayTypeObject clears the flag.
            if (!m_HasFirstTpg && type is TPGGadgetBaseDefinition)
            {
                // Writes the backing field directly rather than through the setter. The AppHeap
                // assignment below reads this field, so the value it sets and announces includes
                // the extra.
                m_UsedAppHeap += FirstTPGExtraAppSize;
                m_HasFirstTpg = true;
            }

            // Index 0 is the OS-heap size and index 1 the app-heap size. A type missing from
            // ObjectSizes throws KeyNotFoundException here, after the base call has already run.
            // For example, the first BoolTPGGadget adds 96 to OsHeap and 870 + 296 = 1166 to
            // AppHeap, while a second one adds only 96 and 296.
            OsHeap += ObjectSizes[type][0];
            AppHeap += ObjectSizes[type][1];
        }

        /// <summary>
        /// Removes the display type object.
        /// </summary>
        /// <param name="type">The type.</param>
        public override void RemoveDisplayTypeObject(IHmiTextGadgetDefinition type)
        {
            // The base call runs before the TPG check, so the check below sees the gadget counts
            // as the base call left them.
            base.RemoveDisplayTypeObject(type);

            // The extra is released only when the removed type is TPG-derived and no TPG-derived
            // type in GadgetCount still has a count above zero. Removing one of two TPG gadgets
            // therefore keeps the extra.
            if (m_HasFirstTpg && type is TPGGadgetBaseDefinition)
            {
                if (!GadgetCount.Any(p => p.Key is TPGGadgetBaseDefinition && p.Value > 0))
                {
                    // This is a direct field write, as in AddDisplayTypeObject; the AppHeap
                    // subtraction below carries the reduced value through the setter.
                    m_UsedAppHeap -= FirstTPGExtraAppSize;
                    m_HasFirstTpg = false;
                }
            }

            // Mirrors the addition, so adding and then removing one gadget of a type restores both
            // totals; for the only TPG gadget, this includes the 870 extra.
            OsHeap -= ObjectSizes[type][0];
            AppHeap -= ObjectSizes[type][1];
        }
        
        /// <summary>
        /// Normalizes the display type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>IHmiTextGadgetDefinition.</returns>
        public override IHmiTextGadgetDefinition NormalizeDisplayType(IHmiTextGadget type)
        {
            // Null input yields null rather than a definition.
            if (type == null)
            {
                return null;
            }

            // A gadget whose definition has a size entry keeps it. Any other gadget is counted as
            // a StaticTextGadget (0 OS, 48 app); SystemDateTimeSetterGadget, for example, has
            // watched properties but no size entry, so it takes this path.
            if (ObjectSizes.ContainsKey(type.GadgetDefinition))
            {
                return type.GadgetDefinition;
            }

            return HmiTextGadgetDefinitions.StaticTextGadget;
        }

        /// <summary>
        /// Updates the app heap.
        /// </summary>
        /// <param name="oldHeap">The old heap.</param>
        /// <param name="newHeap">The new heap.</param>
        internal void UpdateAppHeap(int oldHeap, int newHeap)
        {
            // Applies only the difference. For example, old 120 and new 150 add 30 to AppHeap,
            // while equal values skip the transaction entirely.
            var diff = newHeap - oldHeap;
            if (diff != 0)
            {
                IDisposable transaction;
                // When TryRunTransaction returns false, the change is dropped and AppHeap keeps
                // its value. Otherwise the using block disposes the transaction after the update.
                if (TryRunTransaction(out transaction))
                {
                    using (transaction)
                    {
                        AppHeap += diff;
                    }
                }
            }
        }
      
        /// <summary>
        /// Updates the OS heap.
        /// </summary>
        /// <param name="oldHeap">The old heap.</param>
        /// <param name="newHeap">The new heap.</param>
        internal void UpdateOsHeap(int oldHeap, int newHeap)
        {
            // Same pattern as UpdateAppHeap for the OS total: a shrink from 200 to 150 subtracts
            // 50, and it is applied only when a transaction can be started.
            var diff = newHeap - oldHeap;
            if (diff != 0)
            {
                IDisposable transaction;
                if (TryRunTransaction(out transaction))
                {
                    using (transaction)
                    {
                        OsHeap += diff;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the registration.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="depth">The depth.</param>
        /// <returns>EntryMemoryRegistrationBase.</returns>
        protected override HT101EntryMemoryRegistration CreateRegistration(HmiTextMenuEntry target, int depth)
        {
            // Each registration receives the menu entry, this validator and its nesting depth.
            // OnEntryUnregistred later subtracts the registration's AppHeap and OsHeap from the
            // totals.
            return new HT101EntryMemoryRegistration(target, this, depth);
        }
    }
}
