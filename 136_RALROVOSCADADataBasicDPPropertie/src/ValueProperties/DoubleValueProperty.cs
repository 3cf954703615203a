using System;
using System.Linq;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Security;
using System.Globalization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// Numeric value property. Accepts many numeric types, bool and string on set, and stores them
    /// all as double.
    /// </summary>
    [SerializationGuid("B133774D-21CE-42b6-ADD3-57C012079C55")]
    public class DoubleValueProperty : SimpleValueProperty<double>
    {
        #region Static members

        /// <summary>
        /// Maps a measured value x from the range [loMeas, hiMeas] onto [loReal, hiReal]. Example:
        /// x=12 on 4..20 to 0..100 gives (12-4)*100/16+0 = 50. When loMeas equals hiMeas the
        /// division yields Infinity or NaN.
        /// </summary>
        public static Double ComputeLinearTransformation(Double x, Double loMeas, Double hiMeas, Double loReal, Double hiReal)
        {
            return (x - loMeas) * (hiReal - loReal) / (hiMeas - loMeas) + loReal;
        }

        /// <summary>
        /// Inverse of ComputeLinearTransformation. Example: x=50 on 0..100 back to 4..20 gives
        /// 50*16/100+4 = 12. When loReal equals hiReal the result is Infinity or NaN.
        /// </summary>
        public static Double ComputeReverseLinearTransformation(Double x, Double loMeas, Double hiMeas, Double loReal, Double hiReal)
        {
            return (x - loReal) * (hiMeas - loMeas) / (hiReal - loReal) + loMeas;
        }

        #endregion

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(Double), typeof(Int64), typeof(UInt32) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(Double), typeof(Single), typeof(Int32), typeof(UInt32),  typeof(Int64), typeof(UInt64),
            typeof(bool), typeof(string)};

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        public DoubleValueProperty(DataPoint parentDataPoint) : this("???", String.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="unit">Unit of the property's value</param>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        public DoubleValueProperty(String name, String unit, DataPoint parentDataPoint)
            : base(name,unit, parentDataPoint)
        {
        }

        /// <summary>
        /// Supported get types
        /// </summary>
        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        /// <summary>
        /// Supported set types
        /// </summary>
        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }


        /// <summary>
        /// Returns the property value typed as the type specified. The value is returned from a clone or a safe copy of data.
        /// 
        /// This method is always called under the sync lock that protects all access to DPProperty objects contained on a DataPoint.
        /// </summary>
        /// <param name="t">Types that the value should be typed as.</param>
        /// <returns>A value in the specified type t.</returns>
        protected override Object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            this.CheckGetValue(t);

            if (t == typeof(Double)) 
            {
                return this.m_Value; 
            }

            if (t == typeof(Int64))
            {
                // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2. NaN or
                // out-of-range values give an unspecified result, with no exception in an
                // unchecked context.
                return (Int64)this.m_Value;
            }

            if (t == typeof(UInt32))
            {
                // Negative or out-of-range values give an unspecified result under an unchecked
                // cast, with no exception.
                return (UInt32)this.m_Value;
            }

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        /// <summary>
        /// Sets the value of the property.
        /// 
        /// This method is always called under the sync lock that protects all access to DPProperty objects contained on a DataPoint.
        /// </summary>
        /// <param name="value">A value. The value must be of of 'supported get types'.</param>
        /// <param name="attributes">A Value property change attributes. Can be null.</param>
        /// <param name="initOnly">True if the event should indicate that the value was only initialized. This value is taken into account only while searching for events to launch
        /// when the attributes argument is Nothing. If attributes is null, the reference to attributes.IsOnlyInit is used instead.</param>
        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Object value, ValuePropertyAttributes attributes, Boolean initOnly)
        {
            this.CheckSetValue(value);

            // The invariant culture makes a string like "1.5" parse the same on every machine;
            // bool converts to 1 or 0. A string that does not parse throws FormatException.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess((Object)Convert.ToDouble(value,CultureInfo.InvariantCulture), attributes, initOnly);
        }


        /// <summary>
        /// Converts the history value to double and adds the item to the history.
        /// </summary>
        /// <param name="historyItem"></param>
        /// <returns></returns>
        protected override Boolean AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            
            // A history value that cannot be converted is logged as a warning and the item is
            // skipped. The method returns false instead of throwing.
            try
            {
                historyItem.Value = Convert.ToDouble(historyItem.Value, CultureInfo.InvariantCulture);
                this.m_HistoryEnvironment.History.Add(historyItem);
                return true;
            }
            catch (Exception ex)
            {
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Problem with history conversion: {0}", ex.ToString());
            }
            return false;
        }


        /// <summary>
        /// Returns true if the new value equals the stored value.
        /// </summary>
        /// <param name="newValue"></param>
        /// <returns></returns>
        protected override Boolean ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(Double newValue)
        {
            // Exact double comparison: NaN never equals itself, so repeatedly setting NaN always
            // counts as a change.
            return this.m_Value == newValue;
        }


        #region IRalrovoSerializable Members

        public override string DefaultName
        {
            get { return "doubleValue"; }
        }

        #endregion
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

        /// <summary>
        /// Method that creates new instance of the DPProperty according to this description. When calling it on IPC server the parameters have
        /// to be instances of MarshalByRefObjects.
        /// </summary>
        /// <param name="creationParameters">Parameters of property. First item of the array is a name. Second item of the
        /// array is a parent DataPoint. </param>
        /// <returns>
        /// New instance of the DPProperty.
        /// </returns>
        public override DPProperty CreateInstance(params object[] creationParameters) {
            return new DoubleValueProperty((String)creationParameters[0], String.Empty,
                (DataPoint)creationParameters[1]);
        }
    }
}
