/*
 * Empty request body for exporting translations; it carries no fields.
 */
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    public class ExportTranslationsInput
    {
    }
}
