/*
 * Reads the "contexts" subsection of a monitoring configuration section and exposes its items as
 * ContextData values.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using System.Linq;

namespace RALROVO.StatServer.Shared.Configuration
{
	public class MonitoringContextConfig
	{
		private MonitoringContexts Contexts { get; set; }
		public MonitoringContextConfig(IConfigurationSection monitoringConfigurationSection)
		{
			Contexts = new MonitoringContexts(monitoringConfigurationSection.GetSection("contexts"));
		}
		
		public ContextData[] GetContextConfigAllValues
		{
			get
			{
				var values = new List<ContextData>();
				// Returns null rather than an empty array when there are no items; null entries
				// are skipped, so the result can be shorter than Items.
				if (Contexts?.Items?.Length > 0)
				{
					foreach (var item in Contexts.Items)
						if (item != null)
							values.Add(new ContextData(item.Key, item.Value, item.IsKey));

					return values.ToArray();
				}
				return null;
			}
		}
	}
}
