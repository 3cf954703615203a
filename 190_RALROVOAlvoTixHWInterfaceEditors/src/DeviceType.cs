namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    /// <summary>
    /// Lists device models known to the Caldelio editors. Unknown is the first member, so it is the
    /// default value of the enum.
    /// </summary>
    public enum DeviceType
    {
        Unknown,
        M200,
        M210,
        M300,
        M312,
        M320,
        M4XX,
        M420,
        M430,
        M500,
        M504,
        M550,
        M560,
        M580,
        M610,
        M620,
        M700,
        M710,
        MCIO,
        MCIO2,
        MXIO,
        MMIO,
        MLIO,
        MA010,
        UI010,
        PBUS,
        R220,
        R330,
        M313,
        PbusModule = PBUS // the P-Bus module tool's (200) name
    }
}
