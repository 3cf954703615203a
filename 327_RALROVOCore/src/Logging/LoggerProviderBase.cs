/*
 * Abstract base for logging providers. It keeps a configuration section and loads `LoggerSettings`
 * from it lazily, on the first `CreateLogger` call. After every load it re-registers a reload
 * callback, so the settings follow later configuration changes. It also maps category names to
 * integer ids through `LoggerCategories`. Those ids are what subclasses receive in their
 * logger-creation, level, scope and line-formatting methods.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace RALROVO.Core.Logging
{
    public abstract class LoggerProviderBase : ILoggerProvider, IDisposable, ILoggerProviderInfo
    {
        protected IConfigurationSection m_Config;
        protected LoggerSettings        m_Settings;
        /// <summary>
        /// Guards `m_Settings` and the swap of the reload token and registration; shared by
        /// `CreateLogger` and the reload callback, which may run on another thread.
        /// </summary>
        protected object                m_SettingsLock;
        protected IChangeToken          m_ConfigChangeToken;
        protected LoggerCategories      m_Categories;
        protected IDisposable           m_RegisteredChangeToken;

        protected abstract ILogger CreateLoggerImplementation(int categoryId);
        public abstract bool IsLevelEnabled(int categoryId, LogLevel logLevel);
        public abstract bool IsScopeEnabled(int categoryId);
        public abstract string BuildLogLine(int categoryId, LogLevel logLevel, EventId eventId, string message, Exception exception, IEnumerable<KeyValuePair<string, string>> properties);

        public LoggerProviderBase(
            IConfigurationSection loggingConfigSection,
            int                   categoryNameReservedLength)
        {
            m_Config = loggingConfigSection;
            m_SettingsLock = new object();
            m_Categories = new LoggerCategories(categoryNameReservedLength);
        }

        protected virtual void LoadConfig(object state = null)
        {
            lock (m_SettingsLock)
            {
                // `Load` never returns null: it falls back to an empty instance filled with
                // defaults, even when `m_Config` is null.
                m_Settings = LoggerSettings.Load(m_Config);
                if (m_Config != null)
                {
                    // A configuration reload token fires only once, so after each load a fresh
                    // token is taken and the callback is registered on it again. Without this,
                    // only the first configuration change would be picked up.
                    m_ConfigChangeToken = m_Config.GetReloadToken();
                    // Disposing the previous registration first keeps at most one live callback
                    // registration per provider.
                    m_RegisteredChangeToken?.Dispose();
                    m_RegisteredChangeToken = m_ConfigChangeToken.RegisterChangeCallback(LoadConfig, 1);
                }
                // Runs inside the lock, so overrides see a consistent `m_Settings` and are not
                // interleaved with another reload.
                OnConfigChange(m_Settings);
            }
        }

        /// <summary>
        /// Called after every (re)load of the settings.
        /// </summary>
        protected virtual void OnConfigChange(LoggerSettings loggerSettings)
        {
        }

        public ILogger CreateLogger(string category)
        {
            lock (m_SettingsLock)
            {
                if (m_Settings == null)
                {
                    // C# `lock` is reentrant, so `LoadConfig` can take `m_SettingsLock` again
                    // while this thread already holds it; the argument is only the unused callback
                    // state.
                    LoadConfig(0);
                }
            }
            // Repeated requests for the same category name get the same id, so loggers created for
            // one category share their settings lookups.
            return CreateLoggerImplementation(m_Categories.GetOrAdd(category));
        }

        /// <summary>
        /// Only the change-callback registration is released here; subclasses that own outputs
        /// extend this.
        /// </summary>
        public virtual void Dispose()
        {
            m_RegisteredChangeToken?.Dispose();
        }
    }
}
