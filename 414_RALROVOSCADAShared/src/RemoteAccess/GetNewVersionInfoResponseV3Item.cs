namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using RALROVO.Core2.Rest.RemoteData;
    using System;
    /// <summary>
    /// Item response for remote action getNewVersionInfo. It contains more metadata than <see cref="GetNewVersionInfoRequestV3Item"/>
    /// </summary>
    public class GetNewVersionInfoResponseV3Item : GetNewVersionInfoItemBase
    {
        /// <summary>
        /// Set to true if a newer version is available.
        /// </summary>
        public bool Changed;

        /// <summary>The item's current version (the modules' answers).</summary>
        public string Version;

        /// <summary>The name of an item a name identifies (a schema image).</summary>
        public string ItemName;

        public GetNewVersionInfoResponseV3Item() { }

        /// <summary>A changed item of a project, at its current version.</summary>
        public GetNewVersionInfoResponseV3Item(Guid? projectId, string itemType, string version)
        {
            ProjectId = projectId;
            ItemType = itemType;
            Version = version;
            Changed = true;
        }

        /// <summary>A changed item a name identifies.</summary>
        public GetNewVersionInfoResponseV3Item(Guid? projectId, string itemType, string itemName, string version)
            : this(projectId, itemType, version)
        {
            ItemName = itemName;
        }

        /// <summary>A changed item an id identifies.</summary>
        public GetNewVersionInfoResponseV3Item(Guid? projectId, string itemType, Guid itemId, string version)
            : this(projectId, itemType, version)
        {
            ItemId = itemId;
        }
    }
}
