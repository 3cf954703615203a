/*
 * Gathers the data points a caller may view, grouped by project, then cuts that list down to one
 * page and serializes the page with its paging figures. A producer builds it with the
 * four-argument constructor, adds pairs and calls StripToOffsetAndCount before writing it.
 * AddUsedDpAsync needs the environment and credentials from that constructor to look data points
 * up. Offset and count run over data points across all projects in the order they were added, and
 * TotalCount and NextOffset are filled only by the strip step. The environment and credentials are
 * not serialized, so an instance that was read carries only the page.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.Data;
using System.Collections.Generic;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.Kernel.Rights;
using System.Linq;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    [SerializationGuid("489CE779-A13A-4B58-A065-99985D84E2E0")]
    public class GetUsedProjectsDataPointsResult : IRalrovoSerializable
    {
        private const string DataPointsNamespace = "http://dev.vendor.example/scada/datapoints";

        private List<ProjectUsedDataPoints> m_ProjectUsedDp;
        private int m_Count;
        private int m_Offset;
        private int m_TotalCount;
        private int m_NextOffset;
        private IServerEnvironment m_ServerEnvironment = null;
        private ServerCredentials m_Credentials = default;


        public IEnumerable<ProjectUsedDataPoints> ProjectUsedDp { get { return m_ProjectUsedDp; } }
        public int Count { get { return m_Count; } }
        public int TotalCount { get { return m_TotalCount; } }
        public int Offset { get { return m_Offset; } }
        public int NextOffset { get { return m_NextOffset; } }
       
        public GetUsedProjectsDataPointsResult()
        {
        }

        public GetUsedProjectsDataPointsResult(ServerCredentials credentials, IServerEnvironment serverEnvironment, int offset, int count)
        {
            m_Count = count;
            m_Offset = offset;
            m_ServerEnvironment = serverEnvironment;
            m_Credentials = credentials;
        }

        /// <summary>
        /// Blocks the calling thread until AddUsedDpAsync completes.
        /// </summary>
        public void AddUsedDp(Guid projectId, Guid dpId)
        {
            System.Threading.Tasks.Task.WaitAll(AddUsedDpAsync(projectId, dpId));
        }
        public async System.Threading.Tasks.Task AddUsedDpAsync(Guid projectId, Guid dpId)
        {
            if (m_ProjectUsedDp == null)
            {
                m_ProjectUsedDp = new List<ProjectUsedDataPoints>();
            }
            // A pair already present is ignored, so the look-up runs only for new pairs.
            if (m_ProjectUsedDp.FindIndex(x => x.ProjectId == projectId && x.DataPoints.FindIndex(d => d.Dp.Id == dpId) >= 0) == -1)
            {
                DataPointDescriptor dpDesc = new DataPointDescriptor();
                DataPoint dp = null;
                
                try
                {

                    await m_ServerEnvironment.DoOperationWithDataAsync(m_Credentials, projectId, operationContext =>
                      {
                          dp = operationContext.ProjectData[dpId];
                          if (dp != null)
                          {
                              if (operationContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                              {
                                  // Besides view permission, the descriptor records whether action
                                  // properties may be used and whether alarm actions may be
                                  // executed on the data point.
                                  dpDesc = new DataPointDescriptor(dp,
                                      operationContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.UseActionPropertiesItem),
                                      operationContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ExecuteAlarmActionsItem));
                              }
                              else
                              {
                                  // Clearing dp makes a data point without view permission count
                                  // as not found.
                                  dp = null;
                              }
                          }
                      });

                }
                catch
                {
                    
                }
                
                // Failures of the data operation are swallowed above; only a data point that was
                // found and may be viewed is added.
                if (dp != null)
                {
                    // An existing entry for the project is extended; otherwise a new project entry
                    // is created holding this descriptor alone.
                    var prj = m_ProjectUsedDp.Find(x => x.ProjectId == projectId);
                    if (prj.ProjectId == projectId)
                    {
                        if (prj.DataPoints == null)
                        {
                            prj.DataPoints = new List<DataPointDescriptor>();
                        }
                        prj.DataPoints.Add(dpDesc);
                    }
                    else
                    {
                        m_ProjectUsedDp.Add(new ProjectUsedDataPoints { ProjectId = projectId, DataPoints = new List<DataPointDescriptor> { dpDesc } });
                    }
                }
            }
        }
        /// <summary>
        /// Requires each project's DataPoints list to be set, as AddUsedDpAsync does. For example,
        /// take projects of 3 and 4 data points with offset 2 and count 3, which gives a total of
        /// 7. The first project contributes its last item and globalDpIndex becomes 3. The second
        /// contributes 2 items, globalDpIndex becomes 5, the loop stops at offset plus count, and
        /// NextOffset is 5.
        /// </summary>
        public void StripToOffsetAndCount()
        {
            if (m_ProjectUsedDp != null)
            {
                int globalDpIndex = 0;
                m_TotalCount = 0;
                m_ProjectUsedDp.ForEach(x => m_TotalCount += x.DataPoints.Count);
                List<ProjectUsedDataPoints> newList = new List<ProjectUsedDataPoints>();
                foreach (var itemProject in m_ProjectUsedDp)
                {
                    // Projects lying wholly before the offset are dropped and only advance the
                    // running index.
                    if (globalDpIndex + itemProject.DataPoints.Count <= m_Offset)
                    {
                        globalDpIndex += itemProject.DataPoints.Count;
                        continue;
                    }
                    // Skip drops the part of this project before the offset; Take is capped both
                    // by count and by the distance from the project's start to the end of the
                    // page.
                    newList.Add(new ProjectUsedDataPoints { 
                        ProjectId = itemProject.ProjectId, 
                        DataPoints = new List<DataPointDescriptor>(
                            itemProject.DataPoints.Skip(Math.Max(0,m_Offset - globalDpIndex)).Take(Math.Min(m_Count, m_Offset + m_Count - globalDpIndex))) 
                    });
                    // Adds the skipped part plus the number of items actually taken, so the index
                    // ends just past the last item in the page.
                    globalDpIndex += Math.Max(0, m_Offset - globalDpIndex) + 
                        Math.Min(Math.Min(m_Count, m_Offset + m_Count - globalDpIndex),
                         itemProject.DataPoints.Count - Math.Max(0, m_Offset - globalDpIndex));
                    if (globalDpIndex >= m_Offset + m_Count)
                    {
                        break;
                    }
                    
                }
                // -1 means no data points remain after this page.
                if (globalDpIndex >= m_TotalCount)
                {
                    m_NextOffset = -1;
                }
                else
                {
                    m_NextOffset = globalDpIndex;
                }
                // Projects after the page are dropped as well.
                m_ProjectUsedDp = newList;
            }

            
        }


        public string DefaultName
        {
            get { return "getUsedProjectsDataPointsResult"; }
        }
        public void ReadFrom(IReader reader)
        {
            m_Offset = reader.ReadValueAsAttribute<int>(DataPointsNamespace, "offset", 0);
            m_Count = reader.ReadValueAsAttribute<int>(DataPointsNamespace, "count", 0);
            m_TotalCount = reader.ReadValueAsAttribute<int>(DataPointsNamespace, "totalCount", 0);
            m_NextOffset = reader.ReadValueAsAttribute<int>(DataPointsNamespace, "nextOffset", 0);
            IList<ProjectUsedDataPoints> lst = reader.ReadListOfObjects<ProjectUsedDataPoints>(DataPointsNamespace, "projects", "p");
            // The list is reset before reading, so a missing projects list leaves no earlier
            // contents behind.
            m_ProjectUsedDp = null;
            if (lst != null)
            {                
                m_ProjectUsedDp = new List<ProjectUsedDataPoints>(lst);
            }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<int>(DataPointsNamespace, "offset", m_Offset, 0);
            writer.WriteValueAsAttribute<int>(DataPointsNamespace, "count", m_Count, 0);
            writer.WriteValueAsAttribute<int>(DataPointsNamespace, "totalCount", m_TotalCount, 0);
            writer.WriteValueAsAttribute<int>(DataPointsNamespace, "nextOffset", m_NextOffset, 0);
            if (m_ProjectUsedDp != null)
            {
                writer.WriteListOfObjects(DataPointsNamespace, "projects", "p", m_ProjectUsedDp);
            }
        }
    }
}
