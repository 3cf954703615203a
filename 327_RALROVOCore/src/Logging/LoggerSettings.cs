/*
 * Option classes that configuration binds into for file, console, syslog, level and scope logging.
 * `Load` binds the section, falls back to an empty instance, and `FillDefaults` creates any
 * missing top-level section. Levels and scopes are resolved per category by prefix match over a
 * dictionary ordered longest key first, so the most specific prefix wins.
 */
using System;
using System.Collections.Generic;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace RALROVO.Core.Logging
{
    public class LoggerSettings
    {
        public LoggerSettingsFile       File            { get; set; }
        public LoggerSettingsConsole    Console         { get; set; }
        public LoggerSettingsLevels     Levels          { get; set; }
        public LoggerSettingsScopes     Scopes          { get; set; }
        public LoggerSettingsSyslog     Syslog          { get; set; }

        internal static LoggerSettings Load(IConfigurationSection config)
        {
            // `Get<T>` yields null when the section has no values; with a null section, binding is
            // skipped entirely.
            LoggerSettings result = (config != null) ? config.Get<LoggerSettings>() : null;
            if (result == null)
            {
                result = new LoggerSettings();
            }
            return result.FillDefaults();
        }

        /// <summary>
        /// All config values are optional. Fill here all values not present in the configuration.
        /// </summary>
        public LoggerSettings FillDefaults()
        {
            // `Rotate` and `Format` are only created together with a missing `File` section; a
            // `File` section bound from configuration without them keeps them null.
            if (File == null)
            {
                File = new LoggerSettingsFile();
                File.Rotate = new LogFileRotate();
                File.Format = new LoggerSettingsFormat();
            }

            if (Console == null)
            {
                Console = new LoggerSettingsConsole();
                Console.Format = new LoggerSettingsFormat();
            }

            if (Syslog == null)
            {
                Syslog = new LoggerSettingsSyslog();
            }

            // `Default` is set to true only when the whole `Scopes` section is missing; a bound
            // section without `Default` leaves the bool at false.
            if (Scopes == null)
            {
                Scopes = new LoggerSettingsScopes();
                Scopes.Default = true;
            }

            // A configured `Categories` map replaces these built-in entries entirely; they are not
            // merged.
            if (Scopes.Categories == null)
            {
                Scopes.Categories = new KeyLengthSortedDecendingDictionary<bool>();
                Scopes.Categories.Add("microsoft", false);
                Scopes.Categories.Add("system", false);
            }

            // As with scopes, `Information` applies only when `Levels` is absent; a bound section
            // without `Default` gets `LogLevel.Trace`, the enum's zero value.
            if (Levels == null)
            {
                Levels = new LoggerSettingsLevels();
                Levels.Default = LogLevel.Information;
            }

            if (Levels.Categories == null)
            {
                Levels.Categories = new KeyLengthSortedDecendingDictionary<LogLevel>();
                Levels.Categories.Add("microsoft", LogLevel.Warning);
                Levels.Categories.Add("system", LogLevel.Warning);
            }

            return this;
        }
    }

    public class LoggerSettingsFormat
    {
        public LoggerSettingsOutputFormat OutputFormat  { get; set; }
        /// <summary>
        /// The only format flag that defaults to on; the other bools stay false unless configured.
        /// </summary>
        public bool LogTimeStamp { get; set; } = true;
        public bool LogCategory { get; set; }
        public bool FullCategory { get; set; }
        public bool LogEventId { get; set; }
        public bool LogThreadId { get; set; }
        public string InnerNewLine { get; set; }
        public string OuterNewLine { get; set; }
    }

    public class LoggerSettingsFile
    {
        public bool     Disabled    { get; set; }
        public string   Path        { get; set; }
        public bool     NewFileOnStart { get; set; }
        public LogFileRotate    Rotate  { get; set; }
        public LoggerSettingsFormat Format { get; set; }
    }

    public class LoggerSettingsConsole
    {
        public bool     Disabled    { get; set; }
        public LoggerSettingsFormat Format { get; set; }
    }

    public class LogFileRotate
    {
        public LogFileRotateInterval    Interval        { get; set; }
        public int?                     MaxFileSizeMB   { get; set; }
        public int?                     MaxTotalSizeMB  { get; set; }
        public int?                     MaxFileCount    { get; set; }
    }

    public class LoggerSettingsScopes
    {
        public bool Default { get; set; }
        public KeyLengthSortedDecendingDictionary<bool>   Categories  { get; set; }

        /// <summary>
        /// Keys are ordered longest first, so the first prefix match is the most specific. For
        /// example, with keys "microsoft.aspnetcore" and "microsoft", the category
        /// "Microsoft.AspNetCore.Hosting" matches the longer key. Matching ignores case.
        /// </summary>
        internal bool GetEnabled(string category)
        {
            bool? result = null;
            if (!string.IsNullOrEmpty(category) && Categories != null)
            {
                foreach (KeyValuePair<string, bool> match in Categories)
                {
                    if (category.StartsWith(match.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        result = match.Value;
                        break;
                    }
                }

                if (!result.HasValue)
                {
                    result = Default;
                }
            }
            // A null or empty category, or a null `Categories` map, leaves `result` unset, which
            // yields true rather than `Default`.
            return !result.HasValue || result.Value;
        }
    }

    public class LoggerSettingsLevels
    {
        public LogLevel Default         { get; set; }
        public KeyLengthSortedDecendingDictionary<LogLevel>   Categories    { get; set; }

        /// <summary>
        /// Same longest-prefix, case-insensitive lookup as `GetEnabled`. A null or empty category,
        /// or a null `Categories` map, returns `Information` regardless of `Default`.
        /// </summary>
        internal LogLevel GetMinLogLevel(string category)
        {
            LogLevel? result = null;
            if (!string.IsNullOrEmpty(category) && Categories != null)
            {
                foreach (KeyValuePair<string, LogLevel> match in Categories)
                {
                    if (category.StartsWith(match.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        result = match.Value;
                        break;
                    }
                }

                if (!result.HasValue)
                {
                    result = Default;
                }
            }
            return result.HasValue ? result.Value : LogLevel.Information;
        }
    }

    /// <summary>
    /// `SortedDictionary` ordered by key length descending, so enumeration yields the longest keys
    /// first, for the prefix lookups above.
    /// </summary>
    public class KeyLengthSortedDecendingDictionary<T>
        : SortedDictionary<string, T>
    {
        public KeyLengthSortedDecendingDictionary()
            : base(new StringLengthComparer())
        { }

        class StringLengthComparer : IComparer<string>
        {
            /// <summary>
            /// Null is treated as empty. Longer strings sort first: "microsoft" (9) comes before
            /// "system" (6). Equal lengths fall back to ordinal comparison, so distinct keys of the
            /// same length never compare as 0, which the dictionary would treat as a duplicate key.
            /// </summary>
            public int Compare(string x, string y)
            {
                if (x == null) x = String.Empty;
                if (y == null) y = String.Empty;

                int result = x.Length.CompareTo(y.Length);
                return (result != 0) ?
                        (-result) :
                        String.Compare(x, y, StringComparison.Ordinal);
            }
        }
    }
}
