using System;
using System.Linq;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// Holds how a reporting interval is chosen: a named interval type plus flags that replace
    /// either end with the current time. Only "ActualYear" and "LastYear" are recognised by GetFrom
    /// and GetTo; any other type yields DateTime.MinValue for the end not pinned to now.
    /// </summary>
    [SerializationGuid("24805315-B4A8-4CEA-B387-060A7605C08B")]
    public struct IntervalSettingsValue : IRalrovoSerializable
    {
        public String Type;
        public Boolean UntilNow;
        public Boolean FromNow;

        public IntervalSettingsValue(String type, Boolean untilNow, Boolean fromNow)
        {
            Type = type;
            UntilNow = untilNow;
            FromNow = fromNow;
        }

        /// <summary>
        /// Plain field copy; Type is a string reference and strings are immutable, so the copy is
        /// independent of the source.
        /// </summary>
        public IntervalSettingsValue Clone()
        {
            var value = new IntervalSettingsValue();
            value.Type = this.Type;
            value.UntilNow = this.UntilNow;
            value.FromNow = this.FromNow;
            return value;
        }


        /// <summary>
        /// Start of the interval. FromNow wins over Type. For "ActualYear" when the current UTC
        /// year is 2030 this gives 1 January 2030 00:00; for "LastYear" it gives 1 January 2029. An
        /// unknown or null Type leaves DateTime.MinValue.
        /// </summary>
        public DateTime GetFrom()
        {
            DateTime from = DateTime.MinValue;
            if (this.FromNow)
            {
                from = DateTime.UtcNow;
            }
            else
            {
                // A null Type falls through to default, so the result stays DateTime.MinValue.
                switch (this.Type)
                {
                    case "ActualYear":
                        // The year is taken from UtcNow, but the constructed DateTime has Kind
                        // Unspecified, not Utc.
                        from = new DateTime(DateTime.UtcNow.Year, 1, 1);
                        break;
                    case "LastYear":
                        from = new DateTime(DateTime.UtcNow.Year-1, 1, 1);
                        break;
                    default:
                        break;
                }
            }
            return from;
        }

        /// <summary>
        /// End of the interval, inclusive to the millisecond. UntilNow wins over Type. With a
        /// current year of 2030, "ActualYear" gives 31 December 2030 23:59:59.999 and "LastYear"
        /// gives 31 December 2029 23:59:59.999.
        /// </summary>
        public DateTime GetTo()
        {
            DateTime to = DateTime.MinValue;
            if (this.UntilNow)
            {
                to = DateTime.UtcNow;
            }
            else
            {
                switch (this.Type)
                {
                    case "ActualYear":
                        // Stepping back one millisecond from the next New Year keeps the end
                        // inside the year, so a range test with <= does not include the next
                        // year's first instant.
                        to = new DateTime(DateTime.UtcNow.Year + 1, 1, 1).AddMilliseconds(-1);
                        break;
                    case "LastYear":
                        to = new DateTime(DateTime.UtcNow.Year, 1, 1).AddMilliseconds(-1);
                        break;
                    default:
                        break;
                }
            }
            return to;
        }

        #region IRalrovoSerializable Members

        public String DefaultName
        {
            get { return "IntervalSettingsValue"; }
        }

        /// <summary>
        /// Missing attributes fall back to an empty type and false flags, which matches what
        /// WriteTo leaves out for false flags.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Type = reader.ReadValueAsAttribute<String>("http://dev.scada-vendor.example/scada/basic-props", "interval", "");
            UntilNow = reader.ReadValueAsAttribute<Boolean>("http://dev.scada-vendor.example/scada/basic-props", "untilNow", false);
            FromNow = reader.ReadValueAsAttribute<Boolean>("http://dev.scada-vendor.example/scada/basic-props", "fromNow", false);
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<String>("http://dev.scada-vendor.example/scada/basic-props", "interval", Type);
            // False flags are not written; on reading, their absence restores false through the
            // reader defaults.
            if (UntilNow)
            {
                writer.WriteValueAsAttribute<Boolean>("http://dev.scada-vendor.example/scada/basic-props", "untilNow", UntilNow);
            }
            if (FromNow)
            {
                writer.WriteValueAsAttribute<Boolean>("http://dev.scada-vendor.example/scada/basic-props", "fromNow", FromNow);
            }
        }

        #endregion
    }

    /// <summary>
    /// Class for IntervalSettings data
    /// </summary>
    [SerializationGuid("C9EBE767-4644-473C-B71E-DFB12422D123")]
    public class IntervalSettingsValueProperty : DPValueProperty
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        public const String PropertyName = "IntervalSettings";

        /// <summary>
        /// Only the struct itself can be read or written through the typed accessors.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(IntervalSettingsValue) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(IntervalSettingsValue) };

        private IntervalSettingsValue m_Value;
        /// <summary>
        /// Value
        /// </summary>
        public IntervalSettingsValue Value
        {
            get
            {
                return this.m_Value;
            }
            private set
            {
                this.m_Value = value;
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        public IntervalSettingsValueProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        public IntervalSettingsValueProperty(String name, DataPoint parentDataPoint)
            : base(name, String.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="parentDataPoint">Datapoint to which the property belongs</param>
        /// <param name="intervalSettingsValue">intervalSettingsValue</param>
        public IntervalSettingsValueProperty(String name, DataPoint parentDataPoint, IntervalSettingsValue intervalSettingsValue)
            : base(name, String.Empty, parentDataPoint)
        {
            this.Value = intervalSettingsValue;
        }

        /// <summary>
        /// Is a server property?
        /// </summary>
        public override bool IsServerProperty
        {
            get { return false; }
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

            if (t == typeof(IntervalSettingsValue))
            {
                // The struct is already copied by value; Clone keeps the same pattern as the other
                // accessors.
                return this.Value.Clone();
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

            // Attribute changes alone can raise the change event even when the value is equal.
            Boolean changed = this.m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

            IntervalSettingsValue newValue = (IntervalSettingsValue)value;

            // Uses the default struct Equals, which compares all three fields, including Type by
            // string content.
            if (!this.m_Value.Equals(newValue))
            {
                changed = true;
                this.m_Value = newValue.Clone();
            }

            if (changed)
            {
                this.LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
        }

        #region Prevod do ostatnich typow robi jedna bazowa trida. Sem nemusi sahat.

        /// <summary>
        /// Returns a value.
        /// 
        /// This method is always called under the sync lock that protects all access to DPProperty objects contained on a DataPoint.
        /// </summary>
        /// <returns>The value of the property.</returns>
        protected override Object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return this.m_Value.Clone();
        }

        #endregion

        #region IRalrovoSerializable Members

        public override string DefaultName
        {
            get { return "IntervalSettingsValueProp"; }
        }


        /// <summary>
        /// Přečte z bufferu data.
        /// </summary>
        /// <param name="reader">Buffer pro čtení</param>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);


            // Replaces the value wholesale from storage under the element name "v", which must
            // match WriteContent.
            this.m_Value = reader.ReadObject<IntervalSettingsValue>("http://dev.scada-vendor.example/scada/basic-props", "v");

        }

        /// <summary>
        /// Zapíše data do bufferu.
        /// </summary>
        /// <param name="writer">Buffer pro zápis</param>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            // The cast boxes the struct so it can be written as a serializable object.
            writer.WriteObject("http://dev.scada-vendor.example/scada/basic-props", "v", (IRalrovoSerializable)m_Value);
        }
        #endregion

        /// <summary>
        /// Vrátí řetězcovou reprezentaci objektu.
        /// </summary>
        /// <returns>Řetězec určený k ladění.</returns>
        public override string ToString()
        {
            return string.Format("Type: {0}", this.m_Value.Type);
        }

    }

    public class IntervalSettingsValuePropertyDescription : DPPropertyDescription
    {
        public IntervalSettingsValuePropertyDescription()
            : base("Interval settings")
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
        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // creationParameters must hold a String name at index 0 and a DataPoint at index 1;
            // other types throw InvalidCastException and a shorter array throws
            // IndexOutOfRangeException.
            return new IntervalSettingsValueProperty((String)creationParameters[0],
                (DataPoint)creationParameters[1]);
        }
    }
}
