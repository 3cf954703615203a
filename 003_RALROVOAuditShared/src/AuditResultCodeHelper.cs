/*
 * Turns an AuditResultCode into a short message. A defined value gives its enum name plus a
 * period; any other value gives an "Unknown" message with its number.
 */
using System;

namespace RALROVO.Audit.Shared
{
    public static class AuditResultCodeHelper
    {
        public static string CodeToMessage(AuditResultCode errorCode)
        {
            // To avoid SecurityException under 'restricted' execution: http://stackoverflow.com/a/524627/741614
            if (Enum.IsDefined(typeof(AuditResultCode), errorCode))
                return string.Format("{0}.", errorCode);
            return string.Format("Unknown {0} ({1}).", nameof(AuditResultCode), errorCode);
        }
    }
}
