/*
 * Quota query request with three string filters (client, domain and quota id), and the response
 * that holds the returned Quota records.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region GetQuotasInput

    public class GetQuotasInput
    {
        public string FilterByClient { get; set; }
        public string FilterByDomain { get; set; }
        public string FilterByQuotaId { get; set; }
    }
    #endregion GetQuotasInput

    #region GetQuotasOutput

    public class GetQuotasOutput
    {
        public List<Quota> Quotas { get; set; }
    }
    #endregion GetQuotasOutput
}
