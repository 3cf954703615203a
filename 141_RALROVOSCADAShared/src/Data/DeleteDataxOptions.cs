/*
 * Holds two independent flags, deleteDataX and deleteDataXAlarms, for a delete request.
 */
namespace RALROVO.SCADA.Shared.Data
{
    public struct DeleteDataxOptions
    {
        public bool deleteDataX;
        public bool deleteDataXAlarms;
    }
}
