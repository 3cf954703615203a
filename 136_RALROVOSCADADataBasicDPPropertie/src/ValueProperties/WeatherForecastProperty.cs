/*
 * Holds the settings for a weather forecast source as a serializable struct: a location id, a
 * variable name, a password, a server address and a local correction. WeatherForecastProperty
 * exposes this struct on a data point, and each field is persisted as its own attribute. The
 * property accepts and returns only WeatherForecastValue and clones it on both get and set. It
 * raises its property-changed notification when the new value differs field by field or the
 * attribute update reports a change. WeatherForecastPropertyDescription creates property instances
 * from a name and a data point.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;



namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuidAttribute("05A40380-20C6-4237-90D6-C517A0B5B50B")]
    public struct WeatherForecastValue : IRalrovoSerializable
    {
        private const string m_MyNamespace = "http://dev.jalmedor.eu/scada/basic-props";

        public int LocationId;
        public string Variable;
        public string Password;
        public string WeatherForecasServerAddress;
        public double LocalCorrection;
        


        public string DefaultName
        {
            get { return "weatherForecastValue"; }
        }

        public void ReadFrom(IReader reader)
        {
            // Each missing attribute reads back as 0 or an empty string.
            LocationId = reader.ReadValueAsAttribute<int>(m_MyNamespace, "locationId", 0);
            Variable = reader.ReadValueAsAttribute<string>(m_MyNamespace, "variable", string.Empty);
            Password = reader.ReadValueAsAttribute<string>(m_MyNamespace, "password", string.Empty);
            WeatherForecasServerAddress = reader.ReadValueAsAttribute<string>(m_MyNamespace, "weatherForecasServerAddress", string.Empty);
            LocalCorrection = reader.ReadValueAsAttribute<double>(m_MyNamespace, "localCorrection", 0);
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<int>(m_MyNamespace, "locationId", LocationId);
            writer.WriteValueAsAttribute<string>(m_MyNamespace, "variable", Variable);
            writer.WriteValueAsAttribute<string>(m_MyNamespace, "password", Password);
            writer.WriteValueAsAttribute<string>(m_MyNamespace, "weatherForecasServerAddress", WeatherForecasServerAddress);
            writer.WriteValueAsAttribute<double>(m_MyNamespace, "localCorrection", LocalCorrection);
        }



        /// <summary>
        /// All fields are value types or strings, so this copy holds the same data that plain
        /// struct assignment would.
        /// </summary>
        public WeatherForecastValue Clone()
        {
            WeatherForecastValue val = new WeatherForecastValue();
            val.LocationId = LocationId;
            val.Variable = Variable;
            val.Password = Password;
            val.WeatherForecasServerAddress = WeatherForecasServerAddress;
            val.LocalCorrection = LocalCorrection;
            return val;
        }


        public static bool operator ==(WeatherForecastValue x, WeatherForecastValue y)
        {
            // Strings compare by value with ordinal ==, so null and an empty string count as
            // different, and LocalCorrection must match exactly as a double.
            if (x.LocationId != y.LocationId) return false;
            if (x.Variable != y.Variable) return false;
            if (x.Password != y.Password) return false;
            if (x.WeatherForecasServerAddress != y.WeatherForecasServerAddress) return false;
            if (x.LocalCorrection != y.LocalCorrection) return false;

            return true;
        }

        public static bool operator !=(WeatherForecastValue x, WeatherForecastValue y)
        {
            return !(x == y);
        }


        public override bool Equals(object obj)
        {
            // A null or differently typed object is never equal.
            if (!(obj is WeatherForecastValue)) return false;
            return this == (WeatherForecastValue)obj;
        }
    }



    [SerializationGuidAttribute("88C0F26C-F8BB-4D63-832F-CA6950CF3283")]
    public class WeatherForecastProperty : DPValueProperty
    {
        private const string m_MyNamespace = "http://dev.jalmedor.eu/scada/basic-props";

        private static readonly Type[] m_SupportedGetTypes = { typeof(WeatherForecastValue) };
        private static readonly Type[] m_SupportedSetTypes = { typeof(WeatherForecastValue) };




        /// <summary>
        /// Starts as the default struct, with LocationId 0, LocalCorrection 0 and all strings null,
        /// until a value is set or read.
        /// </summary>
        private WeatherForecastValue m_Value;



        public WeatherForecastProperty(DataPoint parentDataPoint) : this("???", parentDataPoint) { }

        public WeatherForecastProperty(string name, DataPoint parentDataPoint)
            : base(name, string.Empty, parentDataPoint)
        {
        }



        public override bool IsServerProperty
        {
            get { return false; }
        }

        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }



        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            // CheckGetValue runs first; the throw below is reached only for a type other than
            // WeatherForecastValue that it let through.
            base.CheckGetValue(t);

            if (t == typeof(WeatherForecastValue))
            {
                return m_Value.Clone();
            }

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            base.CheckSetValue(value);

            // A change in attributes alone is enough to raise the notification.
            bool launchDPPropertyChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);
            WeatherForecastValue val = (WeatherForecastValue)value;
            // Compares all five fields; the stored value is replaced only when one of them
            // differs.
            if (m_Value != val)
            {
                launchDPPropertyChanged = true;
                m_Value = val.Clone();
            }

            if (launchDPPropertyChanged)
            {
                // initOnly is passed through to the base notification, which must run under the
                // property sync lock the caller already holds.
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {

            return m_Value.Clone();
        }


        public override string DefaultName
        {
            get { return "weatherForecastValueProp"; }
        }



        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // Base content is read before the value element, the same order WriteContent uses; the
            // two must stay in step for saved data to load.
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            m_Value = reader.ReadObject<WeatherForecastValue>(m_MyNamespace, "v");

        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            // Writes the struct as one object element named v, which ReadContent reads back.
            writer.WriteObject(m_MyNamespace, "v", m_Value);

        }
    }
 


    public class WeatherForecastPropertyDescription : DPPropertyDescription
    {
        public WeatherForecastPropertyDescription() : base("Weather forecast setup")
        {

        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects the name as a string at index 0 and the DataPoint at index 1; anything else
            // makes the casts or the indexing throw.
            return new WeatherForecastProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }
    }
}
