/*
 * Tells a client which of its cached items have changed on the server. It compares the versions
 * the client sends against the project list, each project's last change, chart metadata, chart
 * templates, and answers from modules. Request items are removed from a working list as each kind
 * is matched, so later stages only see what earlier ones left. Every answer passes through one
 * counter that skips the first offset answers and stops once the page is full. The project list
 * and rights are read under the kernel project-data read lock, while the chart lookups run after
 * that lock is released.
 */
using RALROVO.Core.Access.Control;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core.Licensing;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Json;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
namespace RALROVO.SCADA.Server.Data
{
	public partial class KernelData
	{

		
		/// <summary>
		/// The paging offset comes from Segmentation.HistoryState and the page size from
		/// Limits.Count, which defaults to 1000 and is capped there; with offset 5 and count 3, the
		/// sixth to eighth answers in processing order are returned.
		/// </summary>
		public async Task<RALROVO.Core2.Rest.RemoteData.ResponseV3<global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3>> GetDataVersionOfProjectsForRightAsync(global::RALROVO.Core2.Rest.RemoteData.RequestV3<global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3> request, global::RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState principalState)
		{
			RALROVO.Core2.Rest.RemoteData.ResponseV3<global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3> result;
			// In a checked context, integer overflow in the arithmetic below, such as the module
			// limit, throws OverflowException instead of wrapping.
			checked
			{
				if (request.Request == null)
				{
					throw new ArgumentOutOfRangeException("request data is emty");
				}
				int offset = 0;
				// A missing or blank HistoryState means offset 0; any text that is not an integer
				// is rejected.
				if (!string.IsNullOrWhiteSpace(request.Segmentation?.HistoryState) && !int.TryParse(request.Segmentation.HistoryState, out offset))
				{
					throw new ArgumentOutOfRangeException("offset bad value");
				}
				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset out of range");
				}
				int count = request.DataSpecification?.Limits?.Count ?? 1000;
				if (count <= 0)
				{
					throw new ArgumentOutOfRangeException("count out of range");
				}
				// A requested count of 5000 becomes 1000.
				count = Math.Min(count, 1000);
				_ = offset;
				int currentOffset = 0;
				result = new RALROVO.Core2.Rest.RemoteData.ResponseV3<global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3>();
				result.Data = new RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3();
				List<global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item> requestItems = request.Request.ItemList.ToList();
				// Each answer is counted here and kept only once more than offset answers have
				// been seen; it returns false when the page is full so callers stop. With offset 2
				// and count 2, the third and fourth answers are kept and the fourth returns false.
				Func<RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3Item, bool> processChangeToResult = (RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3Item versionData) =>
				{
					if (++currentOffset > offset)
					{
						result.Data.ItemList.Add(versionData);
					}
					return result.Data.ItemList.Count < count;
				};
				// Applies the same counter to a batch: a null batch adds nothing and lets
				// processing go on, and the first full page stops the rest of the batch.
				Func<IEnumerable<RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3Item>, bool> processChangesToResult = (IEnumerable<RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3Item> serviceItems) =>
				{
					if (serviceItems == null)
					{
						return true;
					}
					foreach (global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3Item serviceItem in serviceItems)
					{
						if (!processChangeToResult(serviceItem))
						{
							return false;
						}
					}
					return true;
				};
				List<global::RALROVO.SCADA.Shared.Data.Project> projectsForRight = new List<global::RALROVO.SCADA.Shared.Data.Project>(10);
				// Project ids come only from projectData items; such an item without a ProjectId
				// throws when .Value is read.
				global::System.Guid[] projectsIds = requestItems.Where((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ItemType == global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoServerItemTypes.projectData.ToString()).Select((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ProjectId.Value).Distinct().ToArray();
				// When no projectData ids are requested, no rights table is built and the project
				// list stays empty, so only projects items get an answer.
				bool projectsRequest_WithoutList_Added_FromRequest = projectsIds.Length == 0;
				long? projectsDataVersion = null;
				this.m_KernelProjectDataLock.EnterReadLock();
				try
				{
					long parsedVersion;
					// The project list's data version is its time stamp in ticks, as the items carry it.
					projectsDataVersion = long.TryParse(this.m_Projects_ReqKernelProjectDataLock.DataVersion, out parsedVersion) ? parsedVersion : (long?)null;
					if (!projectsRequest_WithoutList_Added_FromRequest)
					{
						// The rights table is built under the read lock with callbacks that
						// resolve active projects and load project charts synchronously.
						GenericEffectiveRightsTable rights = this.m_ProjectRights_ReqKernelProjectDataLock.GetRightsTable_ReqKernelProjectDataLock(principalState, this.m_Projects_ReqKernelProjectDataLock, (Guid id) => this.GetActiveProject(id), (Guid id) => this.m_Kernel.GetProjectsDataCache.GetProjectChartsAsync(this.m_Kernel, id).Result, this.m_Kernel.SystemModules, this.m_Kernel);
						foreach (Project project in this.m_Projects_ReqKernelProjectDataLock.Projects)
						{
							// Only projects the principal may view and that the request names are
							// examined; items for any other project get no answer.
							if (rights.PermissionGranted(project, ProjectPermissionItem.ViewProjectItem) && (projectsIds == null || projectsIds.Contains(project.Id)))
							{
								projectsForRight.Add(project);
							}
						}
					}
				}
				finally
				{
					this.m_KernelProjectDataLock.ExitReadLock();
				}
				// projects items compare the version of the whole project list: client ticks 100
				// against a server version of 200 report Changed. If the server version does not
				// parse, it is null and any item carrying ticks reports Changed.
				GetNewVersionInfoRequestV3Item[] itemsForKernelRequest = requestItems.Where((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ItemType == global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoServerItemTypes.projects.ToString()).ToArray();
				if (itemsForKernelRequest.Length != 0)
				{
					// Removing matched items keeps them out of the module query made at the end of
					// each project pass.
					requestItems.RemoveRange(itemsForKernelRequest);
					bool changedResultByKernelValues = itemsForKernelRequest.Any((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.DateVersionAsTicks != projectsDataVersion);
					processChangeToResult(new RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3Item
					{
						Changed = changedResultByKernelValues,
						ItemType = global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoServerItemTypes.projects.ToString()
					});
				}
				if (!projectsRequest_WithoutList_Added_FromRequest)
				{
					// These enum names mark the item types the server answers itself; any other
					// type for a project is left to the modules.
					string[] serverItemTypes = global::System.Enum.GetNames(typeof(global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoServerItemTypes));
					foreach (global::RALROVO.SCADA.Shared.Data.Project proj in projectsForRight)
					{
						GetNewVersionInfoRequestV3Item[] itemsForProjectRequest = requestItems.Where((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ItemType == global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoServerItemTypes.projectData.ToString()).Where((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ProjectId == proj.Id)
							.ToArray();
						if (itemsForProjectRequest.Length != 0)
						{
							requestItems.RemoveRange(itemsForProjectRequest);
							// Items with no version never count as changed; the others are checked
							// against the project's LastChange.
							bool changedResult = itemsForProjectRequest.Any((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.DateVersionAsTicks.HasValue && item.CheckDateToVersionAsTicks(proj.LastChange));
							if (!processChangeToResult(new RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3Item
							{
								Changed = changedResult,
								ItemType = global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoServerItemTypes.projectData.ToString(),
								ProjectId = proj.Id
							}))
							{
								// This break ends the loop over all projects, not just the current
								// one.
								break;
							}
						}
						GetNewVersionInfoRequestV3Item[] itemsForProjectChartItemsRequest = requestItems.Where((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ItemType == global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoServerItemTypes.charts.ToString()).Where((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ProjectId == proj.Id)
							.ToArray();
						if (itemsForProjectChartItemsRequest.Length != 0)
						{
							// Charts are loaded at most once per project, and only when chart
							// items are requested for it.
							global::RALROVO.SCADA.Shared.History.Chart.ProjectCharts charts = await this.m_Kernel.GetProjectsDataCache.GetProjectChartsAsync(this.m_Kernel, proj.Id);
							requestItems.RemoveRange(itemsForProjectChartItemsRequest);
							// Chart-info items give one combined charts answer per project. It is
							// Changed only if a listed chart exists and its LastChange differs
							// from the client's IntegrityCode; a null chart set or unknown ids
							// give false.
							if (itemsForProjectChartItemsRequest.Count((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ProjectChartInfo != null) > 0)
							{
								bool changedResult2 = false;
								if (charts != null)
								{
									changedResult2 = itemsForProjectChartItemsRequest.Any((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ProjectChartInfo != null && charts.ProjectChartInfoItems.Any((global::RALROVO.SCADA.Shared.History.Chart.ChartInfo itemInfo) => itemInfo.Id == item.ProjectChartInfo.ChartId && itemInfo.LastChange != item.ProjectChartInfo.IntegrityCode));
								}
								if (!processChangeToResult(new RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3Item
								{
									Changed = changedResult2,
									ItemType = global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoServerItemTypes.charts.ToString(),
									ProjectId = proj.Id
								}))
								{
									break;
								}
							}
							// Chart-data items are answered once per distinct ChartId, carrying
							// the ItemId of the first request item with that ChartId.
							GetNewVersionInfoRequestV3Item[] itemsForProjectChartItemsRequest2 = itemsForProjectChartItemsRequest.Where((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ProjectChartItem != null).ToArray();
							if (itemsForProjectChartItemsRequest2.Length != 0)
							{
								bool stopProcessing = false;
								foreach (global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item reqForChartDataItem in itemsForProjectChartItemsRequest2.DistinctBy((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ProjectChartItem.ChartId))
								{
									global::RALROVO.SCADA.Shared.History.Chart.Chart chart = charts?.Charts.FirstOrDefault((global::RALROVO.SCADA.Shared.History.Chart.Chart item) => item.Id == reqForChartDataItem.ProjectChartItem.ChartId);
									bool changedResultChart = false;
									if (chart != null)
									{
										DateTime? lastChange = await this.m_Kernel.GetProjectsDataCache.GetChartTemplateLastChangeAsync(this.m_Kernel, proj.Id, chart.Id);
										// A missing last change compares as DateTime.MinValue; the
										// check is asked to throw when the client's version is not
										// a number of ticks.
										changedResultChart = reqForChartDataItem.CheckDateToVersionAsTicks(lastChange ?? DateTime.MinValue, throwExceptionIfVersionIsNotTicks: true);
										// A template that cannot be loaded is reported as
										// unchanged.
										if (changedResultChart && await this.m_Kernel.GetProjectsDataCache.GetChartTemplateAsync(this.m_Kernel, proj.Id, chart.Id) == null)
										{
											changedResultChart = false;
										}
									}
									if (!processChangeToResult(new RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoResponseV3Item
									{
										Changed = changedResultChart,
										ItemType = global::RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoServerItemTypes.chartData.ToString(),
										ProjectId = proj.Id,
										ItemId = reqForChartDataItem.ItemId
									}))
									{
										stopProcessing = true;
										break;
									}
								}
								// Carries the inner break out to the loop over projects.
								if (stopProcessing)
								{
									break;
								}
							}
						}
						// The project's remaining items of non-server types go to the modules. The
						// limit is the free room on the page plus offset plus one: with count 10,
						// 4 answers collected and offset 2, the limit is 9.
						if (!processChangesToResult(await this.m_Kernel.CreateModulesResultForGetNewVersionItemsAsync(requestItems.Where((RALROVO.SCADA.Shared.RemoteAccess.GetNewVersionInfoRequestV3Item item) => item.ProjectId == proj.Id && !serverItemTypes.Contains(item.ItemType)), count - result.Data.ItemList.Count + offset + 1, principalState)))
						{
							break;
						}
					}
				}
				// Count is the number of answers on this page, not the number of all changes.
				result.Data.Count = result.Data.ItemList.Count;
			}
			return result;
		}
		public struct ProjecDataxInfo
		{
			public global::RALROVO.SCADA.Server.Data.KernelData.ProjecDataxPartInfo Alarms;

			public global::RALROVO.SCADA.Server.Data.KernelData.ProjecDataxPartInfo Props;
		}
		/// <summary>
		/// The nullable fields stay null until a value is set, and IncrementalCount starts at zero.
		/// </summary>
		public struct ProjecDataxPartInfo
		{
			public DateTime? LastFullTimeStamp;

			public DateTime? LastIncrementalTimeStamp;

			public int IncrementalCount;

			public int? LastMode;

			public long? LastSize;
		}
	}
}
