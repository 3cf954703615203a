/*
 * Settings for the MariaDB store modules and their data-refresh gate, with defaults set in the
 * constructor.
 */
namespace RALROVO.Domain2.Shared.Config
{
    public class StoreModulesConfig
    {
        public string ConnectionStringMariaDb { get; set; }
        public int DataRefreshOperationGate_WaitTimeoutForDataFillMsec { get; set; }
        public int DataRefreshOperationGate_WaitingIntervalForDataFillMsec { get; set; }
        public int DataRefreshOperationGate_DataRefreshTimeGateToLogWarningMsec { get; set; }
        public bool InitAllTablesDataAfterStart { get; set; }

        public StoreModulesConfig()
        {
            // Evaluates to 30000 ms, thirty seconds; the warning gate below evaluates to 60000 ms,
            // one minute.
            DataRefreshOperationGate_WaitTimeoutForDataFillMsec = 30 * 1/*sec*/ * 1000/*ms*/;
            DataRefreshOperationGate_WaitingIntervalForDataFillMsec = 50;
            DataRefreshOperationGate_DataRefreshTimeGateToLogWarningMsec = 60 * 1/*min*/ * 1000/*ms*/;
            InitAllTablesDataAfterStart = true;
        }
    }
}
