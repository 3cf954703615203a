namespace RALROVO.Domain2.Shared.Config
{
    public class CacheConfig
    {
        public CacheConfig()
        {
            // Element validity is given in milliseconds (600000 ms is 10 min), while the cleaner
            // interval is in seconds (300 s is 5 min).
            CacheElementValidity = 600000; //10 min       
            CacheCheckElementsValidity = 300; //5 min
        }

        /// <summary>Expiring time for one element. User can set infinity.</summary>
        public int CacheElementValidity { get; set; }

        /// <summary>This parameter set time after which is cleaner started. The max time should be ~10 minutes. Min time is 1 seconds.
        /// If cache will not be cleaned regulary, you can handle with memory overflow, because cache works as key value store.</summary>
        public int CacheCheckElementsValidity { get; set; }
    }
}
