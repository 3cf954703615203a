/*
 * Cache timing settings with constructor defaults; the two properties use different time units, so
 * a change to either must keep its own unit.
 */
namespace RALROVO.Domain2.Shared.Config
{
    public class CacheConfig
    {
        public CacheConfig()
        {
            CacheElementValidity = 600000; // 10 minut v ms
            CacheCheckElementsValidity = 300; // 5 minut v s
        }

        public int CacheElementValidity { set; get; }

        public int CacheCheckElementsValidity { set; get; }
    }
}
