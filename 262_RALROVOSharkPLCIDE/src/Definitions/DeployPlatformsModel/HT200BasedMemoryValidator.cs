/*
 * Checks an HMI text menu template against row and menu level limits taken from the target
 * device's hardware capabilities. Init reads both limits and subscribes to capability changes for
 * that device, which are handled on the UI thread. Row count is a counter moved by each display
 * object added or removed. Level count is the size of the base class's m_DepthCounts, compared
 * before and after each entry registration. Each check writes or removes one keyed
 * RangeValidationResult in m_ValidationDictionary, connection events are ignored, and
 * DisposeInternal drops the subscription before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public class HT200BasedMemoryValidator : TextTemplateMemoryValidatorInstanceBase<EntryMemoryRegistrationBase>
    {
        /// <summary>
        /// Level and row limits read from capabilities; 0 means the capability was missing or zero,
        /// which switches the matching check off.
        /// </summary>
        int m_MaxLevels;
        /// <summary>
        /// Current number of display objects, changed only through Interlocked in
        /// AddDisplayTypeObject and RemoveDisplayTypeObject.
        /// </summary>
        int m_RowCount;
        int m_MaxRowCount;
        IDisposable m_CapabilitiesSubscription;

        public HT200BasedMemoryValidator(HmiTextTemplate template, Item targetDevice, String capsKey, string memoryCapsKey) :
            base(template, targetDevice, capsKey, memoryCapsKey)
        {
        }

        protected override void Init()
        {
            InitUpdateLimits(m_TargetDevice);
            // Only events for this validator's own device pass the filter.
            m_CapabilitiesSubscription = HwEvents.HWCapabilitiesChanged.Subscribe(InitUpdateLimits, ThreadOption.UIThread, item => item == m_TargetDevice);
        }

        void InitUpdateLimits(Item targetDevice)
        {
            var caps = TerminalProperties.HwCapabilities.Get(targetDevice);
            // Both capabilities default to 0 when missing, and UpdateLevelCount and UpdateRowCount
            // treat 0 as no limit.
            var maxLevels = caps.TryGetValue($"{m_CapsKey}.levels", 0);
            var maxRows = caps.TryGetValue($"{m_CapsKey}.rows", 0);

            // Each limit is checked against the current count only when the limit changes. So
            // lowering the rows limit below the present row count turns an Info result into an
            // Error at once.
            if (maxLevels != m_MaxLevels)
            {
                m_MaxLevels = maxLevels;
                UpdateLevelCount(m_DepthCounts.Count);
            }

            if (maxRows != m_MaxRowCount)
            {
                m_MaxRowCount = maxRows;
                UpdateRowCount(m_RowCount);
            }
        }

        /// <summary>
        /// Gadget types that this validator counts, each listed with the properties whose memory is
        /// watched. NormalizeDisplayType folds any type not listed here into StaticTextGadget,
        /// whose list is empty.
        /// </summary>
        public static readonly Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]> HT200WatchedProperties = new Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]>
        {
            { HmiTextGadgetDefinitions.StaticTextGadget, new PropertyMemoryWatchRegistrationHelper[0] },
            { HmiTextGadgetDefinitions.LoginGadget, new PropertyMemoryWatchRegistrationHelper[0] },
            { HmiTextGadgetDefinitions.SystemDateTimeIndicatorGadget, new[]
                {
                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.SystemDateTimeConnection, HmiTextGadgetProperties.SystemDateTimeConnection.Name),
                }
            },

            { HmiTextGadgetDefinitions.SystemDateTimeSetterGadget, new[]
                {
                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.SystemDateTimeConnection, HmiTextGadgetProperties.SystemDateTimeConnection.Name),
                }
            },
            { HmiTextGadgetDefinitions.AnalogIndicatorGadget, new[]
                {
                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
                }
            },
            { HmiTextGadgetDefinitions.DigitalIndicatorGadget, new[]
                {
                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
                }
            },
            { HmiTextGadgetDefinitions.AnalogSetterGadget, new[]
                {
                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
                }
            },
            { HmiTextGadgetDefinitions.DigitalSetterGadget, new[]
                {
                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
                }
            },
            { HmiTextGadgetDefinitions.AlarmStatusGadget, new[]
                {
                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
                }
            },
            { HmiTextGadgetDefinitions.BoolTPGGadget, new[]
                {
                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
                }
            },
            { HmiTextGadgetDefinitions.IntTPGGadget, new[]
                {
                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
                }
            },
            { HmiTextGadgetDefinitions.RealTPGGadget, new[]
                {
                    new PropertyMemoryWatchRegistrationHelper(HmiTextGadgetProperties.Link, HmiTextGadgetProperties.Link.Name),
                }
            },
        };

        public override Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]> WatchedProperties
        {
            get { return HT200WatchedProperties; }
        }

        void UpdateRowCount(int rowCount)
        {
            const String RowCount = "Some.Namespace.RowCount";
            var maxRowHeight = m_MaxRowCount;
            var errorLevel = ValidationResult.Levels.Info;

            // A zero count or zero limit removes the Row Count result instead of showing a range
            // against nothing.
            if (rowCount == 0 || maxRowHeight == 0)
            {
                m_ValidationDictionary.Remove(RowCount);
                return;
            }

            // Reaching the limit exactly is still only Info. Example: with a limit of 4, four rows
            // give Info and five rows give Error.
            if (rowCount > maxRowHeight)
                errorLevel = ValidationResult.Levels.Error;

            // Shows a range from 0 to the limit together with the current count, stored under a
            // fixed key so each call replaces the previous row result.
            m_ValidationDictionary[RowCount] = new RangeValidationResult(errorLevel, GT._("Row Count"), 0, maxRowHeight, rowCount);
        }

        void UpdateLevelCount(int levelCount)
        {
            String Levels = "Some.Namespace.Levels";
            var maxLevelCount = m_MaxLevels;
            var errorLevel = ValidationResult.Levels.Info;

            // Same rules as UpdateRowCount: a zero count or zero limit clears the Levels result,
            // and only a count above the limit is an Error.
            if (levelCount == 0 || maxLevelCount == 0)
            {
                m_ValidationDictionary.Remove(Levels);
                return;
            }

            if (levelCount > maxLevelCount)
                errorLevel = ValidationResult.Levels.Error;

            m_ValidationDictionary[Levels] = new RangeValidationResult(errorLevel, GT._("Levels"), 0, maxLevelCount, levelCount);
        }

        public override IHmiTextGadgetDefinition NormalizeDisplayType(IHmiTextGadget type)
        {
            // A null gadget maps to null rather than to a definition.
            if (type == null)
                return null;
            var realType = type.GadgetDefinition;

            // Unknown definitions become StaticTextGadget, so they are handled like a gadget with
            // nothing to watch.
            if (!HT200WatchedProperties.ContainsKey(realType))
                return HmiTextGadgetDefinitions.StaticTextGadget; //cheap shortcut for enything which doesn't count

            return realType;
        }

        public override void AddDisplayTypeObject(IHmiTextGadgetDefinition type)
        {
            base.AddDisplayTypeObject(type);
            // Increment returns the new value, so the check sees the count including this object,
            // and Interlocked keeps the counter exact if calls overlap.
            UpdateRowCount(Interlocked.Increment(ref m_RowCount));
        }

        public override void RemoveDisplayTypeObject(IHmiTextGadgetDefinition type)
        {
            base.RemoveDisplayTypeObject(type);
            // When the count drops back to 0, UpdateRowCount clears the Row Count result.
            UpdateRowCount(Interlocked.Decrement(ref m_RowCount));
        }

        /// <summary>
        /// Connections play no part in the row and level checks, so both connection hooks are
        /// empty.
        /// </summary>
        public override void OnConnectionAdded(Guid connection)
        {
        }

        public override void OnConnectionRemoved(Guid connection)
        {
        }

        protected override void OnEntryRegistered(HmiTextMenuEntry item, EntryMemoryRegistrationBase reg)
        {
            // The count is read before and after the base call because only the base registration
            // changes m_DepthCounts. If that size moves, for example from 2 to 3, Levels is
            // checked again; if it stays the same, nothing is recomputed.
            var oldDepthCount = m_DepthCounts.Count;
            base.OnEntryRegistered(item, reg);

            var newDepthCount = m_DepthCounts.Count;
            if (oldDepthCount != newDepthCount)
                UpdateLevelCount(newDepthCount);
        }

        protected override void OnEntryUnregistred(HmiTextMenuEntry item, EntryMemoryRegistrationBase reg)
        {
            var oldDepthCount = m_DepthCounts.Count;
            // Mirrors registration: Levels is refreshed only if unregistering changed the size of
            // m_DepthCounts.
            base.OnEntryUnregistred(item, reg);

            var newDepthCount = m_DepthCounts.Count;
            if (oldDepthCount != newDepthCount)
                UpdateLevelCount(newDepthCount);
        }

        protected override EntryMemoryRegistrationBase CreateRegistration(HmiTextMenuEntry target, int depth)
        {
            // A plain EntryMemoryRegistrationBase carrying the entry's depth is all this validator
            // needs.
            return new EntryMemoryRegistrationBase(target, this, depth);
        }

        protected override void DisposeInternal()
        {
            // Releases the capabilities subscription once and clears the field, so a repeated
            // dispose does nothing before the base cleanup.
            if (m_CapabilitiesSubscription != null)
            {
                m_CapabilitiesSubscription.Dispose();
                m_CapabilitiesSubscription = null;
            }

            base.DisposeInternal();
        }
    }
}
