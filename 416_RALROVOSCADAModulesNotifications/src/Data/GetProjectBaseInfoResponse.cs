/*
 * Holds a project's tree of data paths and data points and flattens it into one list of data point
 * ids. ProjectBaseInfo.GetAllProjectDps walks each top-level path, and each path adds its own
 * points before recursing into its children, so ids come out depth first. The list is built on the
 * first call and reused after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SCADA.Shared.RemoteAccess;
using Newtonsoft.Json;


namespace RALROVO.SCADA.Modules.Notifications.Shared.Data
{
	public class ProjectBaseInfo
	{
        /// <summary>
        /// Set on the first GetAllProjectDps call and never rebuilt, so DataPaths changed after
        /// that call are not reflected.
        /// </summary>
        List<Guid> m_AllProjectDps;

		public Guid ProjectId;
		public string ProjectName;
		public ProjectBaseInfoDataPath[] DataPaths;
	    public string ProjectTimeZoneId;

	    public IEnumerable<Guid> GetAllProjectDps() 
	    {
	        if (m_AllProjectDps == null) {
	            var dps = new List<Guid>();
	            if (DataPaths != null)
	                dps.AddRange(DataPaths.SelectMany(path => path.GetAllProjectDps()));
	            m_AllProjectDps = dps;
	        }
	        return m_AllProjectDps;
	    }
	}

    public class ProjectBaseInfoDataPath
    {
        public string Path;
        public ProjectBaseInfoDataPath[] Children;
        public ProjectBaseInfoDataPoint[] Dps;

        internal IEnumerable<Guid> GetAllProjectDps()
        {
            var dps = new List<Guid>();

            if (Dps != null)
                dps.AddRange(Dps.Select(dp => dp.DpId));

            // Ids are not deduplicated, so a point listed under two paths appears twice.
            if (Children != null && Children.Length > 0)
                dps.AddRange(Children.SelectMany(child => child.GetAllProjectDps()));

            return dps;
        }
    }

    public class ProjectBaseInfoDataPoint
	{
		public Guid DpId;
		public string DpName;
	}
}
