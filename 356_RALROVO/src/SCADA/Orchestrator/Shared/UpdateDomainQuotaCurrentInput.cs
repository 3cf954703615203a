/*
 * Request to change a domain's current quota value, and the response that returns NewValue.
 */
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region UpdateQuotaType

    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum UpdateQuotaType
    {
        /// <summary>
        /// Starts at 1, so an omitted updateType leaves 0, which names no member.
        /// </summary>
        ChangeTo = 1,
        ChangeBy = 2
    }
    #endregion

    #region UpdateDomainQuotaCurrentInput

    public class UpdateDomainQuotaCurrentInput
    {
        public UpdateQuotaType UpdateType;
        public string QuotaId;
        public string Domain;
        public int Value;
    }
    #endregion UpdateDomainQuotaCurrentInput

    #region UpdateDomainQuotaCurrentOutput

    public class UpdateDomainQuotaCurrentOutput
    {
        public int NewValue;
    }
    #endregion UpdateDomainQuotaCurrentOutput
}
