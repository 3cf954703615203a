namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using System;

    /// <summary>
    /// Base request item for remote action getNewVersionInfo.
    /// </summary>
    public abstract class GetNewVersionInfoItemBase
    {
        /// <summary>
        /// Type (id in database) of data requiring identidifcation (project, page, file, etc.).
        /// </summary>
        public string ItemType;

        /// <summary>
        /// Project id where the Page resides.
        /// </summary>
        public Guid? ProjectId;

        /// <summary>
        /// Identification of requested data (what should be checked for version) The meaning depends on ItemType parameter.
        /// </summary>
        public Guid? ItemId;
    }
}
