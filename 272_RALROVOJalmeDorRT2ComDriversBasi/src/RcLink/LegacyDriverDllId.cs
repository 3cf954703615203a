namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    /// <summary>
    /// enumarace driveru pro RCLink
    /// </summary>
    public enum LegacyDriverDllId
    {        
        /// <summary>
        /// komunikační driver pro zařízení SAIA
        /// </summary>
        SAIA_DLL_ID = 0x000010,
        /// <summary>
        /// komunikační driver pro zařízení GFR
        /// </summary>
        GFR_DLL_ID = 0x000011,
        /// <summary>
        /// komunikační driver pro zařízení SAUTER
        /// </summary>
        SAUTER_DLL_ID = 0x000012,
        /// <summary>
        /// komunikační driver pro zařízení LANDIS
        /// </summary>
        LANDIS_DLL_ID = 0x000014,
        /// <summary>
        /// komunikační driver pro zařízení LANDIS RVD
        /// </summary>
        LANDIS_RVD_DLL_ID = 0x000015,
        /// <summary>
        /// komunikační driver pro zařízení MODICON (Schneider)
        /// </summary>
        MODICON_DLL_ID = 0x000016,
        /// <summary>
        /// komunikační driver pro zařízení HITACHI
        /// </summary>
        HITACHI_DLL_ID = 0x000017,
        /// <summary>
        /// komunikační driver pro zařízení SIEMENS
        /// Sinec H1, lokální PLC nebo nadřazené PLC přes Gateway
        /// </summary>
        SIMATIC_DLL_ID = 0x00001a,
        /// <summary>
        /// komunikační driver pro zařízení STAEFA
        /// </summary>
        STAEFA_DLL_ID = 0x00001b,
        /// <summary>
        /// komunikační driver pro zařízení ADAM
        /// </summary>
        ADAM_DLL_ID = 0x00001c,
        /// <summary>
        /// komunikační driver pro zařízení B&amp;R
        /// </summary>
        BR_DLL_ID = 0x000020,
        /// <summary>
        /// komunikační driver pro zařízení ALLEN BRADLEY
        /// </summary>
        ALLEN_DLL_ID = 0x000022,
        /// <summary>
        /// komunikační driver pro zařízení TECO
        /// </summary>
        TECO_DLL_ID = 0x000023,
        /// <summary>
        /// komunikační driver pro zařízení ZalraTor
        /// </summary>
        ZALRATOR_DLL_ID = 0x000024,
        /// <summary>
        /// komunikační driver pro zařízení THERMOKON
        /// </summary>
        THERMO_DLL_ID = 0x000025,
        /// <summary>
        /// komunikační driver pro zařízení TRACER SUMMIT
        /// </summary>
        TRACER_DLL_ID = 0x000028,
        /// <summary>
        /// komunikační driver pro zařízení ESSER
        /// </summary>
        ESSER_DLL_ID = 0x00002a,
        /// <summary>
        /// komunikační driver pro zařízení MBUS Analyzer (na sériové lince M - BUS)
        /// </summary>
        MBUS_DLL_ID = 0x00002d,
        /// <summary>
        /// komunikační driver pro zařízení HONEYWELL
        /// </summary>
        HONEYWELL_DLL_ID = 0x000032,
        /// <summary>
        /// komunikační driver pro zařízení SAIA EX
        /// </summary>
        SAIA_EX_DLL_ID = 0x000040,
        /// <summary>
        /// komunikační driver pro OPC
        /// </summary>
        OPC_DLL_ID = 0x000046,
        /// <summary>
        /// komunikační driver pro DDE
        /// </summary>
        DDE_DLL_ID = 0x000047,
        /// <summary>
        /// komunikační driver pro zařízení OMRON
        /// </summary>
        OMRON_DLL_ID = 0x00004b,
        /// <summary>
        /// IWKA MDS60 frequency transformer
        /// </summary>
        IWKA_DLL_ID = 0x000050,
        /// <summary>
        /// Zasuvny modul komunikace s UPS Telvent a ICEPower
        /// </summary>
        UPS_DLL_ID = 0x000052,
        /// <summary>
        /// komunikační driver pro zařízení spotrebnich analyzatoru ELECTRICITY PROFI spolecnosti SEMIK Control
        /// </summary>
        ELECTRICITY_DLL_ID = 0x000054,
        /// <summary>
        /// komunikační driver pro zařízení s rozhraní Modbus TCP
        /// </summary>
        MODBUS_TCP_DLL_ID = 0x000055,
        /// <summary>
        /// komunikační driver pro zařízení s rozhraní JCI
        /// </summary>
        JCI_DLL_ID = 0x000056,
        /// <summary>
        /// komunikační driver pro zarizeni M-BUS analyzer
        /// </summary>
        EPS_SEMERAK_UDP_DLL_ID = 0x000064,
        /// <summary>
        /// komunikační driver pro zarizeni BACnet
        /// </summary>
        BAC_NET_DLL_ID = 0x000066,
        /// <summary>
        /// komunikační driver pro technologii Linde
        /// </summary>
        LINDE_DLL_ID = 0x000067,
        /// <summary>
        /// komunikační driver pro technologii Hauser
        /// </summary>
        HAUSER_DLL_ID = 0x000069,
        /// <summary>
        /// komunikační driver pro Elink
        /// </summary>
        ELINK_DLL_ID = 0x00006c,
        /// <summary>
        /// komunikační driver pro technologii Novapro
        /// </summary>
        NOVAPRO_DLL_ID = 0x00006f,
        /// <summary>
        /// komunikační driver pro technologii Fujitsu
        /// </summary>
        FUJITSU_DLL_ID = 0x000070,
        /// <summary>
        /// komunikační driver pro ADC
        /// </summary>
        ADC_DLL_ID = 0x000100,
        /// <summary>
        /// komunikační driver pro Alvotix
        /// </summary>
        ALVOTIX_LINK_DLL_ID = 0x000073,
        /// <summary>
        /// Driver pro SSCP interface
        /// </summary>
        SSCP_DLL_ID = 0x000075
    }
}
