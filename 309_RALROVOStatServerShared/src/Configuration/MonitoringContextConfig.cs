/*
 * Reads the optional "monitoringContextConfig" section of the application configuration once per
 * process into a static field, and turns its context entries into ContextData values.
 * GetConfiguration supplies a fresh empty section when none is configured.
 * GetContextConfigAllValues walks that static section's Contexts collection and copies each
 * entry's Key, Value and IsKey.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace RALROVO.StatServer.Shared.Configuration
{
    /// <summary>
    ///  Monitoring Context configuration.
    /// </summary>
    public class MonitoringContextConfig : ConfigurationSection
    {
        /// <summary>
        /// Section Configuration
        /// </summary>
        private static MonitoringContextConfig m_MonitoringContext = ConfigurationManager.GetSection("monitoringContextConfig") as MonitoringContextConfig;

        /// <summary>
        /// Get Configuration
        /// </summary>
        public static MonitoringContextConfig GetConfiguration
        {
            get
            {
                if (m_MonitoringContext == null)
                    return new MonitoringContextConfig();

                return m_MonitoringContext;
            }
        }

        /// <summary>
        /// Contexts
        /// </summary>
        [ConfigurationProperty("contexts")]
        public MonitoringContexts Contexts { get { return this["contexts"] as MonitoringContexts; } }

        /// <summary>
        /// Reads from the static section through GetConfiguration, not from this instance, so every
        /// instance returns the same data. Returns null, not an empty array, when there are no
        /// contexts; entries that are not MonitoringContext are skipped.
        /// </summary>
        public ContextData[] GetContextConfigAllValues
        {
            get
            {
                if (GetConfiguration.Contexts != null && GetConfiguration.Contexts.Count > 0)
                {
                    var data = new List<ContextData>();

                    foreach (Object sec in GetConfiguration.Contexts)
                    {
                        var ctxSetting = sec as MonitoringContext;
                        if (ctxSetting != null)
                        {
                            data.Add(new ContextData(ctxSetting.Key, ctxSetting.Value, ctxSetting.IsKey));                            
                        }
                    }

                    return data.ToArray();
                }
                return null;
            }
        }
    }
}
