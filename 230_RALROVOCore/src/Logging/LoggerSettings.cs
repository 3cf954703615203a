/*
 * Holds logging settings bound from a configuration section, with defaults for any section left
 * out. Providers read Console, Levels and Scopes under their settings lock. Levels and Scopes
 * resolve a category name to a minimum level or a scope switch by its longest matching prefix.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Logging
{
    public class LoggerSettings
    {
        public LoggerSettingsFile File { get; set; }
        public LoggerSettingsConsole Console { get; set; }
        public LoggerSettingsLevels Levels { get; set; }
        public LoggerSettingsScopes Scopes { get; set; }

        internal static LoggerSettings Load(IConfigurationSection config)
        {
            // A missing section, or one that binds to nothing, yields empty settings that
            // FillDefaults completes.
            LoggerSettings result = (config == null) ? null : config.Get<LoggerSettings>();
            if (result == null) { result = new LoggerSettings(); }
            return result.FillDefaults();
        }

        public LoggerSettings FillDefaults()
        {
            // Nested Rotate and Format objects are created only together with a missing File or
            // Console section; a section that is present but lacks Format keeps it null.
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

            if (Scopes == null)
            {
                Scopes = new LoggerSettingsScopes();
                Scopes.Default = true;
            }

            // Default prefixes turn scopes off for categories starting with microsoft or system,
            // matched case-insensitively.
            if (Scopes.Categories == null)
            {
                Scopes.Categories = new KeyLengthSortedDecendingDictionary<bool>();
                Scopes.Categories.Add("microsoft", false);
                Scopes.Categories.Add("system", false);
            }

            if (Levels == null)
            {
                Levels = new LoggerSettingsLevels();
                Levels.Default = LogLevel.Information;
            }

            // Categories are filled even when a Levels section is configured without them, so such
            // categories then log Warning and above.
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
        public bool LogCategory { get; set; }
        /// <summary>
        /// Format flags not set in configuration are false, so the header then shows only time and
        /// level.
        /// </summary>
        public bool FullCategory {get; set; } = false;
        public bool LogEventId { get; set; }
        public bool LogThreadId { get; set; } = false;
    }

    public class LoggerSettingsFile
    {
        public bool Disabled { get; set; } = false;
        public string Path { get; set; }
        public bool NewFileOnStart { get; set; } = false;
        public LogFileRotate Rotate { get; set; } = null;
        public LoggerSettingsFormat Format { get; set; } = null;
    }

    public class LoggerSettingsConsole
    {
        public bool Disabled { get; set; } = false;
        public LoggerSettingsFormat Format { get; set; } = null;
    }

    public class LogFileRotate
    {
        public LogFileRotateInterval Interval { get; set; } = default(LogFileRotateInterval);
        public int? MaxFileSizeMB { get; set; } = null;
        public int? MaxTotalSizeMB { get; set; } = null;
        public int? MaxFileCount { get; set; } = null;
    }

    public class LoggerSettingsScopes
    {
        public bool Default { get; set; }
        public KeyLengthSortedDecendingDictionary<bool> Categories { get; set; }

        /// <summary>
        /// A null or empty category returns true without consulting Default; otherwise the longest
        /// matching prefix wins, then Default.
        /// </summary>
        internal bool GetEnabled(string category)
        {
            bool? result = null;
            if (!string.IsNullOrEmpty(category) && Categories != null)
            {
                foreach (var pair in Categories)
                {
                    if (category.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        result = pair.Value;
                        break;
                    }
                }

                if (result == null) { result = Default; }
            }

            return result ?? true;
        }
    }

    public class LoggerSettingsLevels
    {
        public LogLevel Default { get; set; }
        public KeyLengthSortedDecendingDictionary<LogLevel> Categories { get; set; }

        /// <summary>
        /// E.g. "Microsoft.AspNetCore.Hosting" matches the "microsoft" prefix and gets Warning. A
        /// null or empty category returns Information regardless of Default.
        /// </summary>
        internal LogLevel GetMinLogLevel(string category)
        {
            LogLevel? result = null;
            if (!string.IsNullOrEmpty(category) && Categories != null)
            {
                foreach (var pair in Categories)
                {
                    if (category.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        result = pair.Value;
                        break;
                    }
                }

                if (result == null) { result = Default; }
            }

            return result ?? LogLevel.Information;
        }
    }

    /// <summary>
    /// Orders keys longest first, and keys of equal length ordinally, so a first-match prefix scan
    /// picks the most specific prefix: "microsoft.aspnetcore" is tried before "microsoft".
    /// </summary>
    public class KeyLengthSortedDecendingDictionary<T> : SortedDictionary<string, T>
    {
        class StringLengthComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                if (x == null) { x = string.Empty; }
                if (y == null) { y = string.Empty; }

                int result = x.Length.CompareTo(y.Length);

                if (result != 0) { result = -result; }
                else { result = String.Compare(x, y, StringComparison.Ordinal); }

                return result;
            }
        }

        public KeyLengthSortedDecendingDictionary() : base(new StringLengthComparer()) { }
    }
}
