/*
 * Holds a double value for a data point and offers static linear scaling between a measured range
 * and a real range. Sets accept several numeric types, bool and string, and all of them are
 * converted with the invariant culture. Typed gets return either the double itself or a truncated
 * long or uint. History items are normalized to double before they are added, and a failed
 * conversion is logged and reported as false.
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
    [SerializationGuid("B133774D-21CE-42b6-ADD3-57C012079C55")]
    public class DoubleValueProperty : SimpleValueProperty<double>
    {
        /// <summary>
        /// Maps x from the measured range onto the real range. For example, x=12, loMeas=4,
        /// hiMeas=20, loReal=0, hiReal=100 gives (8*100)/16+0 = 50. If loMeas equals hiMeas the
        /// divisor is zero, which in double arithmetic yields infinity or NaN instead of an
        /// exception.
        /// </summary>
        public static double ComputeLinearTransformation(double x, double loMeas, double hiMeas, double loReal, double hiReal)
        {
            return (((x - loMeas) * (hiReal - loReal)) / (hiMeas - loMeas)) + loReal;
        }

        /// <summary>
        /// Inverts ComputeLinearTransformation using the same range arguments. With the ranges
        /// above, x=50 gives (50*16)/100+4 = 12. If loReal equals hiReal, this divides by zero.
        /// </summary>
        public static double ComputeReverseLinearTransformation(double x, double loMeas, double hiMeas, double loReal, double hiReal)
        {
            return ((x - loReal) * (hiMeas - loMeas) / (hiReal - loReal)) + loMeas;
        }

        public DoubleValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint)
        {
        }

        public DoubleValueProperty(string name, string unit, DataPoint parentDataPoint)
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
            get { return m_SupportedSetTypes; }
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);
            if (t == typeof(double))
            {
                return m_Value;
            }
            else if (t == typeof(long))
            {
                // The cast drops the fraction toward zero, so 3.9 becomes 3 and -3.9 becomes -3.
                return (long)m_Value;
            }
            else if (t == typeof(uint))
            {
                return (uint)m_Value;
            }
            else
            {
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
            }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);
            // InvariantCulture fixes string parsing to a period decimal separator, so "1.5" gives
            // 1.5 whatever the server culture is. A bool true converts to 1.0.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture), attributes, initOnly);
        }

        protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            try
            {
                historyItem.Value = Convert.ToDouble(historyItem.Value, System.Globalization.CultureInfo.InvariantCulture);
                m_HistoryEnvironment.History.Add(historyItem);
                return true;
            }
            catch (Exception exc)
            {
                m_Logger?.LogWarning("Problem with history conversion: {0}", exc.ToString());
            }
            return false;
        }

        protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(double newValue)
        {
            // Unlike ==, double.Equals treats NaN as equal to NaN, so setting NaN over a stored
            // NaN compares equal.
            return m_Value.Equals(newValue);
        }

        public override string DefaultName
        {
            get { return "doubleValue"; }
        }

        private static readonly System.Type[] m_SupportedGetTypes = new Type[] { typeof(double), typeof(long), typeof(uint) };
        private static readonly System.Type[] m_SupportedSetTypes = new Type[] { typeof(double), typeof(float), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(bool), typeof(string) };
        private static ILogger? m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<DoubleValueProperty>();
    }

    public class DoubleValuePropertyDescription : DPPropertyDescription
    {
        public DoubleValuePropertyDescription()
            : base("Double variable")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            return new DoubleValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
