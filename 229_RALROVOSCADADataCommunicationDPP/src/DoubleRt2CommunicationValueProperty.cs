using System;
using System.Globalization;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    /// <summary>
    /// Double protokolová vlastnost datového bodu.
    /// </summary>
    [SerializationGuid("F1E0E008-7097-4779-9118-BD7D0E4E05ED")]
    public class DoubleRt2CommunicationValueProperty : Rt2CommunicationValueProperty
    {
        #region Private data members
        /// <summary>
        /// Jaké typy jsou podporovány u Get metody.
        /// </summary>
        private static readonly Type[] m_SupportedGetTypes =
            {
                typeof (double)
            };
        /// <summary>
        /// Jaké typy jsou podporovány u Set metody.
        /// </summary>
        private static readonly Type[] m_SupportedSetTypes =
            {
                typeof(double),
                typeof(float),
                typeof(int),
                typeof(uint),
                typeof(long),
                typeof(ulong),
                typeof(bool)
            };
        /// <summary>
        /// Aktualni hodnota.
        /// </summary>
        private double m_Value;
        /// <summary>
        /// Logger.
        /// </summary>
        private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<DoubleRt2CommunicationValueProperty>();
        #endregion
        #region Constructors

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="parentDataPoint">
        /// DatovyBod ktery bude vlastni tuto property.
        /// </param>
        public DoubleRt2CommunicationValueProperty(DataPoint parentDataPoint)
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
        public DoubleRt2CommunicationValueProperty(string name, string unit, DataPoint parentDataPoint)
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

            if (t == typeof(double))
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
            double tmp = Convert.ToDouble(newValue);
            // Exact comparison, so any tiny difference is a change. NaN never equals itself, so a
            // NaN value always reports a change.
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
        /// Kod specifický přidání do historie. Již proběhla všechna potřebná kontrola.
        /// </summary>
        /// <param name="historyItem">
        /// Vstupní/výstupní parametr.
        /// Položka historie. Příslušné citlivosti a pod. již byly aplikovány.
        /// Mě stačí korigovat jen její hodnotu. Historii si ovladam a nastavuju uz
        /// v DataPointu. Toto je jen moje vec.
        /// </param>
        /// <returns>Hodnota udávající jestli bylo možno provést akci na historii.</returns>
        protected override Boolean AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
        {
            try
            {
                // Normalises the history value to double with the invariant culture. A failed
                // conversion is logged, and false means nothing is added.
                historyItem.Value = Convert.ToDouble(historyItem.Value, CultureInfo.InvariantCulture);
                m_HistoryEnvironment.History.Add(historyItem);
                return true;
            }
            catch (Exception ex)
            {
                m_Logger?.LogWarning("Problem with history conversion: {0}", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Nazev pouzity pro ukladani kompozitu pri prvni serializaci.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return "doubleValue";
            }
        }
        /// <summary>
        /// Cte obsah z daneho readeru do net objektu.
        /// </summary>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // A missing element loads as 0.0.
            m_Value = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/comm-props", "v", 0.0);
        }
        /// <summary>
        /// Zapise obsah z net objektu do daneho writeru.
        /// </summary>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/comm-props", "v", m_Value);
        }
        #endregion
    }
}
