namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Input for <see cref="RALROVO_Audit_WCF_Contract_AuditTrailService.ExportTranslationsAsync"/>.
    /// </summary>
    public class ExportTranslationsInput
    {
    }
}
