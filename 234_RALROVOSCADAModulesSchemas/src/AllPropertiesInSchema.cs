using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Modules.Schemas
{
	/// <summary>
	/// Class responsible for storer, search and optimalization property of datapoints thru all schemas.
	/// </summary>
	internal class AllPropertiesInSchema
	{
		/// <summary>
		/// One entry per project and data point pair. Properties is a copy of the property names
		/// collected for that pair.
		/// </summary>
		private struct FlatDataItem
		{
			internal Guid ProjectId;
			internal Guid DataPointId;
			internal string[] Properties;

			#region Implementation of Object

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Proj:{0} dp:{1}, props count:{2}",
					ProjectId, DataPointId, Properties != null ? Properties.Length.ToString() : "<null>");
			}

			#endregion
		}

		/// <summary>
		/// Maps project id to data point id to distinct property names. Optimize(true) sets it to
		/// null, after which AddUsedDpProperty and Optimize can no longer be used.
		/// </summary>
		private Dictionary<Guid, Dictionary<Guid, List<string>>> m_ProjectDpProperty;
		private string m_DataVersion;

		/// <summary>
		/// Version of the last data used.
		/// </summary>
		public string DataVersion
		{
			get { return m_DataVersion; }
		}

		// Project DataPoints values flat structure
		private FlatDataItem[] m_FlatData;

		public AllPropertiesInSchema(string dataVersion)
		{
			m_DataVersion = dataVersion;
			m_ProjectDpProperty = new Dictionary<Guid, Dictionary<Guid, List<string>>>();
		}

		/// <summary>
		/// Adding a needed property with Projeckt and DataPoint id.
		/// </summary>
		/// <param name="projectId">Id of the project</param>
		/// <param name="dpId">Id of the DataPoint</param>
		/// <param name="propertyName">Name of the property</param>
		public void AddUsedDpProperty(Guid projectId, Guid dpId, string propertyName)
		{
			Dictionary<Guid, List<string>> dictDP;
			if (!m_ProjectDpProperty.TryGetValue(projectId, out dictDP))
			{
				dictDP = new Dictionary<Guid, List<string>>();
				m_ProjectDpProperty.Add(projectId, dictDP);
			}

			List<string> lstProp;
			if (!dictDP.TryGetValue(dpId, out lstProp))
			{
				lstProp = new List<string>();
				dictDP.Add(dpId, lstProp);
			}

			// A name repeated for the same pair is stored once.
			if (!lstProp.Contains(propertyName))
				lstProp.Add(propertyName);
		}

		/// <summary>
		/// Optimization of the whole structure. The Dictionary Projects/DataPoints/Property is converted to a sorted list based on this id.
		/// </summary>
		/// <param name="removeSourceData">If the flatData have to remove original data.</param>
		internal void Optimize(bool removeSourceData)
		{
			if (m_ProjectDpProperty == null)
				throw new ArgumentNullException("project dp property");

			// The nested loops keep all entries of one project next to each other.
			// RetrieveValuesFromProjectsAsync relies on this to read each project within a single
			// data operation.
			List<FlatDataItem> flatData = new List<FlatDataItem>();
			foreach (var projItem in m_ProjectDpProperty)
			{
				foreach (var dpItem in projItem.Value)
				{
					flatData.Add(new FlatDataItem
					{
						ProjectId = projItem.Key,
						DataPointId = dpItem.Key,
						Properties = dpItem.Value.ToArray()
					});
				}
			}

			// This is a snapshot: properties added later are not paged until Optimize runs again.
			m_FlatData = flatData.ToArray();
			if (removeSourceData)
				m_ProjectDpProperty = null;
		}

		/// <summary>
		/// Retrieving of off the values of the needed as a result.
		/// </summary>
		/// <param name="serverEnvironment">Actual running server environment.</param>
		/// <param name="credentials">Server credentials.</param>
		/// <param name="dataVersion">Version of the data cache in client.</param>
		/// <param name="serverTime">Actual server time gaining from the first message.</param>
		/// <param name="changeTimeLimit">Time limit above which the last change has to run.</param>
		/// <param name="offset">Offset in data to be taken.</param>
		/// <param name="count">Count of the data item to be taken.</param>
		/// <returns></returns>
		internal async Task<GetSchemaValuesResult> RetrieveValuesFromProjectsAsync(IServerEnvironment serverEnvironment,
			ServerCredentials credentials, string dataVersion, DateTime serverTime,
			DateTime changeTimeLimit, int offset, int count)
		{
			var res = new GetSchemaValuesResult(dataVersion, serverTime);

			// Requires Optimize to have run first. The index also advances over skipped entries,
			// while count drops only for entries that are returned.
			int globalFlatIndex = offset;
			while (globalFlatIndex < m_FlatData.Length && count > 0)
			{
				Guid projectId = m_FlatData[globalFlatIndex].ProjectId;
				DataPointValues vals = null;

				await serverEnvironment.DoOperationWithDataAsync(credentials, projectId, (operationContext) =>
				{
					var dpsc = operationContext.ProjectData;

					vals = new DataPointValues(projectId, dpsc.DataVersion, serverTime);

					while (count > 0 && globalFlatIndex < m_FlatData.Length && projectId == m_FlatData[globalFlatIndex].ProjectId)
					{
						var dp = dpsc[m_FlatData[globalFlatIndex].DataPointId];

						// For example, offset 0 and count 2 over five entries of one project, with
						// entry 1 not viewable, returns entries 0 and 2 and gives NextOffset 3.
						if (dp != null && operationContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem) &&
							dp.LastChange_WillLockSyncLockForAlarmAndBlockAccess >= changeTimeLimit)
						{
							vals.Values.Add(new DataPointValueItem(dp, true, m_FlatData[globalFlatIndex].Properties));
							count--;
						}
						globalFlatIndex++;
					}
				});

				// A project where no entry passed the filter is left out of the result.
				if (vals != null && vals.Values.Count > 0)
				{
					res.ProjectDpValues.Add(new ProjectDataPointValues
					{
						ProjectId = projectId,
						DPValues = vals
					});
				}
			}

			// -1 tells the caller that every entry has been examined; otherwise the next call
			// continues from globalFlatIndex.
			if (globalFlatIndex < m_FlatData.Length)
			{
				// Next offset has to be gained
				res.NextOffset = globalFlatIndex;
			}
			else
			{
				res.NextOffset = -1;
			}

			return res;
		}
	}
}
