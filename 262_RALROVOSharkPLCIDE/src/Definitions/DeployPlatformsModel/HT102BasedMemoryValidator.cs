/*
 * Checks application heap use of an HMI text menu template against a limit per target device, on
 * top of the HT101 validator. Init reads that limit from the device's hardware capabilities. It
 * then subscribes to capability changes, so the limit is read again on the UI thread whenever that
 * device's capabilities change. The entry registration hooks charge a fixed app heap amount for
 * each entry below the top level. The OS heap is left unmetered. DisposeInternal drops the
 * subscription before the base cleanup.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public class HT102BasedMemoryValidator : HT101BasedMemoryValidator
    {
        IDisposable m_CapabilitiesSubscription;
        /// <summary>
        /// Starts at 0, is set only by InitUpdateLimits, and is what AppHeapMax returns.
        /// </summary>
        int m_MaxAppHeap;
        public const int DefaultAppHeap = 106115;
        /// <summary>
        /// Extra app heap charged for each registered entry whose Depth is at least 1; top-level
        /// entries at Depth 0 add nothing here.
        /// </summary>
        protected virtual int AppHeapFromSubitem { get { return 7; } }

        public HT102BasedMemoryValidator(HmiTextTemplate template, Item targetDevice, String capsKey, string memoryCapsKey) :
            base(template, targetDevice, capsKey, memoryCapsKey)
        {
        }

        protected override void Init()
        {
            InitUpdateLimits(m_TargetDevice);
            // The filter passes only events for this validator's own device, so capability changes
            // on other devices never reach InitUpdateLimits.
            m_CapabilitiesSubscription = HwEvents.HWCapabilitiesChanged.Subscribe(InitUpdateLimits, ThreadOption.UIThread, item => item == m_TargetDevice);
        }

        void InitUpdateLimits(Item targetDevice)
        {
            // The key is the memory caps key plus ".maxappheap", and DefaultAppHeap is used when
            // the device has no such capability.
            var maxAppHeap = TerminalProperties.HwCapabilities.Get(targetDevice).TryGetValue($"{m_MemoryCapsKey}.maxappheap", DefaultAppHeap);

            // Usage is checked again only when the limit changes, so a repeated event with the
            // same value does no work; a capability value of 0 on the first call also leaves usage
            // unchecked.
            if (maxAppHeap != m_MaxAppHeap)
            {
                m_MaxAppHeap = maxAppHeap;
                UpdateAppHeapUsage();
            }
        }

        /// <summary>
        /// Empty override, so OS heap values are not applied here, matching OsHeapMax of
        /// int.MaxValue.
        /// </summary>
        protected override void SetOsHeapInternal(int value)
        {
        }

        protected override void OnEntryRegistered(HmiTextMenuEntry item, HT101EntryMemoryRegistration reg)
        {
            base.OnEntryRegistered(item, reg);
            // Example: registering three entries at depth 1 or deeper raises AppHeap by 3 × 7 =
            // 21; unregistering them takes the same 21 off, so both hooks must use the same depth
            // test.
            if (reg.Depth >= 1)
                AppHeap += AppHeapFromSubitem;
        }

        protected override void OnEntryUnregistred(HmiTextMenuEntry item, HT101EntryMemoryRegistration reg)
        {
            base.OnEntryUnregistred(item, reg);
            if (reg.Depth >= 1)
                AppHeap -= AppHeapFromSubitem;
        }

        /// <summary>
        /// Per-gadget size pairs that replace the base table through ObjectSizes; gadget types
        /// missing here have no entry in this table.
        /// </summary>
        public static readonly Dictionary<IHmiTextGadgetDefinition, int[]> HT102ObjectSizes = new Dictionary<IHmiTextGadgetDefinition, int[]>
        {
            {HmiTextGadgetDefinitions.StaticTextGadget,                  new int[]{0, 39}},
            {HmiTextGadgetDefinitions.LoginGadget,                       new int[]{0, 78}},
            {HmiTextGadgetDefinitions.SystemDateTimeIndicatorGadget,     new int[]{0, 123}},
            {HmiTextGadgetDefinitions.AnalogIndicatorGadget,             new int[]{0, 91}},
            {HmiTextGadgetDefinitions.DigitalIndicatorGadget,            new int[]{0, 118}},
            {HmiTextGadgetDefinitions.AnalogSetterGadget,                new int[]{0, 127}},
            {HmiTextGadgetDefinitions.DigitalSetterGadget,               new int[]{0, 134}},
            {HmiTextGadgetDefinitions.AlarmStatusGadget,                 new int[]{0, 205}},
            {HmiTextGadgetDefinitions.BoolTPGGadget,                     new int[]{0, 252}},
            {HmiTextGadgetDefinitions.IntTPGGadget,                      new int[]{0, 206}},
            {HmiTextGadgetDefinitions.RealTPGGadget,                     new int[]{0, 251}},
        };

        public override Dictionary<IHmiTextGadgetDefinition, int[]> ObjectSizes
        {
            get { return HT102ObjectSizes; }
        }

        public override int AppHeapMax { get { return m_MaxAppHeap; } }
        protected override int FirstTPGExtraAppSize { get { return 5104; } }
        public override int ConnectionAppSize { get { return 510; } }
        /// <summary>
        /// The OS heap has no practical ceiling in this validator.
        /// </summary>
        public override int OsHeapMax { get { return int.MaxValue; } }

        protected override void DisposeInternal()
        {
            // The null check makes a repeated dispose harmless, and clearing the field releases
            // the subscription only once.
            if (m_CapabilitiesSubscription != null)
            {
                m_CapabilitiesSubscription.Dispose();
                m_CapabilitiesSubscription = null;
            }

            base.DisposeInternal();
        }
    }
}
