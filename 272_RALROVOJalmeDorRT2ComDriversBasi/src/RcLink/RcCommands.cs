using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    /// <summary>
    /// podporuvane komunikacni prikazy protokolu RcLink
    /// </summary>
    public enum RcCommands : UInt16
    {
    /// <summary>
    /// pozadavek prvotni inicializace 
    /// </summary>
        RCCM_ESTABILISH = 0x0000,
        /// <summary>
        /// pozadavek na status driveru
        /// </summary>
        RCCM_GET_STATUS = 0x0200,
        /// <summary>
        /// odpoved na status driveru
        /// </summary>
        RCCM_STATUS = 0x0201,
        /// <summary>
        /// kladne potvrzeni
        /// </summary>
        RCCM_ACK = 0x0001,
        /// <summary>
        /// zaporne potvrzeni
        /// </summary>
        RCCM_NAK = 0x0002,
        /// <summary>
        /// pozadavek na aktualizaci promenne / skupiny promennych
        /// </summary>
        RCCM_GET_ACT_DP = 0x0100,
        /// <summary>
        /// odpoved na aktualizaci promenne / skupiny promennych
        /// </summary>
        RCCM_DP_ACT = 0x0101,
        /// <summary>
        /// pozadavek zjisteni novych hodnot;  
        /// tuto identifikaci pouzivali drivery pred zminou RCLink v.4.7, zaroven se pouziva pro potvrzeni zapisu hodnot prijatych identifikaci <see cref="RCCM_WRITE_VALUE_TO_INTERFACE"/>
        /// </summary>
        RCCM_GET_NEW_VALUES = 0x0103,
        /// <summary>
        /// odpoved na pozadavek zjisteni novych hodnot - potvrzeni zapisu nových hodnot RCLinkem jako odpoved na zpravu <see cref="RCCM_WRITE_VALUE_TO_INTERFACE"/>
        /// </summary>
        RCCM_NEW_VALUES = 0x0104,  
        /// <summary>
        /// Pozadavek na stisk tlačítka 
        /// tuto identifikaci pouzivaji sof7plc drivery driver pro simulaci stisku tlačítka
        /// </summary>
        RCCM_PRESS_BUTTON = 0x012,
        /// <summary>
        /// pozadavek na zapis nove hodnoty promenne do zarizeni;
        /// jedna se o zpravu inicièovanou RCLink driverem pro zápis nové hodnoty do zarízení driverem
        /// </summary>
        RCCM_WRITE_VALUE_TO_INTERFACE = 0x0102
    }
}
