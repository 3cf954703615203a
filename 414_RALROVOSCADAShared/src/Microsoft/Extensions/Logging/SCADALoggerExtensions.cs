/*
 * Adds ILogger extensions that write one entry with a list of key/value pairs opened as a logging
 * scope. The overload with named arguments gathers the non-empty values into that list and passes
 * it to the list overload. The list overload appends any duration to the text and logs inside the
 * scope.
 */
using System;
using Microsoft.Extensions;
using System.Collections.Generic;

#pragma warning disable 1591
namespace Microsoft.Extensions.Logging
{
    public static class SCADALoggerExtensions
    {
        #region LogProperties

        public static void LogProperties(this ILogger logger, 
            LogLevel logLevel, 
            string message = null, 
            Exception exception = null, 
            TimeSpan? duration = null,
            string domain = null, 
            string auth_user = null, 
            string auth_as_user = null, 
            string project_name = null, 
            Guid? project_id = null)
        {
            // The enabled check comes first, so no list is built when the level is off; a null
            // logger writes nothing.
            if (logger != null && logger.IsEnabled(logLevel))
            {
                var props = new List<KeyValuePair<string, string>>();
                AddProperty(props, "domain", domain);
                AddProperty(props, "auth_user", auth_user);
                AddProperty(props, "auth_as_user", auth_as_user);
                AddProperty(props, "project_name", project_name);
                // The "D" format gives the hyphenated form without braces; a null id yields null,
                // which AddProperty then skips.
                AddProperty(props, "project_id", project_id?.ToString("D"));
                logger.LogProperties(logLevel, message, exception, duration, props);
            }
        }

        /// <summary>
        /// Null or empty values are left out, so the scope holds only keys that have a value, in
        /// the order they were added.
        /// </summary>
        private static void AddProperty(List<KeyValuePair<string, string>> destProperties, string key, string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                destProperties.Add(new KeyValuePair<string, string>(key, value));
            }
        }

        /// <summary>
        /// Logs the message with the properties as the entry's scope; a duration is added to the
        /// text in milliseconds.
        /// </summary>
        public static void LogProperties(this ILogger logger, LogLevel logLevel, string message, Exception exception, TimeSpan? duration, List<KeyValuePair<string, string>> properties)
        {
            if (logger == null || !logger.IsEnabled(logLevel))
                return;
            // The scope is disposed right after the single Log call, so the properties attach to
            // this entry only.
            using (logger.BeginScope(properties))
            {
                // Example: message "Saved" with a 1.5 s duration gives "Saved (1500 ms)";
                // TotalMilliseconds is a double, so fractions can appear in the text.
                logger.Log(logLevel, exception, duration.HasValue ? $"{message} ({duration.Value.TotalMilliseconds} ms)" : message);
            }
        }

        #endregion
    }
}
#pragma warning restore 1591
