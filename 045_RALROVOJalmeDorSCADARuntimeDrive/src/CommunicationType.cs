/*
 * Selects how DiehlAddress builds its addresses: two read kinds and two write kinds.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl
{
    # region CommunicationType

    public enum CommunicationType
    {
        Standard,
        EasyConnect,
		WritePowerLimit,
        WriteCosPhi
    }

    #endregion
}
