using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    /// <summary>
    /// The serialization GUID identifies this type in persisted data and must not change.
    /// </summary>
    [SerializationGuid("6E193816-5A30-49E4-B69A-0D6E7217CF4D")]
    public class BasicTpgRt2CommunicationValueProperty : Rt2CommunicationValueProperty
    {
		/// <summary>
		/// Vazba na TPG.
		/// </summary>
		private BasicTpgValue m_Value;

        #region Creators

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="parentDataPoint">
        /// DatovyBod ktery bude vlastni tuto property.
        /// </param>
        public BasicTpgRt2CommunicationValueProperty(DataPoint parentDataPoint)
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
        public BasicTpgRt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint)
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
            CheckGetValue(t);

            if (t == typeof(BasicTpgValue))
            {
                return m_Value;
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
            // A direct cast, so a null or non-BasicTpgValue value throws here instead of being
            // ignored.
            BasicTpgValue tmp = (BasicTpgValue)newValue;
            // Equality is delegated to BasicTpgValue.Equals. This throws if m_Value was never set
            // or was read as null.
            if (!m_Value.Equals(tmp)) 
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
        /// Nazev pouzity pro ukladani kompozitu pri prvni serializaci.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return "basicTpgValue";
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
            m_Value = reader.ReadObject<BasicTpgValue>("http://dev.jalmedor.eu/scada/comm-props", "v");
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
        private static readonly Type[] m_SupportedGetTypes = { typeof(BasicTpgValue) };
        /// <summary>
        /// Jaké typy jsou podporovány u Set metody.
        /// </summary>
        private static readonly Type[] m_SupportedSetTypes = { typeof(BasicTpgValue) };
        #endregion
    }
}
