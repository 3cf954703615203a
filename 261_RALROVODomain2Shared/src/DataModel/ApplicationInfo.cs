using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    /// <summary>
    /// Application identification.
    /// When added then only Id is used for identification and is required to be entered.
    /// When modifying or getting then Id or Guid is used for identification and only one item has to be entered (only one item with value).
    /// </summary>
    public class ApplicationInfo : KVDataBase<ApplicationInfo, ApplicationInfo.ApplicationInfoKeys>
    {
        /// <summary>
        /// Only Id is given when adding; exactly one of Id or Guid is given when modifying or
        /// getting.
        /// </summary>
        public enum ApplicationInfoKeys
        {
            Guid,
            Id,
            Name
        };

        /// <summary>
        /// Application GUID used for identification
        /// </summary>
        public Guid? Guid { get; set; }

        /// <summary>
        /// Application ID used for identification
        /// </summary>
        public uint? Id { get; set; }
        
        /// <summary>
        /// Application Name
        /// </summary>
        public string Name { get; set; }
    }
}
