/*
 * Wraps a boolean value for a data point. Set values and history items both go through
 * Convert.ToBoolean before they reach the generic SimpleValueProperty base or the history.
 * BoolValuePropertyDescription builds instances from a name and a parent data point. The get and
 * set type lists each contain only bool.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("E4C0288B-9D7B-48d8-93BE-FA4A0A787A36")]
    public class BoolValueProperty : SimpleValueProperty<bool>
    {
        /// <summary>
        /// Chains to the full constructor with the name "???" and an empty unit.
        /// </summary>
        public BoolValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint)
        {
        }

        public BoolValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
        {
        }

        public override Type[] SupportedGetTypes
        {
            get
            {
                return m_SupportedGetTypes;
            }
        }

        public override Type[] SupportedSetTypes
        {
            get
            {
                return m_SupportedSetTypes;
            }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);
            // Convert.ToBoolean turns the checked object into a typed bool, so the generic base
            // overload receives the same type it stores.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Convert.ToBoolean(value), attributes, initOnly);
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(bool newValue)
        {
            return m_Value.Equals(newValue);
        }

        protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            try
            {
                // Normalizes the history value to bool, so for example 1 becomes true. A value
                // that Convert cannot turn into a bool throws into the catch, which logs a warning
                // and returns false without adding the item.
                historyItem.Value = Convert.ToBoolean(historyItem.Value);
                m_HistoryEnvironment.History.Add(historyItem);
                return true;
            }
            catch (Exception exc)
            {
                m_Logger?.LogWarning("Problem with history conversion: {0}", exc.ToString());
            }
            return false;
        }

        public override string DefaultName
        {
            get { return "boolValue"; }
        }

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(bool) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(bool) };
        /// <summary>
        /// Static and created once. If no LoggerFactory exists when the type initializes, this
        /// stays null and the ?. call skips logging.
        /// </summary>
        private static ILogger? m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<BoolValueProperty>();
    }

    public class BoolValuePropertyDescription : DPPropertyDescription
    {
        public BoolValuePropertyDescription()
            : base("Boolean variable")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // creationParameters must hold the name as a string at index 0 and the parent
            // DataPoint at index 1. A wrong type throws InvalidCastException, and fewer than two
            // items throws IndexOutOfRangeException. The unit is always empty.
            return new BoolValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
