/*
 * Caches three things read from project storage: chart templates keyed by project and chart Guid,
 * per-project chart configurations keyed by project Guid, and last-modified times keyed by storage
 * file path. On a miss, the loaders read the file through the server environment's storage and
 * deserialize its XML root. They then set the object's DataVersion from the file's modification
 * ticks, taken through the time cache, and store it with a one-day sliding validity. The Remove
 * methods evict entries so that the next get reloads from storage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.SCADA.Server.Data;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Caching;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;

namespace RALROVO.SCADA.Server.Caches
{
	/// <summary>
	/// Cache of server project data.
	/// </summary>
	internal class ProjectsDataCache
	{
		/// <summary>
		/// Default cache cleaning period
		/// </summary>
		private static readonly TimeSpan m_CacheCleaningPeriod_Global = TimeSpan.FromHours(1);
		/// <summary>
		/// Default item cache validity
		/// </summary>
		private static readonly TimeSpan m_CacheItemValidity_Global = TimeSpan.FromDays(1);
		/// <summary>
		/// Defualt cache sliding expiration
		/// </summary>
		private static readonly bool m_CacheSlidingExpiration_Global = true;

		/// <summary>
		/// Cache of chart templates.
		/// </summary>
		private SimpleCache<string, ChartTemplate> m_ChartTemplates = new SimpleCache<string, ChartTemplate>(m_CacheCleaningPeriod_Global);
		/// <summary>
		/// Cache of modified time of the individual charts.
		/// </summary>
		private SimpleCache<string, Tuple<bool, DateTime?>> m_DataIdLastModifiedTimeCache = new SimpleCache<string, Tuple<bool, DateTime?>>(m_CacheCleaningPeriod_Global);
		/// <summary>
		/// Cache of project charts configs.
		/// </summary>
		private SimpleCache<Guid, ProjectCharts> m_ProjectCharts = new SimpleCache<Guid, ProjectCharts>(m_CacheCleaningPeriod_Global);

		/// <summary>
		/// Template files are addressed by the chart Guid in XML text form with the "chart" kind.
		/// The same id serves both loading and the modified-time lookup.
		/// </summary>
		private ScadaDataId GetChartTemplateDataId(Guid projectId, Guid chartId)
		{
			var dataId = KernelData.CreateChartDataId(projectId, XmlConvert.ToString(chartId), "chart");
			return dataId;
		}

		public async Task<ChartTemplate> GetChartTemplateAsync(IServerEnvironment serverEnvironment, Guid projectId, Guid chartId)
		{
			// The key joins both Guids in 32-digit "N" form, giving a 64-character string of fixed
			// layout, so different pairs do not collide.
			string key = projectId.ToString("N") + chartId.ToString("N");
			ChartTemplate cache = m_ChartTemplates.GetItem(key);
			if (cache == null)
			{
				#region If the chart configuration is not found in the cache, load it from the file and store into the cache
				var dataId = GetChartTemplateDataId(projectId, chartId);
				var result = await serverEnvironment.Storage.LoadFileAsync(dataId);
				// A missing file is not an error: the method returns null and caches nothing, so
				// every later call tries storage again.
				if (result.Exists)
				{
					// A file that exists but has no data throws instead of returning null.
					if (!result.HasData)
						throw new ArgumentException(string.Format("Data from {0} are not correct.", dataId.GetFilePath()));

					// Deserialization failures are traced and swallowed, which leaves cache null;
					// the null branch below then logs it and nothing is stored.
					try
					{
						RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(result.File.FileStream);

						cache = serializer.ReadRoot<ChartTemplate>("http://dev.jalmedor.eu/scada/charts", "chartTemplate");
					}
					catch (Exception ex)
					{
						ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception in getting the chartTemplate = {0}. Error: {1}", chartId.ToString(), ex.ToString());
					}
					if (cache == null)
					{
						ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "ChartTemplate = {0} not found or error on deserialize", chartId.ToString());
					}
					else
					{
						var modifiedTime = await GetDataIdLastModifiedTimeAsync(serverEnvironment, dataId);
						if (modifiedTime.HasValue)
						{
							// The version is the tick count of the modified time, so any change to
							// the file's time changes the version; with no known time, DataVersion
							// keeps its deserialized value.
							cache.DataVersion = modifiedTime.Value.Ticks.ToString();
						}

						m_ChartTemplates.SetItem(key, cache, m_CacheItemValidity_Global, m_CacheSlidingExpiration_Global);
					}
				}
				#endregion
			}

			return cache;
		}

		public async Task<DateTime?> GetChartTemplateLastChangeAsync(IServerEnvironment serverEnvironment, Guid projectId, Guid chartId)
		{
			return await GetDataIdLastModifiedTimeAsync(serverEnvironment, GetChartTemplateDataId(projectId, chartId));
		}

		public void RemoveChartTemplateFromCache(Guid projectId, Guid chartId)
		{
			string key = projectId.ToString("N") + chartId.ToString("N");
			ChartTemplate cache = m_ChartTemplates.GetItem(key);
			if (cache != null)
			{
				m_ChartTemplates.RemoveItem(key);
			}
		}

		public async Task<DateTime?> GetDataIdLastModifiedTimeAsync(IServerEnvironment serverEnvironment, ScadaDataId dataId)
		{
			DateTime? result;
			var dataPath = dataId.GetFilePath();

			// Both a known time and a null time are cached, wrapped in a Tuple, so a null result
			// still counts as a hit and is not reloaded until it expires or is removed.
			var cacheValue = m_DataIdLastModifiedTimeCache.GetItem(dataPath);
			if (cacheValue == null)
			{
				result = await serverEnvironment.Storage.LoadFileLastChangeAsync(dataId);
				m_DataIdLastModifiedTimeCache.SetItem(dataPath, new Tuple<bool, DateTime?>(true, result), m_CacheItemValidity_Global, m_CacheSlidingExpiration_Global);
			}
			else
			{
				result = cacheValue.Item2;
			}
			return result;
		}

		/// <summary>
		/// Evicts the cached time so the next lookup asks storage again; templates already cached
		/// keep their old DataVersion.
		/// </summary>
		public void RemoveDataIdLastModifiedTimeFromCache(ScadaDataId dataId)
		{
			m_DataIdLastModifiedTimeCache.RemoveItem(dataId.GetFilePath());
		}

		private ScadaDataId GetProjectChartsDataId(Guid projectId)
		{
			// The project-wide chart configuration lives under the fixed name "charts" with the
			// "config" kind.
			var dataId = KernelData.CreateChartDataId(projectId, "charts", "config");
			return dataId;
		}

		public async Task<ProjectCharts> GetProjectChartsAsync(IServerEnvironment serverEnvironment, Guid projectId)
		{
			ProjectCharts cache = m_ProjectCharts.GetItem(projectId);
			if (cache == null)
			{
				#region If the chart configuration is not found in the cache, load it from the file and store into the cache
				var dataId = GetProjectChartsDataId(projectId);
				var result = await serverEnvironment.Storage.LoadFileAsync(dataId);
				if (result.Exists)
				{
					if (!result.HasData)
						throw new ArgumentException("Data from charts.config are not correct.");
					
					try
					{
						// The serializer needs to be able to resolve existing DataPoint properties.
						Func<string> getCurrentDomain = serverEnvironment.CreateProjectGetter(projectId, (Project p) => p.Domain);

						// The domain getter created just above reaches the serializer through
						// these parameters.
						var parameters = new SerializationParameters();
						parameters.SetData("PO-ImplDom", getCurrentDomain);

						RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(result.File.FileStream, parameters);

						cache = serializer.ReadRoot<ProjectCharts>("http://dev.jalmedor.eu/scada/charts", "chartConfig");

						if (cache != null)
						{
							// The loaded configuration is tied to its project id before it is
							// cached.
							cache.SetProject(projectId);
						}
					}
					catch (Exception ex)
					{
						ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception in getting the charts.config for project = {0}. Error: {1}", projectId.ToString(), ex.ToString());
					}
					if (cache == null)
					{
						ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "charts.config for project = {0} not found or error on deserialize", projectId.ToString());
					}
					else
					{
						var modifiedTime = await GetDataIdLastModifiedTimeAsync(serverEnvironment, dataId);
						if (modifiedTime.HasValue)
						{
							cache.DataVersion = modifiedTime.Value.Ticks.ToString();
						}

						m_ProjectCharts.SetItem(projectId, cache, m_CacheItemValidity_Global, m_CacheSlidingExpiration_Global);
					}
				}
				#endregion
			}

			return cache;
		}

		public async Task<DateTime?> GetProjectChartsLastChangeAsync(IServerEnvironment serverEnvironment, Guid projectId)
		{
			return await GetDataIdLastModifiedTimeAsync(serverEnvironment, GetProjectChartsDataId(projectId));
		}

		/// <summary>
		/// With removeCachedChildren, every chart listed in the cached configuration also has its
		/// template evicted. If the configuration itself is not cached, nothing is removed,
		/// templates included.
		/// </summary>
		public void RemoveProjectChartsFromCache(Guid projectId, bool removeCachedChildren)
		{
			ProjectCharts cache = m_ProjectCharts.GetItem(projectId);
			if (cache != null)
			{
				if (removeCachedChildren)
				{
					foreach (var c in cache.Charts)
					{
						RemoveChartTemplateFromCache(projectId, c.Id);
					}
				}
				m_ProjectCharts.RemoveItem(projectId);
			}
		}
	}
}
