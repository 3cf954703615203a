/*
 * A quota record as held by GetQuotasOutput, with nullable Limit and Current counts and a limit
 * type.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Quota

    public class Quota
    {
        public string Id;
        public List<string> Clients;
        public QuotaLimitType Type;
        public string Description;
        public string Domain;
        public int? Limit;
        public int? Current;
    }
    #endregion Quota
}
