using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// Date/time value. Double is listed as a get type but no typed-get override exists here, so
    /// that conversion depends on the base class.
    /// </summary>
    [SerializationGuid("7062ECB6-2002-4FE6-87B6-2D43D420F556")]
    public class DateTimeValueProperty : SimpleValueProperty<DateTime>
    {
        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(DateTime), typeof(Double) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(DateTime) };

        /// <summary>
        /// Set only by ReadContent; a property that was never read from storage has the empty
        /// helper (a struct), which writes no time zone.
        /// </summary>
        private TimeZoneHelper m_TimeZoneHelper;
        
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        public DateTimeValueProperty(DataPoint parentDataPoint) : this("???", String.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="unit">Unit of the property's value</param>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        public DateTimeValueProperty(String name, String unit, DataPoint parentDataPoint)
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

            // CheckSetValue limits the input to DateTime, so Convert.ToDateTime only unboxes it
            // before the base class compares and stores it.
            base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess((Object)Convert.ToDateTime(value), attributes, initOnly);
        }


        /// <summary>
        /// Returns true if the new value equals the stored value.
        /// </summary>
        /// <param name="newValue"></param>
        /// <returns></returns>
        protected override Boolean ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(DateTime newValue)
        {
            // DateTime equality compares ticks only; two values with the same ticks but different
            // Kind count as equal and raise no change.
            return this.m_Value == newValue;
        }
        

        #region IRalrovoSerializable Members

        public override string DefaultName
        {
            get { return "dateTimeValue"; }
        }

        /// <summary>
        /// Přečte z bufferu data.
        /// </summary>
        /// <param name="reader">Buffer pro čtení</param>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // Read after the base content, in the same order that WriteContent writes it.
            this.m_TimeZoneHelper = TimeZoneHelper.ReadFrom(reader, null);
        }

        /// <summary>
        /// Zapíše data do bufferu.
        /// </summary>
        /// <param name="writer">Buffer pro zápis</param>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            // A helper never read from storage is empty and writes no time zone attribute.
            this.m_TimeZoneHelper.WriteTo(writer);
        }
        #endregion
    }

    public class DateTimeValuePropertyDescription : DPPropertyDescription
    {
        public DateTimeValuePropertyDescription()
            : base("DateTime variable")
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
            return new DateTimeValueProperty((String)creationParameters[0], String.Empty,
                (DataPoint)creationParameters[1]);
        }
    }
}
