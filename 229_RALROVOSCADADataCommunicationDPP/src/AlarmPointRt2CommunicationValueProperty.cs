using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    /// <summary>
    /// Vlastnost datoveho bodu obsahujici alarmovy bod pouzitelny pro RT2 protokol.
    /// </summary>
    [SerializationGuid("9E09B605-F7CF-472F-8B33-4B5E1622A0B8")]
    public class AlarmPointRt2CommunicationValueProperty : Rt2CommunicationValueProperty
    {
		/// <summary>
		/// Vazba na alarmovy bod.
		/// </summary>
		private AlarmPointValue m_Value;

        #region Creators

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="parentDataPoint">
        /// DatovyBod ktery bude vlastni tuto property.
        /// </param>
        public AlarmPointRt2CommunicationValueProperty(DataPoint parentDataPoint)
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
        public AlarmPointRt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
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
            // Rejects any type not in m_SupportedGetTypes, so the branches below only see
            // AlarmPointValue or long.
            CheckGetValue(t);

            if (t == typeof(AlarmPointValue))
            {
                return m_Value;
            }
            else if (t == typeof(long))
            {
                // The long form is the numeric alarm state only, with no command or user data.
                return (long)m_Value.State;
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
            // Values that are not AlarmPointValue are ignored and report no change.
            if (newValue is AlarmPointValue)
            {
                AlarmPointValue tmp = (AlarmPointValue)newValue;
                // Equality is delegated to AlarmPointValue.Equals, so whatever it compares decides
                // whether a change is raised.
                if (!m_Value.Equals(tmp))
                {
                    if (setBackingField)
                    {
                        m_Value = tmp;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Nastavi vlastnost na zadanou hodnotu.
        /// </summary>
        /// <param name="value">Risiduum hodnoty, pri akci nemusi davat smysl.</param>
        /// <param name="attributes">Atributy pripadne zmeny hodnoty (jako Force, Default, atd.).</param>
        /// <param name="initOnly">Zda jde o inicializaci behem startu pameti.</param>
        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(Object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            // An AlarmPointValue is stored as given. A long or double is read as an operator
            // command on the current alarm value. Any other type is dropped silently.
            if (value is AlarmPointValue)
            {
                base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(value, attributes, initOnly);
            }
            else if (value is long || value is double)
            {
                // Convert.ToUInt32 rounds a double and throws OverflowException for negative
                // values or values above uint.MaxValue.
                uint intValue = Convert.ToUInt32(value);

                // The command goes on a clone, so the stored value only changes through the base
                // setter below.
                AlarmPointValue apv = m_Value.Clone();
                // The alarm status user must be read under the data point's alarm and block lock.
                lock (m_ParentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    apv.AlarmCommandUser = m_ParentDataPoint.Alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock.User;
                }
                // Both acknowledged states map to an acknowledge command. The later Transient
                // check would override it if the two ever matched the same number.
                if (intValue == (uint)SscpAlarmStateType.ActiveAcked || intValue == (uint)SscpAlarmStateType.AckedMemory)
                {
                    apv.CommandParams = new AlarmCommandParams
                    {
                        Action = AlarmCommandAction.Ack
                    };
                }
                // Any number that is neither acknowledged state nor Transient sends the clone with
                // no new CommandParams.
                if (intValue == (uint)SscpAlarmStateType.Normal)
                {
                    apv.CommandParams = new AlarmCommandParams
                    {
                        Action = AlarmCommandAction.Rst
                    };
                }

                base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(apv, attributes, initOnly);
            }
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
        /// Nazev pouzity pro ukladani kompozitu pri prvni serializaci.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return "alarmPointValue";
            }
        }
        /// <summary>
        /// Cte obsah z daneho readeru do net objektu.
        /// </summary>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // The namespace and element name must match WriteContent, or stored values will not
            // load back.
            m_Value = reader.ReadObject<AlarmPointValue>("http://dev.jalmedor.eu/scada/comm-props", "v");
        }
        /// <summary>
        /// Zapise obsah z net objektu do daneho writeru.
        /// </summary>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteObject("http://dev.jalmedor.eu/scada/comm-props", "v", m_Value);
        }
        #endregion
        #region Private data members
        /// <summary>
        /// Jaké typy jsou podporovány u Get metody.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes = { typeof(AlarmPointValue), typeof(long) };
        /// <summary>
        /// Jaké typy jsou podporovány u Set metody.
        /// </summary>
        private static readonly Type[] m_SupportedSetTypes = { typeof(AlarmPointValue), typeof(long), typeof(double) };
        #endregion
    }
}
