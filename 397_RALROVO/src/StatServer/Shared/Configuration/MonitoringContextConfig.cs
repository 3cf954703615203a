/*
 * Reads the "contexts" subsection of a monitoring configuration section and exposes its entries as
 * ContextData. MonitoringContexts binds each child of contexts:item to a MonitoringContext.
 * MonitoringContextConfig copies the non-null entries into a new ContextData array on every read
 * of GetContextConfigAllValues.
 */
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.StatServer.Shared.Configuration
{
    public class MonitoringContextConfig
    {
        private MonitoringContexts Contexts { get; set; }

        public MonitoringContextConfig(IConfigurationSection monitoringConfigurationSection) {
            // GetSection returns an empty section rather than null for a missing key, so a missing
            // "contexts" leaves Items as an empty array.
            Contexts = new MonitoringContexts(monitoringConfigurationSection.GetSection("contexts"));
        }


        public ContextData[] GetContextConfigAllValues {
            get 
            {
                // Both an unset and an empty Items give null, not an empty array, so callers must
                // handle null.
                if (Contexts?.Items != null && Contexts.Items.Length > 0) {
                    List<ContextData> list = new List<ContextData>();
                    foreach(var idx in Contexts.Items) {
                        if (idx != null) {
                            list.Add(
                                new ContextData(idx.Key, idx.Value, idx.IsKey)
                            );
                        }
                    }
                    return list.ToArray();
                }
                return null;
            }
        }
    }

    public class MonitoringContexts
    {
        public MonitoringContext[] Items { get; set; }

        public MonitoringContexts(IConfigurationSection monitoringContextsConfigurationSection) {
            if (monitoringContextsConfigurationSection != null) {
                // Each child of contexts:item becomes one entry, in order; for example, a JSON
                // array gives children contexts:item:0, contexts:item:1 and so on.
                var items = monitoringContextsConfigurationSection.GetSection("item")?.GetChildren();
                if (items != null) {
                    Items = items.Select(x => 
                    {
                        MonitoringContext idx = new MonitoringContext();
                        // Bind sets Key, Value and IsKey from child keys with the same names; a
                        // property with no matching key keeps its default.
                        x.Bind(idx);
                        return idx;
                    }).ToArray();
                }
            }
        }
    }
}
