using System;
using RALROVO.Core.Access.Control;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// A set of values for one operation within a project, filled in by the caller; no field is
    /// checked here, so any of them may be null.
    /// </summary>
    public class DataOperationContext
    {
        /// <summary>
        /// Id of the project.
        /// DP operations are usually placed in a context
        /// of a project (and of a scheme), thus this value
        /// preserves the project id.
        /// </summary>
        public Guid ProjectId;

        /// <summary>
        /// Name of the project.
        /// </summary>
        public string ProjectName;

        /// <summary>
        /// Some operations may require a set of data points
        /// (e.g. sending a command to the connector for set
        /// transformation equations. A transformation equation
        /// is a formula which uses various data points and 
        /// results in desired HC feedback via data points names),
        /// this value provides a set of the data points to use
        /// when issuing command for a call to the connector.
        /// </summary>
        public DataPointsCollection ProjectData;

        /// <summary>
        /// A table which contain objectId + propertyName rights
        /// per already evaluated objectId. There may be 
        /// cases when we need to perform a multiple operations
        /// during a single service call. These operations cover
        /// an access to the same object multiple times in various
        /// associations, operations and other kind of requests.
        /// In order to improve performance, the user rights should
        /// be fixed after the initial requests/canonical request(s)
        /// (e.g. a single get request with a relation to many objects
        /// is an example of a canonical request which may be analyzed
        /// in advance), and use them for further grades of resolution
        /// regarding that objectIds. 
        /// </summary>
        public GenericEffectiveRightsTable DpRightsTable;

        /// <summary>
        /// Time zone id of the project.
        /// </summary>
        public string ProjectTimeZoneId;

        /// <summary>
        /// Func which converts the UTC time into the local time for the project time zone.
        /// </summary>
        public Func<DateTime, DateTime> GetProjectLocalTimeFromUtcTime;

        /// <summary>
        /// Func which converts the local time for the project time zone into the UTC.
        /// </summary>
        public Func<DateTime, DateTime> GetUtcTimeFromProjectLocalTime;

        /// <summary>
        /// The project's data points as the call's rights table lets them be accessed.
        /// </summary>
        public DatapointAccessService DatapointAccessService => new DatapointAccessService(ProjectData, DpRightsTable);
    }
}
