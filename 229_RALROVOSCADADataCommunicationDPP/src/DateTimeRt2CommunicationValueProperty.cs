using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    /// <summary>
    /// DateTime protokolová vlastnost datového bodu.
    /// </summary>
    [SerializationGuid("384B7EE3-32F5-4900-8649-7F56E4FC5642")]
    public class DateTimeRt2CommunicationValueProperty : Rt2CommunicationValueProperty
    {
        #region Private data members
        /// <summary>
        /// Jaké typy jsou podporovány u Get metody.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = { typeof(DateTime), typeof(double), typeof(string) };
        /// <summary>
        /// Jaké typy jsou podporovány u Set metody.
        /// </summary>
        private static readonly Type[] m_SupportedSetTypes = { typeof(DateTime) };
        /// <summary>
        /// Aktualni hodnota.
        /// </summary>
        private DateTime m_Value;
        /// <summary>
        /// Helper pri prepocitavani na cas.
        /// </summary>
        private TimeZoneHelper m_TimeZoneHelper;
        #endregion

        #region Constructors

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="parentDataPoint">
        /// DatovyBod ktery bude vlastni tuto property.
        /// </param>
        public DateTimeRt2CommunicationValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint)
        {
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="parentDataPoint">
        /// DatovyBod ktery bude vlastni tuto property.
        /// </param>
        /// <param name="name">Nazev vlastnosti.</param>
        /// <param name="unit">Jednotky.</param>
        public DateTimeRt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
        {
        }

        /// <summary>
        /// Passes the date/time kind treatment to the base, while the other constructors keep the
        /// base default.
        /// </summary>
        public DateTimeRt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint,
                                                    DateTimeKindTreatment dateTimeKind)
            : base(name, unit, parentDataPoint, dateTimeKind)
        {
        }
        #endregion

        #region DPProperty override
        /// <summary>
        /// Vraci pole pripustnych typu pro getter Value.
        /// </summary>
        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }
        /// <summary>
        /// Vraci pole pripustnych typu pro setter Value.
        /// </summary>
        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }
        /// <summary>
        /// Vraci typovanou hodnotu vlastnosti.
        /// </summary>
        /// <param name="t">Typ v jakem se ma hodnota vratit.</param>
        /// <returns>Typovana hodnota. Musi byt podporovana mezi getter typy.</returns>
        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);
            if (t == typeof(DateTime))
            {
                return m_Value;
            }
            if (t == typeof(double))
            {
                // Seconds since 1970-01-01 with Kind Unspecified, taken from m_Value as stored
                // with no zone shift. Example: 1970-01-02 00:00 gives 86400.
                return (m_Value - new DateTime(1970, 1, 1)).TotalSeconds;
            }
            if (t == typeof(string))
            {
                // "G" follows the current thread culture, so the text differs between machines.
                return m_Value.ToString("G");
            }
            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        /// <summary>
        /// Nastavi hodnoty a vraci, zda doslo ke zmene.
        /// 
        /// Abstraktni metoda, protoze kazda potomkovska trida si actualValue cast na svuj typ.
        /// </summary>
        /// <param name="newValue">Nove hodnoty, jiz zkonvertovany na odpovidajici typy.</param>
        /// <param name="setBackingField">Pri true, musi se nastavit i soukromy "backing field".
        /// Pri false se pouze testuje, zda se newValue lisi od aktualniho stavu, ale aktualni stav nemeni.
        /// </param>
        /// <returns>Zda doslo ke skutecne zmene (pri true i nastaven backing field).</returns>
        protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(Object newValue, bool setBackingField)
        {
            // Convert.ToDateTime also parses strings using the current culture and throws on
            // unparsable input.
            var tmp = Convert.ToDateTime(newValue);
            if (m_Value != tmp)
            {
                if (setBackingField)
                {
                    m_Value = tmp;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Vraci hodnotu. Prepisuje metodu v trride DPProperty.
        /// </summary>
        /// <returns>Hodnota.</returns>
        protected override Object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value;
        }
        /// <summary>
        /// Vraci DateTime v lokalnim case podle utc casu.
        /// </summary>
        public override DateTime GetLocalTimeFromUtc(DateTime utc)
        {
            // Without a time zone id the base conversion is used. This needs ReadContent to have
            // run first so m_TimeZoneHelper is set.
            if (m_TimeZoneHelper.TimeZoneId != null)
            {
                return m_TimeZoneHelper.GetLocalTimeFromUtcTime(utc);
            }
            return base.GetLocalTimeFromUtc(utc);
        }

        /// <summary>
        /// Vraci DateTime v UTC casu podle lokalniho casu.
        /// </summary>
        public override DateTime GetUtcTimeFromLocal(DateTime local)
        {
            if (m_TimeZoneHelper.TimeZoneId != null)
            {
                return m_TimeZoneHelper.GetUtcTimeFromLocalTime(local);
            }
            return base.GetUtcTimeFromLocal(local);
        }

        /// <summary>
        /// Nazev pouzity pro ukladani kompozitu pri prvni serializaci.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return "dateTimeValue";
            }
        }
        /// <summary>
        /// Cte obsah z daneho readeru do net objektu.
        /// </summary>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // The time zone helper is read before the value, and WriteContent must keep the same
            // order.
            m_TimeZoneHelper = TimeZoneHelper.ReadFrom(reader, null);
            m_Value = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/comm-props", "v", DateTime.MinValue);
        }
        /// <summary>
        /// Zapise obsah z net objektu do daneho writeru.
        /// </summary>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            m_TimeZoneHelper.WriteTo(writer);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/comm-props", "v", m_Value);
        }

        #endregion
    }
}
