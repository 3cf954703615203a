/*
 * Holds one audit entry made of a category, message text and timestamp. Every constructor overload
 * chains to the last one, and the overloads without a timestamp use the current UTC time.
 */
using System;

namespace RALROVO.NotificationLibrary.Shared.Event
{
    public class AuditRecord
    {
        public AuditRecord(string category, string message)
            : this(category, message, null)
        {}

        public AuditRecord(string category, string format, params object[] parameters)
            : this(DateTime.UtcNow, category, format, parameters)
        {
        }

        public AuditRecord(DateTime timestamp, string category, string message) 
            : this(timestamp, category, message, null)
        {}

        /// <summary>
        /// String.Format runs only when at least one parameter is given, so a message without
        /// parameters keeps braces as literal text. Example: ("x", "{0} items", 3) gives "3 items",
        /// while ("x", "{0} items") keeps "{0} items".
        /// </summary>
        public AuditRecord(DateTime timestamp, string category, string format, params object[] parameters)
        {
            Category = category;

            if (parameters != null && parameters.Length > 0)
            {
                Message = String.Format(format, parameters);
            }
            else
            {
                Message = format;
            }

            Timestamp = timestamp;
        }

        public string Category { get; set; }

        public string Message { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
