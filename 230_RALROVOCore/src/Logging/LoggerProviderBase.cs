/*
 * Base for logger providers. It owns the category registry, the settings and the lock guarding
 * them, loads settings lazily on the first CreateLogger, and reloads them whenever the
 * configuration section signals a change.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System;
using System.Text;

namespace RALROVO.Core.Logging
{
    public abstract class LoggerProviderBase : ILoggerProvider, IDisposable, ILoggerProviderInfo
    {
        protected IConfigurationSection m_Config;
        protected LoggerSettings m_Settings;
        protected object m_SettingsLock;
        protected IChangeToken m_ConfigChangeToken;
        protected LoggerCategories m_Categories;
        protected IDisposable m_RegisteredChangeToken;

        protected abstract ILogger CreateLoggerImplementation(int categoryId);

        public abstract bool IsLevelEnabled(int categoryId, LogLevel logLevel);
        public abstract bool IsScopeEnabled(int categoryId);
        public abstract StringBuilder BuildLogLineHeader(int categoryId, LogLevel logLevel, EventId eventId);


        public LoggerProviderBase(IConfigurationSection loggingConfigSection, int categoryNameReservedLength)
        {
            m_Config = loggingConfigSection;
            m_SettingsLock = new object();
            m_Categories = new LoggerCategories(categoryNameReservedLength);
        }

        protected virtual void LoadConfig(object state = null)
        {
            lock (m_SettingsLock)
            {
                m_Settings = LoggerSettings.Load(m_Config);
                if (m_Config != null)
                {
                    m_ConfigChangeToken = m_Config.GetReloadToken();
                    m_RegisteredChangeToken?.Dispose();
                    // Each reload re-registers on the new reload token, since a configuration
                    // reload token fires only once; the previous registration is disposed first.
                    m_RegisteredChangeToken = m_ConfigChangeToken.RegisterChangeCallback(LoadConfig, 1);
                }
            }
        }

        public ILogger CreateLogger(string category)
        {
            // LoadConfig re-enters this lock on the same thread, which Monitor allows.
            lock (m_SettingsLock) { if (m_Settings == null) { LoadConfig(0); } }
            // Registering the same category again returns its existing id.
            return CreateLoggerImplementation(m_Categories.GetOrAdd(category));
        }

        public virtual void Dispose()
        {
            // Stops further reloads by removing the change callback.
            m_RegisteredChangeToken?.Dispose();
        }
    }
}
