using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.ServerAccess.V2;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
    ///<summary>
    ///  Struktura obshujici serverove vstupy a vystupy pro SendData metody AlarmEngine
    ///  Jedná se o strukturu (prestoze by se jednalo o cestu, aby se při asynchno požadavku pro každé volán nemusela alokovat 
    ///  nová paměťová mísťo, na to, že neznámo kdy bude obslouženo, alternativně by to bylo možno realizovat instancí a lockem zamčeným objektem.
    ///  
    ///  pokud by se nestihlo voání AlarmEngine.SendData dříve vyvolá se znovu, může se přepsat user state, a nevybraná data se započítají do dalšího voání
    ///  SendData a v každým případě pak je nutno čekat na všechny invokce v lce DataChange.
    ///</summary>
    internal struct SendDataUserState
    {
        /// <summary>
        ///  Předání počtu nastavovaných hodnot.
        /// </summary>
        public int Count;

        /// <summary>
        /// Identifies what produced the records sent in one call.
        /// </summary>
        public AlarmRecordOrigin Origin;

        /// <summary>
        /// Zero count and origin None, used as the neutral state before any data is sent; being a
        /// struct, each copy is independent.
        /// </summary>
        public static readonly SendDataUserState Empty = new SendDataUserState
        {
            Count = 0,
            Origin = AlarmRecordOrigin.None,
        };
    }
}
