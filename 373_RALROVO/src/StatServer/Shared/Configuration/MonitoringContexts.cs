/*
 * Binds each child of the "item" subsection of a contexts configuration section to a
 * MonitoringContext that holds Key, Value and IsKey.
 */
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace RALROVO.StatServer.Shared.Configuration
{
	public class MonitoringContexts
	{
		public MonitoringContext[] Items { get; set; }

		public MonitoringContexts(IConfigurationSection monitoringContextsConfigurationSection)
		{
			// With a null section Items stays null, which MonitoringContextConfig reports as no
			// values.
			if (monitoringContextsConfigurationSection != null)
			{
				var children = monitoringContextsConfigurationSection.GetSection("item")?.GetChildren();
				if (children != null)
					Items = children.Select(x =>
						{
							var m = new MonitoringContext();
							x.Bind(m);
							return m;
						}).ToArray();
			}
		}
	}

	public class MonitoringContext
	{
		public string Key { get; set; }
		public string Value { get; set; }
		public bool IsKey { get; set; }
	}
}
