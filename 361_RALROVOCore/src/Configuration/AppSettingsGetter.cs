/*
 * Reads typed values from the appSettings section of the application configuration. If a key is
 * missing or cannot be parsed, the caller's default is used, and numeric and TimeSpan values are
 * then clamped into a given range. Every read passes through GetString or one of the ResolveValue
 * overloads. Each of these first calls RefreshAppSettingsKeysWhenNeeded and then reads under the
 * shared reader lock. When RefreshAppSettingsDuringRun is set, the refresh step runs at most once
 * per ten-second interval. It compares the config file's last write time and reloads the section
 * under the writer lock. LogAction, if set, receives refresh notices and errors.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.Configuration
{
    /// <summary>
    /// Kvuli tomu ze nekde si cteme appsettings na vic mistech, casto i opakovane tak zde
    /// vytvorim funkci, ktery reseni nejak zjednodusi.
    /// </summary>
    public static class AppSettingsGetter
    {
        /// <summary>
        /// Kontrolni interval pro kontrolu konfiguracniho souboru.
        /// </summary>
        private static TimeSpan CheckConfigInterval = new TimeSpan(0, 0, 10);

        /// <summary>
        /// Kdy jsme naposled kontrolvali konfiguracni soubor.
        /// </summary>
        private static DateTime? m_LastCheckConfigFile = null;

        /// <summary>
        /// Kdy byl konfiguracni soubor modifikovan.
        /// </summary>
        private static DateTime? m_LastWriteTimeOnConfigFile = null;

        /// <summary>
        /// Zde muze aplikace definovat metodu, kterou nam budou kontrolni akce reportovat.
        /// </summary>
        public static Action<TraceEventType, string> LogAction = null;

        /// <summary>
        /// Obecny lock pro operace.
        /// </summary>
        private static ReaderWriterLockSlim m_LockRefresh = new ReaderWriterLockSlim();

        /// <summary>
        /// Pokud je true, tak i v prubehu behu se kontroluje, zda se nezmenil obsah app settings 
        /// a pripadne se nacita znovu.
        /// </summary>
        public static bool RefreshAppSettingsDuringRun = false;

        static AppSettingsGetter()
        {

        }

        /// <summary>
        /// Only a missing key gives defaultValue; any present value other than "true" in any
        /// casing, such as "1" or "yes", gives false.
        /// </summary>
        public static bool GetBool(string appSettingsKey, bool defaultValue)
        {
            string s = GetString(appSettingsKey, null);
            if (s != null)
                return string.Equals(s, "true", StringComparison.InvariantCultureIgnoreCase);
            return defaultValue;
        }

        public static T GetEnum<T>(string appSettingsKey, T defaultValue, bool ignoreCase)
        {
            string s = GetString(appSettingsKey, null);
            if (s != null)
            {
                try
                {
                    // Bad names, and any T that is not an enum, make Enum.Parse throw; the empty
                    // catch turns that into defaultValue. Numeric strings such as "3" are
                    // accepted.
                    return (T)Enum.Parse(typeof(T), s, ignoreCase);
                }
                catch
                {
                }
            }
            return defaultValue;
        }

        public static int GetInt32(string appSettingsKey, int defaultValue, int min, int max)
        {
            int v;
            string s = GetString(appSettingsKey, null);
            if (s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                defaultValue = v;
            // Clamping applies to the default too. Example: with min 1 and max 100, "250" gives
            // 100, and an unparsable value with default 0 gives 1. If min exceeds max, max wins
            // because it is checked last.
            if (defaultValue < min)
                defaultValue = min;
            if (defaultValue > max)
                defaultValue = max;
            return defaultValue;
        }

        public static long GetInt64(string appSettingsKey, long defaultValue, long min, long max)
        {
            long v;
            string s = GetString(appSettingsKey, null);
            // Same parse and clamp rules as GetInt32, with 64-bit range.
            if (s != null && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                defaultValue = v;
            if (defaultValue < min)
                defaultValue = min;
            if (defaultValue > max)
                defaultValue = max;
            return defaultValue;
        }

        public static double GetDouble(string appSettingsKey, double defaultValue, double min, double max)
        {
            double v;
            string s = GetString(appSettingsKey, null);
            // The invariant culture makes "1.5" parse while "1,5" fails. A parsed NaN passes
            // through unclamped, because every comparison with NaN is false.
            if (s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                defaultValue = v;
            if (defaultValue < min)
                defaultValue = min;
            if (defaultValue > max)
                defaultValue = max;
            return defaultValue;
        }

        public static string GetString(string appSettingsKey, string defaultValue)
        {
            // The refresh runs before the read lock is taken. The refresh may take the write lock,
            // and this ReaderWriterLockSlim would throw if a thread holding a read lock asked for
            // it.
            RefreshAppSettingsKeysWhenNeeded();

            m_LockRefresh.EnterReadLock();
            try
            {
                string v = System.Configuration.ConfigurationManager.AppSettings[appSettingsKey];
                // An empty string is a present value and replaces the default; only a missing key
                // keeps it.
                if (v != null)
                    defaultValue = v;
            }
            finally
            {
                m_LockRefresh.ExitReadLock();
            }
            return defaultValue;
        }

        public static TimeSpan GetTimeSpan(string appSettingsKey, TimeSpan defaultValue, TimeSpan min, TimeSpan max)
        {
            TimeSpan v = defaultValue;
            string s = GetString(appSettingsKey, null);
            // v starts as the default for a missing key. A failed TryParse sets v to
            // TimeSpan.Zero, so the default is restored explicitly; for example, "00:05:00" parses
            // as five minutes.
            if (s != null && !TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out v))
                v = defaultValue;
            if (v < min)
                v = min;
            if (v > max)
                v = max;
            return v;
        }

        public static T ResolveValue<T>(Nullable<T> setVal, T defVal, string appsetKey)
            where T : struct
        {
            RefreshAppSettingsKeysWhenNeeded();

            Nullable<T> localVal = setVal;
            m_LockRefresh.EnterReadLock();
            try
            {
                // An explicit setVal always wins and the config is not consulted; only a null
                // setVal falls back to the key, and then to defVal.
                if (!setVal.HasValue)
                {
                    string appsetVal = ConfigurationManager.AppSettings[appsetKey];
                    if (appsetVal != null)
                    {
                        T parsedVal;
                        // defVal is handed to the converter as its fallback, so a present but
                        // unconvertible value is left to Converters.ConvertFromString to resolve.
                        Converters.ConvertFromString<T>(appsetVal, out parsedVal, defVal, true);
                        localVal = parsedVal;
                    }
                    else
                        localVal = defVal;
                }
            }
            finally { m_LockRefresh.ExitReadLock(); }

            return localVal.Value;
        }

        public static T ResolveValue<T>(T setVal, T defVal, string appsetKey)
            where T : class
        {
            RefreshAppSettingsKeysWhenNeeded();

            T localVal = setVal;
            m_LockRefresh.EnterReadLock();
            try
            {
                // Reference-type variant: a null setVal selects the config value or defVal, and a
                // non-null setVal is returned unchanged.
                if (setVal == null)
                {
                    string appsetVal = ConfigurationManager.AppSettings[appsetKey];
                    if (appsetVal != null)
                    {
                        T parsedVal;
                        Converters.ConvertFromString<T>(appsetVal, out parsedVal, defVal, true);
                        localVal = parsedVal;
                    }
                    else
                        localVal = defVal;
                }
            }
            finally { m_LockRefresh.ExitReadLock(); }

            return localVal;
        }

        
        public static T ResolveValue<T>(T setVal, T defVal, string appsetKey, Converter<string, T> conv)
            where T : class
        {
            RefreshAppSettingsKeysWhenNeeded();

            T localVal = setVal;
            m_LockRefresh.EnterReadLock();
            try
            {
                if (setVal == null)
                {
                    string appsetVal = ConfigurationManager.AppSettings[appsetKey];
                    // conv runs only when the key is present and while the read lock is held. If
                    // it throws, the finally releases the lock and the exception reaches the
                    // caller.
                    if (appsetVal != null)
                        localVal = conv.Invoke(appsetVal);
                    else
                        localVal = defVal;
                }
            }
            finally { m_LockRefresh.ExitReadLock(); }

            return localVal;
        }

        /// <summary>
        /// Zde zabezpecujeme zda je cas refreshnout app settings podle toho jak jsou nastaveny settings
        /// a pokud ano pak se taky postarame o refresh.
        /// </summary>
        private static void RefreshAppSettingsKeysWhenNeeded()
        {
            // With the flag off, no timestamps are recorded, so turning it on later starts from
            // the baseline branch below.
            if (!RefreshAppSettingsDuringRun)
            {   // vracime a hotovo
                return;
            }

            // kontroluje se zmena, takze potrebujeme local lock
            bool needsLock = false;
            try
            {
                // Three states: both timestamps known means a normal periodic check; only the
                // check time known means an unconditional reload; neither known means record a
                // baseline.
                if (m_LastCheckConfigFile.HasValue && m_LastWriteTimeOnConfigFile.HasValue)
                {   // stanovena posledni kontrola i posledni modifikace
                    // The interval test runs before the write lock is taken, so readers pay for
                    // the lock only about once every ten seconds.
                    if ((DateTime.UtcNow - m_LastCheckConfigFile.Value) > CheckConfigInterval)
                    {
                        m_LockRefresh.EnterWriteLock();
                        needsLock = true;
                        // The check time is updated before the file is queried, so a failing query
                        // is retried only after the next interval.
                        m_LastCheckConfigFile = DateTime.UtcNow;
                        DateTime newLastWTime = System.IO.File.GetLastWriteTime(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                        if (m_LastWriteTimeOnConfigFile.Value != newLastWTime)
                        {   // pokud se zmenil config soubor, pak je treba refresh sekce, ale je to akce se kterou se pocita, takze zadny drama.
                            // RefreshSection discards the cached section, so the next AppSettings
                            // read under the read lock loads the file again.
                            ConfigurationManager.RefreshSection("appSettings");
                            m_LastWriteTimeOnConfigFile = newLastWTime;
                            LogAction?.Invoke(TraceEventType.Information, "AppSetting refreshed");
                        }
                    }
                }
                else if (m_LastCheckConfigFile.HasValue)
                {
                    // jen posledni kontrola znama
                    if ((DateTime.UtcNow - m_LastCheckConfigFile.Value) > CheckConfigInterval)
                    {
                        // This branch is reached when an earlier pass recorded the check time but
                        // failed to read the write time; it reloads without comparing, then
                        // records the time.
                        m_LockRefresh.EnterWriteLock();
                        needsLock = true;
                        m_LastCheckConfigFile = DateTime.UtcNow;
                        ConfigurationManager.RefreshSection("appSettings");
                        m_LastWriteTimeOnConfigFile = System.IO.File.GetLastWriteTime(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                    }
                }
                else
                {
                    // The first pass only records the baseline and does not reload, because the
                    // section has just been read from the file anyway.
                    m_LockRefresh.EnterWriteLock();
                    needsLock = true;
                    m_LastCheckConfigFile = DateTime.UtcNow;
                    m_LastWriteTimeOnConfigFile = System.IO.File.GetLastWriteTime(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller's read continues with whatever
                // values are cached.
                LogAction?.Invoke(TraceEventType.Error, "AppSetting refresh error: " + ex.Message);
            }
            finally
            {
                // needsLock is set only after EnterWriteLock returns, so the write lock is
                // released only when this thread actually holds it.
                if (needsLock)
                {
                    m_LockRefresh.ExitWriteLock();
                }
            }
        }

    }
}
