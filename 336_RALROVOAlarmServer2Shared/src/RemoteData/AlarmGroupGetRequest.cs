using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    /// <summary>
    /// Request for alarm groups; each non-null filter narrows the result, and a null filter is not
    /// applied.
    /// </summary>
    public class AlarmGroupGetRequest
    {
        public Guid? GroupId { get; set; }

        /// <summary>
        /// Only the groups which contains the specified graph will be included.
        /// </summary>
        public Guid? GraphId { get; set; }

        /// <summary>
        /// Only the groups which contains graphs with the specified project will be include.
        /// </summary>
        public Guid? ProjectId { get; set; }

        /// <summary>
        /// Only the groups which contains the specified graph prototype will be included.
        /// </summary>
        public Guid? GraphPrototypeId { get; set; }

        /// <summary>
        /// Only the groups with changes from the specified time will be included.
        /// </summary>
        public DateTime? LastChangeFrom { get; set; }

        /// <summary>
        /// Client calling ID
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Null leaves the enabled state unfiltered; true or false keeps only groups with that
        /// flag.
        /// </summary>
        public bool? Enabled { get; set; }
    }
}
