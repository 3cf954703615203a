namespace RALROVO.Domain2.Shared.Config
{
    public class StoreModulesConfig
    {
        public StoreModulesConfig()
        {
            // 30000 ms total wait with checks every 50 ms gives at most about 600 checks before
            // timing out.
            DataRefreshOperationGate_WaitTimeoutForDataFillMsec = 30000; // 30 sekund
            DataRefreshOperationGate_WaitingIntervalForDataFillMsec = 50;
            // 60000 ms: a data refresh slower than one minute sets the time gate so a warning is
            // logged.
            DataRefreshOperationGate_DataRefreshTimeGateToLogWarningMsec = 60000; // minuta
            // True by default, so all tables are loaded at start unless reduced to those needed
            // for login.
            InitAllTablesDataAfterStart = true;
        }
        /// <summary>
        /// Connection string for MariaDB; no default, so it must be configured.
        /// </summary>
        public string ConnectionStringMariaDb { set; get; }

        /// <summary>
        /// Timeout pro pouziti StoreDataRefreshOperationGate pri cekani na naplneni vnitrnich seznamu dat v pameti.
        /// </summary>
        public int DataRefreshOperationGate_WaitTimeoutForDataFillMsec { set; get; }
        /// <summary>
        /// Interval mezi dvema kontrolami True/False hodnoty na StoreDataRefreshOperationGate pri cekani na naplneni vnitrnich seznamu dat v pameti.
        /// </summary>
        public int DataRefreshOperationGate_WaitingIntervalForDataFillMsec { set; get; }
        /// <summary>
        /// Zpozdeni v refresu dat, kdy vysledek DataRefreshTimeGate z StoreDataRefreshOperationGate se nastavi na True.
        /// </summary>
        public int DataRefreshOperationGate_DataRefreshTimeGateToLogWarningMsec { set; get; }

        /// <summary>
        /// Zda po startu Store server nacte do pameti data ze vsech tabulek.
        /// Pokud false, pak nacte jen takove, ktere budou potreba pro prihlaseni user/app.
        /// </summary>
        public bool InitAllTablesDataAfterStart { set; get; }
    }
}
