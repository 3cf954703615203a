/*
 * Holds two independent flags, loadProps and loadAlarms, choosing what a load includes.
 */
namespace RALROVO.SCADA.Shared.Data
{
    public struct LoadDataxOptions
    {
        public bool loadProps;
        public bool loadAlarms;
    }
}
